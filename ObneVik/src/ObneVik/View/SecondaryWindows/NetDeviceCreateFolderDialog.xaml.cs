/*
 * Asks for a folder name and returns it in NewName after OK. On load, the box is filled with
 * NewName, or with a localized default when NewName is blank. The part before the extension is
 * selected. OK runs Proceed, which rejects blank or invalid names with a message and keeps the
 * dialog open. Cancel closes with a Cancel result.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using JalraLia.NET.Common.Localization;
using JalraLia.NET.Common.Utils;
using JalraLia.NET.Common.View.SecondaryWindows;
using JalraLia.NET.Common.View.SecondaryWindows.Base;
using JalraLia.NET.Common.View.SecondaryWindows.DTMessageBox;
using ObneVik.ViewModel.Wizards.Pages;

namespace ObneVik.View.SecondaryWindows
{
    public partial class NetDeviceCreateFolderDialog : BaseSecondaryWindow
    {
        /// <summary>
        /// Serves as input, the prefilled name set before showing, and as output, the text read on
        /// OK.
        /// </summary>
        public String NewName;

        public NetDeviceCreateFolderDialog()
        {
            InitializeComponent();

            FolderNameBox.Loaded += (sender, args) =>
            {
                FolderNameBox.Text = String.IsNullOrWhiteSpace(NewName)
                                         ? DTLocalization.GetString(9203)
                                         : NewName;
                FolderNameBox.Focus();

                // Example: "notes.txt" gives "notes", so pos is 5 and five characters are
                // selected. ".cfg" gives "", so pos is 0 and the whole text is selected. If
                // GetFileNameWithoutExtension throws, pos also stays 0 and everything is selected.
                int pos = 0;

                try
                {
                    pos = Path.GetFileNameWithoutExtension(FolderNameBox.Text).Length;
                }
                catch (Exception)
                {
                    
                }
                
                FolderNameBox.Select(0, (pos > 0) ? pos : FolderNameBox.Text.Length);
                
                // Marks the Loaded event as handled after the text box is set up.
                args.Handled = true;
            };
        }
        
        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            WindowResult = MessageBoxResult.Cancel;
            Close();
        }

        protected override void OkButton_Click(object sender, RoutedEventArgs e)
        {
            if (Proceed())
            {
                WindowResult = MessageBoxResult.OK;
                Close();
            }
        }

        /// <summary>
        /// NewName is overwritten before validation, so after a rejected attempt it holds the
        /// rejected text. The whitespace check runs before the name-validity check.
        /// </summary>
        private bool Proceed()
        {
            NewName = FolderNameBox.Text;

            // Folder name validating
            if (String.IsNullOrWhiteSpace(NewName))
            {
                DTMessageBox.Show(DTLocalization.GetString(5284));
                return false;
            }

            if (!DSUtils.IsFileFolderNameValid(NewName))
            {
                DTMessageBox.Show(DTLocalization.GetString(524));
                return false;
            }

            return true;
        }
    }
}
