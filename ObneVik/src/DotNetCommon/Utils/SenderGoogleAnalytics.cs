using System.Diagnostics;

namespace DotNetCommon.Utils
{
    /// <summary>
    /// The program's usage events. The statistics service is not part of this build, so nothing
    /// leaves the machine: each event is written to the trace only.
    /// </summary>
    public class SenderGoogleAnalytics
    {
        public static void SendMessageEvent(string category, string action, string label = null)
        {
            Trace.WriteLine("Analytics event: " + category + "/" + action + (label != null ? "/" + label : string.Empty));
        }

        public static void SendScreenUsage(string screen)
        {
            Trace.WriteLine("Analytics screen: " + screen);
        }

        public void SendMessageEvent(string category, string action, string label, int value = 0, bool nonInteraction = false)
        {
            Trace.WriteLine("Analytics event: " + category + "/" + action + "/" + label + "/" + value);
        }
    }
}
