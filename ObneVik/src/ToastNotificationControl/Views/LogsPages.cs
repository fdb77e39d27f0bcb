using System.Windows.Controls;

namespace ToastNotificationControl.Views
{
    /// <summary>The log container's pages (ContainerWindowLogsVM); their content is not in the repo.</summary>
    public class FinishPageLogs : UserControl { }

    public class PreparingPageLogs : UserControl { }

    public class ProgressPageLogs : UserControl { }

    public class TaskViewLogs : UserControl { }
}
