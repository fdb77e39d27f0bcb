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
    }
}
