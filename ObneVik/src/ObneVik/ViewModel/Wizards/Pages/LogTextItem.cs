/*
 * Holds one log entry's text and time string, both set by the constructor and left settable.
 */
namespace ObneVik.ViewModel.Wizards.Pages
{
    public class LogTextItem
    {
        public string logText { get; set; }
        public string time { get; set; }

        public LogTextItem(string _logText, string _time)
        {
            logText = _logText;
            time = _time;
        }
    }
}
