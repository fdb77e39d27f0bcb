/*
 * Dialog over an ImageInfoModel data context whose Calculate button switches a hash calculation on
 * and off. A press starts CalculateHash when the calculation is idle, and otherwise clears
 * IsCalculating. Closing the window clears IsCalculating as well. Both handlers cast DataContext
 * to ImageInfoModel.
 */
using System.ComponentModel;
using System.Windows;
using JalraLia.NET.Common.Utils;
using JalraLia.NET.Common.View.SecondaryWindows.Base;
using DotNetCommon.Utils;

namespace ObneVik.View.SecondaryWindows
{
    public partial class ImageInfoDialog : BaseSecondaryWindow
    {
        #region CTR
        public ImageInfoDialog()
        {
            InitializeComponent();
            Closing += ImageInfoDialog_Closing;
        }
        #endregion
        #region Event handlers
        private void ImageInfoDialog_Closing(object sender, CancelEventArgs e)
        {
            var viewModel = (ViewModel.ImageInfoModel)DataContext;
            // Clearing the flag on close means a calculation still running is told to stop when
            // the window goes away.
            if (viewModel.IsCalculating)
            {
                viewModel.IsCalculating = false;
            }
        }



        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
        /// <summary>
        /// The same button starts a calculation or stops one, depending on IsCalculating.
        /// </summary>
        private void Calculate_Click(object sender, RoutedEventArgs e)
        {
            var viewModel = (ViewModel.ImageInfoModel)DataContext;
            if (viewModel.IsCalculating)
            {
                viewModel.IsCalculating = false;
            }
            else
            {
                viewModel.CalculateHash();
            }
        }
        #endregion

    }
}
