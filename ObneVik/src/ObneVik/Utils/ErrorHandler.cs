/*
 * Turns a numeric error code into a localized message and shows it in an error message box.
 * ProcessError chooses the text in one switch and stores it in the shared _errorMessage field. It
 * then calls ShowErrorDialog, which reads that field inside a delegate handed to
 * ThreadHelper.ExecuteInMainDispatcher.
 */
using JalraLia.NET.Common.Utils;
using ObneVik.View.SecondaryWindows;
using System.Windows;
using JalraLia.NET.Common.View.SecondaryWindows.DTMessageBox;
namespace ObneVik.Utils
{
    public static class ErrorHandler
    {
        /// <summary>
        /// Holds the text chosen by the last ProcessError call. ShowErrorDialog takes no argument
        /// and reads only this field, so the field must be set before the dialog is requested.
        /// </summary>
        private static string _errorMessage;

        /// <summary>
        /// Every code other than 0 ends in a dialog. Listed codes get a fixed localized text, and
        /// any other code falls to the default branch.
        /// </summary>
        public static void ProcessError(int errorCode)
        {
            switch (errorCode)
            {
                // Code 0 returns at once, leaving _errorMessage untouched and showing nothing.
                case 0:
                    return;
                case 5:
                    _errorMessage = Localization.GetString(4745, true);
                    break;
                case 183: //ERROR_ALREADY_EXISTS
                    _errorMessage = Localization.GetString(8457, true);
                    break;
                case 1785:
                    _errorMessage = Localization.GetString(8456, true);
                    break;
                // Shares string 4909 with code 8 below, just as codes 8196 and 3010 share string
                // 64050.
                case 55:
                    _errorMessage = Localization.GetString(4909, true);
                    break;
                case 8194:
                    _errorMessage = Localization.GetString(4455, true);
                    break;
                case 8203:
                    _errorMessage = Localization.GetString(1201, true);
                    break;
                case 8204:
                    _errorMessage = Localization.GetString(4771, true);
                    break;
                // Codes 8195 and 8198 build the same two-line text. Line one is string 4897, and
                // line two is string 8782 with its {0} placeholder replaced by SCSI here and by
                // IDE for 8198.
                case 8195:
                    _errorMessage = Localization.GetString(4897, true) + "\n" + Localization.GetString(8782, true).Replace("{0}", "SCSI");
                    break;
                case 8198:
                    _errorMessage = Localization.GetString(4897, true) + "\n" + Localization.GetString(8782, true).Replace("{0}", "IDE");
                    break;
                case 2404:
                    _errorMessage = Localization.GetString(4898, true);
                    break;
                case 31:
                    _errorMessage = Localization.GetString(4376, true);
                    break;
                case 8196:
                    _errorMessage = Localization.GetString(64050, true);
                    break;
                case 2:
                    _errorMessage = Localization.GetString(1001, true);
                    break;
                case 1326:
                    _errorMessage = Localization.GetString(4743, true) + "\n" + Localization.GetString(4603, true);
                    break;
                case 121:
                    _errorMessage = Localization.GetString(4746, true);
                    break;
                case 3010:
                    _errorMessage = Localization.GetString(64050, true);
                    break;
                case 32:
                    _errorMessage = Localization.GetString(4919, true);
                    break;
                // Joins string 64003 and string 1515 with a space; the second lookup uses the same
                // number as the error code.
                case 1515:
                    _errorMessage = Localization.GetString(64003, true) + " " + Localization.GetString(1515, true);
                    break;
                case 8202:
                    _errorMessage = Localization.GetString(9088, true);
                    break;
                case 8:
                    _errorMessage = Localization.GetString(4909, true);
                    break;
                case 8197:
                    _errorMessage = Localization.GetString(4688, true);
                    break;
                case 8210:
                    _errorMessage = Localization.GetString(64593, true);
                    break;
                case 8211:
                    _errorMessage = Localization.GetString(64594, true);
                    break;
                case 8212:
                    _errorMessage = Localization.GetString(64595, true);
                    break;
                case 8213:
                    _errorMessage = Localization.GetString(4962, true);
                    break;
                // Unlisted codes get string 4579 followed by a space and the raw number, so code
                // 42 shows that text plus " 42".
                default:
                    _errorMessage = Localization.GetString(4579, true) + " " + errorCode;
                    break;
            }

            ShowErrorDialog();
        }

        private static void ShowErrorDialog()
        {
            // The title comes from string 5015, and the box has only an OK button and the error
            // icon.
            ThreadHelper.ExecuteInMainDispatcher(() =>
            {
                DTMessageBox.Show(_errorMessage, Localization.GetString(5015), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            }
            , true);
        }
    }
}
