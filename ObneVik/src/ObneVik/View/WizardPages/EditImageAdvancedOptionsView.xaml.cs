/*
 * Code-behind that sends this page's values into its view model. The password boxes are copied
 * into the view model on every change, because WPF's PasswordBox.Password cannot be data-bound.
 * Toggling the protect-with-password check box either way clears both boxes and pushes empty
 * values. The catalog browse button opens a folder dialog seeded with the current path.
 */
using System.Windows;
using System.Windows.Controls;
using ObneVik.ViewModel.Wizards.Pages;
using ObneVik.View.SecondaryWindows;

namespace ObneVik.View.WizardPages {
	/// <summary>
	/// Interaction logic for EditImageAdvancedOptionsView.xaml
	/// </summary>
	public partial class EditImageAdvancedOptionsView : UserControl {
		/// <summary>
		/// Returns null while DataContext is unset; throws InvalidCastException if another type is
		/// assigned.
		/// </summary>
		EditImageAdvancedOptionsVM _dataContext {
			get { return (EditImageAdvancedOptionsVM)this.DataContext; }
		}
		public EditImageAdvancedOptionsView() {
			this.InitializeComponent();
		}

		private void ICFolderBrowseButton_Click(object sender, RoutedEventArgs e) {
			ICFolderDialog dlg = new ICFolderDialog();
			dlg.FolderPath = _dataContext.PathInIC;
			dlg.Owner = BaseApp.m_MainWnd;
			dlg.ShowDialog();
			// Item and path are written only on OK, so cancelling leaves the previous choice
			// intact.
			if (dlg.WindowResult == MessageBoxResult.OK) {
				_dataContext.FolderItemInIc = dlg.selectedItem;
				_dataContext.PathInIC = dlg.FolderPath;
			}
		}

		private void tbPassword_PasswordChanged(object sender, RoutedEventArgs e) {
			// Skips the update while DataContext is null, since _dataContext would be null then.
			if (this.DataContext != null)
				_dataContext.Password = tbPassword.Password;
		}

		private void tbPassword_PasswordConfirmationChanged(object sender, RoutedEventArgs e) {
			if (this.DataContext != null)
				_dataContext.PasswordConfirm = tbPasswordConfirm.Password;
		}

		/// <summary>
		/// Handles both Checked and Unchecked. A box that is already empty has its handler called
		/// directly so the view model still gets the empty value; otherwise clearing the box raises
		/// PasswordChanged, which pushes it. Passing null is harmless because the handlers ignore
		/// sender and e.
		/// </summary>
		private void chkProtectWithPassword_Checked(object sender, RoutedEventArgs e) {
			if (tbPassword.Password == string.Empty)
				tbPassword_PasswordChanged(null, null);
			else
				tbPassword.Password = string.Empty;

			if (tbPasswordConfirm.Password == string.Empty)
				tbPassword_PasswordConfirmationChanged(null, null);
			else
				tbPasswordConfirm.Password = string.Empty;
		}



	}
}
