/*
 * Code-behind for the create-image advanced options page, which works like the edit page. Password
 * boxes are copied into the view model on every change, since PasswordBox.Password is not
 * bindable. Toggling protection clears both boxes and pushes empty values. The catalog folder
 * dialog writes back its selection only on OK. The profile, speed, subchannel and bad-block combo
 * boxes have no code-behind handlers.
 */
using System.Windows;
using System.Windows.Controls;
using ObneVik.ViewModel.Wizards.Pages;
using ObneVik.View.SecondaryWindows;
using System.Windows.Media.Animation;

namespace ObneVik.View.WizardPages {
	/// <summary>
	/// Interaction logic for MakeDiscImageAdvancedParamsView.xaml
	/// </summary>
	public partial class MakeDiscImageAdvancedParamsView : UserControl {
		MakeDiscImageAdvancedParamsVM _dataContext {
			get { return (MakeDiscImageAdvancedParamsVM)this.DataContext; }
		}

		public MakeDiscImageAdvancedParamsView() {
			this.InitializeComponent();
		}

		private void ICFolderBrowseButton_Click(object sender, RoutedEventArgs e) {
			ICFolderDialog dlg = new ICFolderDialog();
			dlg.FolderPath = _dataContext.PathInIC;
			dlg.Owner = BaseApp.m_MainWnd;
			dlg.ShowDialog();
			// Both FolderItemInIc and PathInIC are updated together, so they stay consistent.
			if (dlg.WindowResult == MessageBoxResult.OK) {
				_dataContext.FolderItemInIc = dlg.selectedItem;
				_dataContext.PathInIC = dlg.FolderPath;
			}
		}

		private void tbPassword_PasswordChanged(object sender, RoutedEventArgs e) {
			// Guards against a null view model before the page's DataContext is set.
			if (this.DataContext != null)
				_dataContext.Password = tbPassword.Password;
		}

		private void tbPassword_PasswordConfirmationChanged(object sender, RoutedEventArgs e) {
			if (this.DataContext != null)
				_dataContext.PasswordConfirm = tbPasswordConfirm.Password;
		}

		/// <summary>
		/// Runs on both check and uncheck. An empty box gets its handler called directly, because
		/// no PasswordChanged would follow. A non-empty box is cleared, which raises
		/// PasswordChanged and pushes the empty value.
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
