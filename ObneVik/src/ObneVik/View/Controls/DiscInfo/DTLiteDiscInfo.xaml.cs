/*
 * Code-behind for a disc info panel whose constructor loads its XAML markup and subscribes a
 * handler to the control's Loaded event.
 */
using System.Windows.Controls;

namespace ObneVik.View.Controls.DiscInfo
{
  public partial class NewDiscInfo : UserControl
  {
    public NewDiscInfo()
    {
      InitializeComponent();
      Loaded += NewDiscInfo_Loaded;
    }

    private void NewDiscInfo_Loaded(object sender, System.Windows.RoutedEventArgs e)
    {
      
    }
  }
}
