using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace JalraLia.NET.Common.Utils
{
    public static class VisualTreeHelperExt
    {
        /// <summary>
        /// The nearest ancestor of type T (the element itself counts), or null when stopAt or the
        /// root is reached first.
        /// </summary>
        public static T FindParent<T>(this DependencyObject child, DependencyObject stopAt = null) where T : DependencyObject
        {
            for (DependencyObject current = child; current != null && current != stopAt; current = GetParent(current))
            {
                if (current is T found)
                    return found;
            }
            return null;
        }

        /// <summary>
        /// The first descendant of type T (breadth first), with the given name when one is given.
        /// </summary>
        public static T FindChild<T>(this DependencyObject parent, string name = null) where T : DependencyObject
        {
            var queue = new Queue<DependencyObject>();
            queue.Enqueue(parent);
            while (queue.Count > 0)
            {
                DependencyObject current = queue.Dequeue();
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(current); i++)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(current, i);
                    if (child is T found && (name == null || (child as FrameworkElement)?.Name == name))
                        return found;
                    queue.Enqueue(child);
                }
            }
            return null;
        }

        public static HitTestResult HitTest(this Visual visual, Point point)
        {
            return VisualTreeHelper.HitTest(visual, point);
        }

        /// <summary>
        /// The hit at the point when it lies inside a tree item, else null.
        /// </summary>
        public static HitTestResult HitTestTreeViewItem(this ItemsControl control, Point point)
        {
            HitTestResult result = VisualTreeHelper.HitTest(control, point);
            return result?.VisualHit.FindParent<TreeViewItem>(control) != null ? result : null;
        }

        /// <summary>
        /// The element of the given type that holds the point (e.g. the row under the mouse).
        /// </summary>
        public static object GetItemByMousePoint(Control control, Point point, Type type)
        {
            DependencyObject current = VisualTreeHelper.HitTest(control, point)?.VisualHit;
            while (current != null && !type.IsInstanceOfType(current))
                current = GetParent(current);
            return current;
        }

        private static DependencyObject GetParent(DependencyObject element)
        {
            return element is Visual || element is System.Windows.Media.Media3D.Visual3D
                ? VisualTreeHelper.GetParent(element)
                : LogicalTreeHelper.GetParent(element);
        }
    }
}
