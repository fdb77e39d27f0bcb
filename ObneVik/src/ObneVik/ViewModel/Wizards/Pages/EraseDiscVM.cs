/*
 * Backs the erase-disc wizard page. It holds the quick/full erase choice and blocks Next unless
 * the selected drive holds rewritable media. On Next it stores the selected drive's position in
 * the device list into BaseApp.CurrentDevice. CanMoveToNextPage also sets IsSpeedEnabled and
 * raises its change notification, so bound controls follow the latest media check.
 */
using ObneVik.ViewModel.Interfaces;
using System.Windows;
using System.Windows.Controls;
using ObneVik.ViewModel.Wizards.Pages.Base;
using ObneVik.ViewModel.Wizards.Base;
using ObneVik.Utils;
using EngineLib;

namespace ObneVik.ViewModel.Wizards.Pages
{
  internal class EraseDiscVM : DeviceInfo, IEraseMode
  {
    /// <summary>
    /// The constructor starts these at quick = true and full = false, and only the quick flag
    /// decides CurrentEraseType.
    /// </summary>
    bool _isQuickErase;
    bool _isFullErase;
    
    /// <summary>
    /// Only CanMoveToNextPage writes this, so IsSpeedEnabled reflects the most recent validation
    /// run.
    /// </summary>
    bool _isSpeedEnabled;

    public bool IsQuickErase
    {
      get
      {
        return _isQuickErase;
      }
      set
      {
        if (_isQuickErase == value)
          return;

        _isQuickErase = value;
        OnPropertyChanged("IsQuickErase");
      }
    }    
    
    public bool IsFullErase
    {
      get
      {
        return _isFullErase;
      }
      set
      {
        if (_isFullErase == value)
          return;

        _isFullErase = value;
        OnPropertyChanged("IsFullErase");
      }
    }

    public EraseDiscVM(DTWizardBase wizard): base (wizard, true)
    {
      PageName.TranslationId = 8101;
      PageName.IsUpperCase = true;

      _isQuickErase = true;
      _isFullErase = false;
    }

    public override bool MovePrevPageCommandExecute()
    {
      return false;
    }

    public override bool MoveNextPageCommandExecute()
    {
      BaseApp.m_License.CheckLicense();
      if (!Wizard.CheckFeatureState())
        return false;

      // IndexOf gives the position of the selected drive in PhysicalDevices, which becomes the
      // application-wide current device.
      BaseApp.CurrentDevice = PhysicalDevices.IndexOf(CurrentPhysicalDevice);

      return base.MoveNextPageCommandExecute();
    }

    public override bool CanMoveToNextPage(bool resetErrorState = true, bool notifyLinkedModel = true)
    {
      // While the wizard is neither unlocked nor fully unlocked, Next is allowed without any media
      // checks.
      if (!Wizard.IsWizardUnlocked && !Wizard.FullyUnlocked)
        return true;

      if (!WizardPageValidations.IsBurnToDiscValid(this))
        return false;

      // A non-rewritable disc disables speed selection, sets error 8731 and stops here. A
      // rewritable one re-enables speed and goes on to the base checks.
      if (!EngineHelper.IsRWDisc(CurrentDiskType))
      {
        _isSpeedEnabled = false;
        OnPropertyChanged("IsSpeedEnabled");

        ErrorText.TranslationId = 8731;
        ErrorMessageImage = MessageBoxImage.Error;
        return false;
      }
      else
      {
        _isSpeedEnabled = true;
        OnPropertyChanged("IsSpeedEnabled");
      }

      return base.CanMoveToNextPage(resetErrorState, notifyLinkedModel);
    }

    protected override string NextButtonStyleKey
    {
      get
      {
        return "ButtonOrange";
      }
    }

    public override void Refresh()
    {
      RefreshDevices();
    }

    public override bool IsSpeedEnabled
    {
      get
      {
        return _isSpeedEnabled;
      }
    }

    public EraseDiskType CurrentEraseType
    {
      get
      {
        // Full erase is returned whenever IsQuickErase is false, whatever IsFullErase holds.
        if (IsQuickErase)
          return EraseDiskType.edQuick;
        else
          return EraseDiskType.eqFull;
      }
    }
  }
}
