/*
 * Code-behind for a USB info panel whose constructor only loads its XAML markup.
 */
using System.Windows.Controls;

namespace ObneVik.View.Controls
{
  public partial class UsbInfo : UserControl
  {
    public UsbInfo()
    {
      InitializeComponent();
    }
    
  }
}
