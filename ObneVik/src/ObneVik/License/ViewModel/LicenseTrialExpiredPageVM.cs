/*
 * Builds the texts for the trial-expired page. The link text and purchase URL both depend on how
 * many days ago the trial ended.
 */
using EngineLib;

namespace ObneVik.License.ViewModel
{
  internal class LicenseTrialExpiredPageVM : LicensePage
  {
    public LicenseTrialExpiredPageVM(LicenseInfo licenseInfo)
      : base(licenseInfo)
    {
    }

    public string EnhoyedTrial
    {
      get
      {
        return string.Format(Localization.GetString(9157), (object) "DAEMON Tools Lite");
      }
    }

    public override string GetBuyUrl()
    {
      // For a long expiry the link is plain. Otherwise it carries a coupon code and the hardware
      // id.
      if (this.IsLongTrialExpired)
        return string.Format("https://www.store.example/cart/buy_check?abbr={0}", (object) "DTLite");
      return string.Format("https://www.store.example/cart/buy_check?abbr={0}&coupon_code=20offultra&system_key={1}", (object) "DTLite", (object) this._licenseInfo.HardwareId);
    }

    public string LinkName
    {
      get
      {
        if (this.IsLongTrialExpired)
          return Localization.GetString(9172);
        return Localization.GetString(9159);
      }
    }

    public bool IsLongTrialExpired
    {
      get
      {
        // The trial counts as long expired only from four days past the end: -3 gives false and -4
        // gives true.
        return this._licenseInfo.TrialDaysLeft < -3;
      }
    }
  }
}
