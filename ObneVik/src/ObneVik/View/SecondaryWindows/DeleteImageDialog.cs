/*
 * Asks the user to confirm removing an image and returns the choice as a RemoveResult. Show builds
 * the modal window on the main dispatcher and returns the Result field once the window closes.
 * Only the confirm button changes Result, so Cancel, Escape or any other close gives None. The
 * window is its own DataContext, which makes DeleteFromPC and IsImageItem bindable with change
 * notices.
 */
#region Using Directives

using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using JalraLia.NET.Common.Localization;
using JalraLia.NET.Common.Utils;
using JalraLia.NET.Common.View.SecondaryWindows.Base;
using ObneVik.View.Controls;

#endregion

namespace ObneVik.View.SecondaryWindows
{
    public partial class DeleteImageDialog : BaseSecondaryWindow
    {
        private RemoveResult Result = RemoveResult.None;
        private bool _deleteFromPC;
        private bool _isImageItem;

        public bool DeleteFromPC
        {
            get => _deleteFromPC;
            set
            {
                if (_deleteFromPC == value)
                    return;

                _deleteFromPC = value;
                OnPropertyChanged("DeleteFromPC");
            }
        }

        public bool IsImageItem
        {
            get => _isImageItem;
            set
            {
                if (_isImageItem == value)
                    return;

                _isImageItem = value;
                OnPropertyChanged("IsImageItem");
            }
        }

        private DeleteImageDialog(Window owner, string imageName, bool isPhysDeleteAvailable)
        {
            InitializeComponent();
            DataContext = this;
            string str = DTLocalization.GetString(526);
            // With no image name, a generic text is used. Otherwise the name is formatted into the
            // message and every double quote is stripped from the result.
            if (!string.IsNullOrEmpty(imageName))
            {
                str = DTLocalization.GetString(9003);
                str = string.Format(str, imageName);
                str = str.Replace("\"", string.Empty);
            }

            MessageBoxText.Text = str;
            Title = "DAEMON Tools Lite";
            Owner = owner;
            IsImageItem = isPhysDeleteAvailable;
            // Focus starts on Cancel, so confirming is not the keyboard default.
            Loaded += (sender, args) => CancelButton.Focus();
        }

        public static RemoveResult Show(Window owner, string imageName, bool isPhysDeleteAvailable)
        {
            var result = RemoveResult.None;
            ThreadHelper.ExecuteInMainDispatcher(() =>
            {
                var dialog = new DeleteImageDialog(owner, imageName, isPhysDeleteAvailable);
                dialog.ShowDialog();
                result = dialog.Result;

            }, true);

            return result;
        }

        private void ReplaceButton_Click(object sender, RoutedEventArgs e)
        {
            // The DeleteFromPC flag chooses between plain removal and removal plus deletion from
            // the PC.
            Result = DeleteFromPC ? RemoveResult.DeleteFromPCAndRemove : RemoveResult.Remove;
            Close();
        }

        protected override void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        protected override void WindowKeyDown(object sender, KeyEventArgs e)
        {
            // Escape closes the window only while IsEscCloseEnabled is true, and Result stays
            // unchanged.
            if (e.Key != Key.Escape || !IsEscCloseEnabled)
                return;

            Close();
        }
    }
}
