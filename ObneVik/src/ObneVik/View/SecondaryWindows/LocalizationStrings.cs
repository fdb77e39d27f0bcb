namespace DTLiteHelper
{
    /// <summary>Strings named by key; DTLocalization looks the key up like any named string.</summary>
    public static class LocalizationStrings
    {
        public enum StringID
        {
            ST_NEED_TO_ENTER_SERVERNAME,
            ST_INCORRECT_SERVERPORT,
            ST_TWAINVALUECANNOTBEEMPTY,
            ST_DT_LITE_ERROR
        }
    }
}
