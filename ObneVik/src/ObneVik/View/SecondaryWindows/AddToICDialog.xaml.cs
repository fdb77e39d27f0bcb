/*
 * Asks where in the image catalog an item should go: a folder path chosen through ICFolderDialog
 * and a name typed in the name box. OK, or Return through the preview key handler, validates the
 * input and sets WindowResult to OK, while the close button sets Cancel. Afterwards the caller
 * reads selectedICFolder, PathInIC and NameInIC. A caller may set bNameEnabled before calling
 * ShowDialog, which applies it to the name box.
 */
using System;
using System.Windows;
using System.Windows.Input;
using JalraLia.NET.Common.Localization;
using JalraLia.NET.Common.View.SecondaryWindows.Base;
using JalraLia.NET.Common.View.SecondaryWindows.DTMessageBox;
using DotNetCommon.Utils;

namespace ObneVik.View.SecondaryWindows
{
    public partial class AddToICDialog : BaseSecondaryWindow
    {
        private string _pathInIC;
        private string _nameInIC;
        /// <summary>
        /// Folder chosen in the browse dialog; OK reads its Name and treeItem, so it has to be set
        /// before OK runs.
        /// </summary>
        public ICFolderItem selectedICFolder;
        public bool bNameEnabled = true;

        public AddToICDialog(Window owner)
        {
            InitializeComponent();
            Owner = owner;
            nameInICBox.Focus();
            // In the constructor bNameEnabled still holds its initial value true; ShowDialog
            // applies it again after a caller has changed it.
            if (bNameEnabled)
                nameInICBox.IsEnabled = true;
            else
                nameInICBox.IsEnabled = false;

            this.PreviewKeyDown += new KeyEventHandler(Window_KeyDown);

            // Goes through the setter, which also writes the localized text into the folder box.
            PathInIC = DTLocalization.GetString(5073);
        }

        protected override void OkButton_Click(object sender, RoutedEventArgs e)
        {
            PathInIC = tbICFolder.Text;
            NameInIC = nameInICBox.Text;

            // A folder entry with no name or no tree item stands for a new folder, and only then
            // is the typed name checked and stored.
            if (selectedICFolder.Name == null || selectedICFolder.treeItem == null) // подразумевается что создаем новую папку
            {
                // An empty name is rejected only while the name box is enabled; ValidateNameInIC
                // still runs on the name in either case.
                if (bNameEnabled && NameInIC.Trim() == "")
                {
                    DTMessageBox.Show(this, DTLocalization.GetString(5284), MessageBoxButton.OK,
                        MessageBoxImage.Error);
                    return;
                }

                if (!Validators.ValidateNameInIC(NameInIC))
                {
                    DTMessageBox.Show(this, DTLocalization.GetString(524), MessageBoxButton.OK,
                        MessageBoxImage.Error);
                    return;
                }

                // The new folder takes the typed name, and its tree item stays null.
                selectedICFolder.Name = NameInIC;
                selectedICFolder.treeItem = null;
            }
            WindowResult = MessageBoxResult.OK;
            Close();
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            WindowResult = MessageBoxResult.Cancel;
            Close();
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Marked handled so Return does not also reach the focused control; OK then runs
                // with a null event argument.
                e.Handled = true;
                OkButton_Click(this, null);
            }
        }

        private void ICFolderBrowseButton_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new ICFolderDialog();
            dialog.FolderPath = this.tbICFolder.Text;
            dialog.Owner = this;
            dialog.ShowDialog();
            // Only an OK result replaces the selected folder and the path text, so cancelling
            // keeps the previous ones.
            if (dialog.WindowResult == MessageBoxResult.OK)
            {
                selectedICFolder = dialog.selectedItem;
                this.tbICFolder.Text = dialog.FolderPath;
            }
        }

        public string PathInIC
        {
            get { return this._pathInIC; }
            // Returns early when the value is unchanged; otherwise it keeps the field and the
            // folder text box in step.
            set { if (this._pathInIC == value) return; this._pathInIC = value; this.tbICFolder.Text = this._pathInIC; }
        }

        public string NameInIC
        {
            get { return _nameInIC; }
            set
            {
                if (this._nameInIC == value) return;
                this._nameInIC = value; this.nameInICBox.Text = this._nameInIC;
            }
        }

        /// <summary>
        /// Hides the base ShowDialog so the name box's enabled state follows a bNameEnabled value
        /// the caller set after construction.
        /// </summary>
        public void ShowDialog()
        {
            if (bNameEnabled)
                nameInICBox.IsEnabled = true;
            else
                nameInICBox.IsEnabled = false;

            base.ShowDialog();
        }
    }
}
