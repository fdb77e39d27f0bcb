/*
 * Code-behind for the image-selection page. The browse button opens a file dialog filtered to
 * readable disc images, starting in the folder of the current image path when that folder exists.
 * The chosen file is written back to the view model.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using ObneVik.ViewModel.Wizards.Pages;
using System.IO;
using ObneVik.Utils;
using Microsoft.Win32;

namespace ObneVik.View.WizardPages {
	/// <summary>
	/// Interaction logic for EditImageSelectModeView.xaml
	/// </summary>
	public partial class EditImageSelectModeView : UserControl {
		EditImageSelectModeVM _dataContext {
			get { return (EditImageSelectModeVM)this.DataContext; }
		}
		public EditImageSelectModeView() {
			this.InitializeComponent();
		}

		private void browseButton_Click(object sender, RoutedEventArgs e) {
			OpenFileDialog dlg = new OpenFileDialog();
			dlg.Filter = EngineHelper.GetReadImageMask(ImagesType.AllDiscImages);
			dlg.CheckFileExists = true;
			// FileInfo throws on a null, empty or malformed ImagePath. Those errors are swallowed,
			// so the dialog opens in its default folder.
			try {
				DirectoryInfo dirInfo = new FileInfo(_dataContext.ImagePath).Directory;
				if (dirInfo != null && dirInfo.Exists)
					dlg.InitialDirectory = dirInfo.FullName;
			}
			catch (Exception) { }

			// ShowDialog returns bool?, and null counts as cancel.
			if (dlg.ShowDialog() ?? false) {
				_dataContext.ImagePath = dlg.FileName;
			}
		}
	}
}
