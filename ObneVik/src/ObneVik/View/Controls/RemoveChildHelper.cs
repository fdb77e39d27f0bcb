/*
 * Detaches a UI element from its parent and reattaches it, handling panels, decorators and content
 * controls. RemoveChild clears a decorator or content control only when it still holds that child,
 * while AddToParent replaces whatever they hold and a panel appends. Any other parent type is
 * ignored.
 */
using System.Windows;
using System.Windows.Controls;

namespace ObneVik.View.Controls
{
  /// <summary>Takes an element out of its logical parent and puts it back (MediaPreviewControl's full screen).</summary>
  public static class RemoveChildHelper
  {
    public static void RemoveChild(DependencyObject parent, UIElement child)
    {
      if (parent is Panel panel)
        panel.Children.Remove(child);
      else if (parent is Decorator decorator && decorator.Child == child)
        decorator.Child = null;
      else if (parent is ContentControl contentControl && contentControl.Content == child)
        contentControl.Content = null;
    }

    public static void AddToParent(UIElement child, DependencyObject parent)
    {
      if (parent is Panel panel)
        panel.Children.Add(child);
      else if (parent is Decorator decorator)
        decorator.Child = child;
      else if (parent is ContentControl contentControl)
        contentControl.Content = child;
    }
  }
}
