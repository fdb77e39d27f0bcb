/*
 * Shared names for the pipe endpoint, the single-instance mutex and the service-mode launch
 * argument.
 */
namespace DTUltraHelper.SharedClasses
{
    public static class Constants
    {
        public const string PIPE_NAME = "DT10PipeBame";
        public const string WCF_MODE_MUTEX_NAME = "DT10MutexName";
        public const string LAUNCH_WCF_MODE_CMD_ARGS = "wcfMode";
    }
}
