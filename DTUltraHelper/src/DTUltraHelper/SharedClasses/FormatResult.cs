/*
 * Gives each format outcome an explicit integer code.
 */
namespace DTUltraHelper.SharedClasses
{
    public enum FormatResult
    {
        /// <summary>
        /// Zero, so a default-initialized FormatResult reads as Succes.
        /// </summary>
        Succes = 0,
        Failed = 1,
        Failed_VOLUME_IN_USE = 2,
        Failed_ACCESS_DENIED = 3,
        Failed_UAC_REQUEST_DENIED = 4
    }
}
