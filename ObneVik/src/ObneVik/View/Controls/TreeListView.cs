using System.Collections;
using System.Windows.Controls;

namespace ObneVik.View.Controls
{
    /// <summary>A tree whose rows are laid out in the columns it holds (the data project's file tree).</summary>
    public class TreeListView : TreeView
    {
        private readonly GridViewColumnCollection _columns = new GridViewColumnCollection();

        public GridViewColumnCollection Columns
        {
            get { return _columns; }
        }

        /// <summary>Expands the rows of the path (its items from the top down) and selects its last one.</summary>
        public void SelectItem(IEnumerable path)
        {
            if (path == null)
            {
                return;
            }
            ItemsControl parent = this;
            TreeViewItem row = null;
            foreach (object item in path)
            {
                row = parent.ItemContainerGenerator.ContainerFromItem(item) as TreeViewItem;
                if (row == null)
                {
                    return;
                }
                row.IsExpanded = true;
                row.UpdateLayout();
                parent = row;
            }
            if (row != null)
            {
                row.IsSelected = true;
            }
        }
    }
}
