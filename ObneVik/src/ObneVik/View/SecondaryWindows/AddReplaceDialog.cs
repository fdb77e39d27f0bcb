/*
 * Builds a modal choice window in code: the file name above a row of buttons, each of which stores
 * its AddReplaceResult and closes the window. Show opens the window over its owner, waits on
 * ShowDialog and returns the stored result. That result stays None when the window is closed
 * without a button.
 */
using System.Windows;
using System.Windows.Controls;
using JalraLia.NET.Common.View.SecondaryWindows.Base;

namespace ObneVik.View.SecondaryWindows
{
    /// <summary>Asks what to do with a file the data project already holds: replace or keep it, once or for all.</summary>
    public class AddReplaceDialog : BaseSecondaryWindow
    {
        private AddReplaceResult _result = AddReplaceResult.None;

        private AddReplaceDialog(string fileName, bool forOneFileOnly)
        {
            SizeToContent = SizeToContent.WidthAndHeight;
            ResizeMode = ResizeMode.NoResize;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            StackPanel body = new StackPanel { Margin = new Thickness(10) };
            body.Children.Add(new TextBlock { Text = fileName, Margin = new Thickness(0, 0, 0, 10) });
            StackPanel buttons = new StackPanel { Orientation = Orientation.Horizontal };
            // Buttons appear in this array's order. With forOneFileOnly the two ...All choices are
            // skipped, which leaves Replace, Leave and Cancel.
            foreach (AddReplaceResult result in new[] { AddReplaceResult.Replace, AddReplaceResult.ReplaceAll, AddReplaceResult.Leave, AddReplaceResult.LeaveAll, AddReplaceResult.None })
            {
                if (forOneFileOnly && (result == AddReplaceResult.ReplaceAll || result == AddReplaceResult.LeaveAll)) continue;
                // None is labelled Cancel, and the other labels are the enum names as written.
                Button button = new Button { Content = result == AddReplaceResult.None ? "Cancel" : result.ToString(), MinWidth = 75, Margin = new Thickness(0, 0, 6, 0) };
                AddReplaceResult chosen = result;
                button.Click += (s, e) => { _result = chosen; Close(); };
                buttons.Children.Add(button);
            }
            body.Children.Add(buttons);
            Content = body;
        }

        public static AddReplaceResult Show(Window owner, string fileName, bool forOneFileOnly)
        {
            AddReplaceDialog dialog = new AddReplaceDialog(fileName, forOneFileOnly) { Owner = owner };
            dialog.ShowDialog();
            return dialog._result;
        }
    }
}
