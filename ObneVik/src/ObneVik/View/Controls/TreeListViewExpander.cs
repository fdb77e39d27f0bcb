using System.Windows.Controls.Primitives;

namespace ObneVik.View.Controls
{
    /// <summary>The expand/collapse glyph of a TreeListView row.</summary>
    public class TreeListViewExpander : ToggleButton
    {
    }
}
