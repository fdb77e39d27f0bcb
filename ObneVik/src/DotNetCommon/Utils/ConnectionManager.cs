namespace DotNetCommon.Utils
{
    /// <summary>
    /// The connection defaults the preference pages fall back on when nothing is stored: no proxy
    /// (empty host and account, port 0, which the proxy port rule refuses until one is entered)
    /// and the network server port the proxy page itself starts from.
    /// </summary>
    public static class ConnectionManager
    {
        public const string defaultProxyHost = "";
        public const int defaultProxyPort = 0;
        public const string defaultProxyUser = "";
        public const string defaultProxyPassword = "";
        public const int defaultPort = 33713;
    }
}
