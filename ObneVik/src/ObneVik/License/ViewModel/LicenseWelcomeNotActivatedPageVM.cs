/*
 * Activates a free licence when the command runs and moves the wizard on according to the result.
 * The engine call returns checking info, which is loaded back into the shared licence info before
 * any check reads it.
 */
using ObneVik.ViewModel;
using EngineLib;
using System;
using System.Windows.Input;
using JalraLia.NET.Common.Utils.Clases;

namespace ObneVik.License.ViewModel
{
  internal class LicenseWelcomeNotActivatedPageVM : LicensePage
  {
    private RelayCommand _ActivateTrialCommand;

    public LicenseWelcomeNotActivatedPageVM(LicenseInfo licenseInfo)
      : base(licenseInfo)
    {
    }

    private void OnActivateTrialCommand()
    {
      // The command does nothing unless the current licence type is free.
      if (this._licenseInfo.LicenseType != LicenseType.ltFree)
        return;
      TCheckingResultInfo pCheckingInfo;
      BaseApp.daemonEngine.ActivateLicense(LicenseType.ltFree, "", "", out pCheckingInfo);
      this._licenseInfo.GetLicenseInfo(pCheckingInfo);
      // On success, a message registered under a fixed string is posted to handle 0xFFFF, the
      // broadcast handle, so other top-level windows receive it. A non-empty offer HTML opens the
      // offer page; otherwise the wizard closes.
      if (this._licenseInfo.IsCheckActivationClean())
      {
        uint lpString = BaseApp.RegisterWindowMessage("{0096367B-A96C-4803-91A0-733D59AB6220}");
        BaseApp.PostMessage(new IntPtr((int) ushort.MaxValue), lpString, 0, 0);
        if (!string.IsNullOrEmpty(this._licenseInfo.OfferHtml))
          this.OnShowWizardPageAction(LicenseWizardActions.LicenseErrorWithOffer);
        else
          this.OnShowWizardPageAction(LicenseWizardActions.Close);
      }
      else
        this.CheckLicenseError();
    }

    public ICommand ActivateTrialCommand
    {
      get
      {
        // The command is created on first read and cached, so bindings share one instance.
        return (ICommand) this._ActivateTrialCommand ?? (ICommand) (this._ActivateTrialCommand = new RelayCommand(new System.Action(this.OnActivateTrialCommand)));
      }
    }
  }
}
