/*
 * Groups the constant strings for analytics: one account identifier plus category and action
 * names, told apart by their ANALYTICS_CATEGORY_ and ANALYTICS_ACT_ prefixes.
 */
namespace ObneVik.Analytics
{
    static class AnalyticsStrings
    {
        
        /// <summary>
        /// Being const, each use is replaced by this value at compile time, so changing it needs a
        /// rebuild of the code that uses it.
        /// </summary>
        public const string ANALYTICS_ID_GOOGLE_ANALYTICS_ACCOUNT = "UA-00000000-0";
        public const string ANALYTICS_ACT_GROUPS_ACTIVATIONS = "GroupsActivations";
        public const string ANALYTICS_CATEGORY_APP = "Application";
        public const string ANALYTICS_CATEGORY_GUI = "GUI";
        public const string ANALYTICS_CATEGORY_OPTION_CHANGES = "OptionChanges";
        public const string ANALYTICS_ACT_WIZARDS = "Wizards";
        public const string ANALYTICS_ACT_WAY = "MountWay";
        public const string ANALYTICS_ACT_TYPE = "MountType";
        public const string ANALYTICS_ACT_SOURCE = "MountSource";
        public const string ANALYTICS_ACT_IMAGE_TYPE = "ImageType";
        public const string ANALYTICS_ACT_THEME = "Theme";
        public const string ANALYTICS_ACT_ALLOW_STAT = "AllowStat";
    }
}
