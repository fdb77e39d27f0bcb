/*
 * Logs variant of the container window view model: each page factory override returns a new
 * logs-specific control, and DeviceName raises change notification through SetProperty.
 */
using System.Windows.Controls;
using ToastNotificationControl.Views;

namespace ToastNotificationControl.ViewModels
{
    public class ContainerWindowLogsVM : ContainerWindowBaseVM
    {
        #region Public Properties

        public string DeviceName
        {
            set => SetProperty(ref _deviceName, value, "DeviceName");
            get => _deviceName;
        }

        #endregion Public Properties

        #region Protected Methods

        /// <summary>
        /// The repeat flag is ignored, so the same finish page type is returned either way.
        /// </summary>
        protected override UserControl CreateFinishPage(bool repeat)
        {
            return new FinishPageLogs();
        }

        protected override UserControl CreatePrepearingPage()
        {
            return new PreparingPageLogs();
        }

        protected override UserControl CreateProgressPage()
        {
            return new ProgressPageLogs();
        }

        protected override UserControl CreateTaskView()
        {
            return new TaskViewLogs();
        }

        #endregion Protected Methods
    }
}
