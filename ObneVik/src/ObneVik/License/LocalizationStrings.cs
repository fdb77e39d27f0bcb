namespace ObneVik.License
{
    /// <summary>
    /// Names of the licence texts. Their numeric ids are in no file of the repo, so they are looked up
    /// by name (Localization.GetString(Enum)).
    /// </summary>
    public enum LocalizationStrings
    {
        MSG_CHECKING_LICENSE,
        MSG_CHECK_UPDATES,
        APP_LATEST_VERSION,
        FIELD_ACTIVATED_LICENSE,
        FIELD_TRIAL_LICENSE_INFORMATION,
        MSG_CANNOT_CHECK_STATUS,
        FIELD_THANK_YOU,
        FIELD_TRIAL_EXPIRED,
        FIELD_TRIAL_EXPIRES_ON,
        FIELD_PAID_UNCHECKED_INFORMATION,
        FIELD_THANK_YOU_FOR_PURCHASE,
        FIELD_PAID_UNCHECKED_DESCRIPTION
    }
}
