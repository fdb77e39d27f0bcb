/*
 * Declares an attached bool IsVisible for grid view columns, true by default; ExtendedListView
 * restores the saved width only of the columns that read visible.
 */
using System.Windows;
using System.Windows.Controls;

namespace ObneVik.Utils.AttachedBehaviours
{
    public static class GridViewColumnVisibilityManager
    {
        public static readonly DependencyProperty IsVisibleProperty = DependencyProperty.RegisterAttached(
            "IsVisible", typeof(bool), typeof(GridViewColumnVisibilityManager), new PropertyMetadata(true));

        public static bool GetIsVisible(GridViewColumn column)
        {
            return (bool)column.GetValue(IsVisibleProperty);
        }
    }
}
