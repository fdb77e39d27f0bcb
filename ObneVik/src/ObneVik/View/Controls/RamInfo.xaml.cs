/*
 * Code-behind for a RAM info panel whose constructor only loads its XAML markup.
 */
using System.Windows.Controls;

namespace ObneVik.View.Controls
{
  public partial class RamInfo : UserControl
  {
    public RamInfo()
    {
      InitializeComponent();
    }
  }
}
