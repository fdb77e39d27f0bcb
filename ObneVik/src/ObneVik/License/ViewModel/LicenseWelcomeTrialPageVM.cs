/*
 * Builds the texts and purchase link for the trial welcome page from the shared licence info,
 * choosing upgrade or standard wording by IsTryUpdateVersion. The constructor fills the two
 * notifying properties once. The other texts are recomputed on every read, so they follow the
 * current licence info but raise no change notification.
 */
using EngineLib;

namespace ObneVik.License.ViewModel
{
  internal class LicenseWelcomeTrialPageVM : LicensePage
  {
    private string _updateActivateDescription;
    private string _forFree;

    public LicenseWelcomeTrialPageVM(LicenseInfo licenseInfo)
      : base(licenseInfo)
    {
      int trialDaysLeft = this._licenseInfo.TrialDaysLeft;
      // The days left are read once, at construction. For example, 14 is formatted into the
      // template as "14", and the text stays the same unless the setter is called again.
      this.UpdateActivateDescription = string.Format(Localization.GetString(9085), (object) trialDaysLeft.ToString());
      this.ForFree = Localization.GetString(9084);
    }

    public string ThankYou
    {
      get
      {
        // The version is joined straight onto the product name with no space, so the argument ends
        // in "10.3".
        if (this._licenseInfo.IsTryUpdateVersion)
          return string.Format(Localization.GetString(9171), (object) "DAEMON Tools Lite" + 10.ToString() + "." + 3.ToString());
        return string.Format(Localization.GetString(9170), (object) "DAEMON Tools Lite");
      }
    }

    public string ThankYouDescription
    {
      get
      {
        return Localization.GetString(4991);
      }
    }

    public string UpdateActivateDescription
    {
      get
      {
        return this._updateActivateDescription;
      }
      set
      {
        // An unchanged value returns early, so bindings are not notified needlessly.
        if (value == this._updateActivateDescription)
          return;
        this._updateActivateDescription = value;
        this.OnPropertyChanged(nameof (UpdateActivateDescription));
      }
    }

    public string ForFree
    {
      get
      {
        return this._forFree;
      }
      set
      {
        if (value == this._forFree)
          return;
        this._forFree = value;
        this.OnPropertyChanged(nameof (ForFree));
      }
    }

    public string TrialActionDescription
    {
      get
      {
        if (this._licenseInfo.IsTryUpdateVersion)
          return string.Format(Localization.GetString(9168), (object) "DAEMON Tools Lite");
        return string.Format(Localization.GetString(9167), (object) "DAEMON Tools Lite");
      }
    }

    public override string GetBuyUrl()
    {
      // An upgrade trial puts the existing serial into the cart link. Otherwise a fixed purchase
      // link is returned.
      if (this._licenseInfo.IsTryUpdateVersion)
        return string.Format("https://www.store.example/cart/set_upgrade?config[type]=update&config[serial]={0}", (object) this._licenseInfo.GetExistingSerial());
      return string.Format("https://www.store.example/cart/buy_check?abbr=dtultra");
    }

    public bool IsTryUpdate
    {
      get
      {
        return this._licenseInfo.IsTryUpdateVersion;
      }
    }
  }
}
