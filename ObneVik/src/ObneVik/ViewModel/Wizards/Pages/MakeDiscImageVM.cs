/*
 * Backs the wizard page that saves the inserted disc as an image file. It proposes a unique target
 * path, restores the last image type from settings, and keeps the type list and file name in step
 * with the current disc. When the disc changes, an APE entry is added for audio CDs or removed
 * otherwise, and a cleaned media label becomes the file name. On Next it checks the license and
 * feature state, may switch away from ISO for multi-session discs, and creates the target file
 * before handing off to the base page.
 */
using ObneVik.Utils;
using ObneVik.View;
using ObneVik.View.SecondaryWindows;
using DotNetCommon.Utils;
using ObneVik.ViewModel.Wizards.Base;
using Microsoft.Win32;
using System;
using System.Linq;
using System.Windows;
using DotNetCommon.ViewModel.Base;
using JalraLia.NET.Common.Localization;
using JalraLia.NET.Common.View.SecondaryWindows.DTMessageBox;

namespace ObneVik.ViewModel.Wizards.Pages
{
  internal class MakeDiscImageVM : MakeDiscImageAdvancedParamsVM
  {
    bool _advancedOptionsEnabled;

    public MakeDiscImageVM(DTWizardBase wizard)
      : base(wizard)
    {
      ImagePath = Settings.ImagesCustomFolder;
      // The folder is joined directly to the name, and GetUniqueFileName adjusts the result so it
      // does not collide with an existing file.
      ImagePath = EngineHelper.GetUniqueFileName(ImagePath + "NewImage." + CurrentImageTypeStr, false);

      try
      {
        int savedImageType = Settings.GetValue("GuiNamespace", "MakeImageType", 0); // saved as the ImageType value, not a list index
        // First throws when no available type has the saved value. The catch then falls back to
        // the first entry, or to null if the list is empty.
        CurrentImageType = AvailableImageTypes.First(type => (int)type.Value == savedImageType);
      }
      catch (Exception)
      {
        CurrentImageType = AvailableImageTypes.FirstOrDefault();
      }

      PageName.TranslationId = 8207;
      PageName.IsUpperCase = true;

      // Setting this goes through the setter, so the Next button text is also set here.
      AdvancedOptionsEnabled = true;
      // The space message is built from localized text, so it is re-raised whenever the language
      // changes.
      TranslationManager.Instance.LanguageChanged += (sender, args) =>
      {
        OnPropertyChanged("DT10YouAreUsingSpaceStr");
      };
    }

    public override bool CanMoveToNextPage(bool resetErrorState = true, bool notifyLinkedModel = true)
    {
      if (!Wizard.IsWizardUnlocked && !Wizard.FullyUnlocked)
        return true;

      if (!WizardPageValidations.IsBurnToDiscValid(this))
        return false;

      // A source with nothing used stops here with a warning, before the path and free-space
      // checks run.
      if (UsedSpace == 0)
      {
        ErrorText.TranslationId = 8308;
        ErrorDescription.TranslationId = 8720;
        ErrorMessageImage = MessageBoxImage.Warning;
        return false;
      }

      if (!WizardPageValidations.IsPathParamsValid(this))
        return false;

      if (! WizardPageValidations.IsFileSaveAlowedSpaceValidation(this, UsedSpace))
        return false;

      return base.CanMoveToNextPage(resetErrorState, notifyLinkedModel);
    }

    public override void OnShowPage()
    {
      // A fresh default path is generated only after the planned operation has finished. Otherwise
      // the path the user chose is kept.
      if (CurrentPlannedOperationFinished)
      {
        ImagePath = Settings.ImagesCustomFolder;
        ImagePath = EngineHelper.GetUniqueFileName(ImagePath + "NewImage." + CurrentImageTypeStr, false);
        CurrentPlannedOperationFinished = false;
      }
     
      Password = "";
      PasswordConfirm = "";

      OnPropertyChanged("NextIsEnabled");
      base.OnShowPage();
      Refresh();
    }
    public override void OnCurrentDiscTypeChanged()
    {
      if (CurrentPhysicalDevice.Value != null)
      {
        if (EngineHelper.IsAudioCD(CurrentPhysicalDevice.Value.GetDeviceInfo(0)))
        {
          // A count of 3 is taken as the list without APE, so APE is appended at index 3.
          // MoveNextPageCommandExecute relies on that position.
          if (AvailableImageTypes.Count == 3)
          {
            AvailableImageTypes.Add(new ViewModelItem<ImageType>(8362, ImageType.APE));
          }
        }
          else
            // Audio disk become data or inserted audio disk removed then remove APE image type from available image types
            if (AvailableImageTypes.Count == 4)
            {
            // First check if currently selected image type is APE and reset it if it's true
            if (CurrentImageType == AvailableImageTypes.ElementAt(3))
              CurrentImageType = AvailableImageTypes.ElementAt(0);
            
            // The selection is moved to the first entry beforehand, so it never refers to the
            // removed APE item.
            AvailableImageTypes.RemoveAt(3);
          }

        string label = CurrentPhysicalDevice.Value.GetMediaLabel();

        if (label != "")
        {
          // replace path separators with '.'
          label = label.Replace("\\", ".");
          // Example: the label 'A/B:C' becomes 'A.B:C' here, and the loop below drops ':' to give
          // 'A.BC'.
          label = label.Replace("/", ".");

          // remove invalid characters
          string invalidChars = "/\\:*?\"<>|";
          for (int i = 0; i < invalidChars.Length; i++)
            label = label.Replace(invalidChars.ElementAt(i).ToString(), "");

          // A label made only of invalid characters ends up empty and leaves the path unchanged.
          if (label != "")
          {
            string folder = System.IO.Path.GetDirectoryName(ImagePath);
            // Only the file name is replaced, and the folder of the current ImagePath is kept.
            ImagePath = EngineHelper.GetUniqueFileName(folder + @"\" + label + "." + CurrentImageTypeStr, false);
          }
        }
      }
      OnPropertyChanged("NextIsEnabled");
    }

    public override bool MoveNextPageCommandExecute()
    {
      BaseApp.m_License.CheckLicense();
      if (!Wizard.CheckFeatureState())
        return false;

      // For a multi-session disc, ISO is switched after confirmation: an audio CD moves to APE at
      // index 3, and any other disc moves to the first entry. Answering No cancels Next. The
      // empty-source check runs only when this branch is not taken.
      if (CurrentImageType.Value == ImageType.ISO && IsMultiSession())
      {
        string question = Localization.GetString(4489);
        string questionDetail;
        if (EngineHelper.IsAudioCD(CurrentPhysicalDevice.Value.GetDeviceInfo(0)))
        {
          questionDetail = Localization.GetString(4762);
          if (DTMessageBox.Show(Wizard.WizardWindow, question + questionDetail, MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
            return false;
          CurrentImageType = AvailableImageTypes.ElementAt(3); //3 equals 'APE'
                                                               
        }
        else
        {
          questionDetail = Localization.GetString(4761);
          if (DTMessageBox.Show(Wizard.WizardWindow, question + questionDetail, MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
            return false;
          CurrentImageType = AvailableImageTypes.ElementAt(0);
        }
      }
      else
        if (UsedSpace == 0)
      {
        DTMessageBox.Show(Wizard.WizardWindow, Localization.GetString(8308), MessageBoxButton.OK, MessageBoxImage.Error);
        return false;
      }
      
      RefreshExtension();
      if (!EngineHelper.TryCreateFolderAndFile(ImagePath))
        return false;

      // add suffix indices for duplicit names
      ImagePath = EngineHelper.GetUniqueFileName(ImagePath, false);

      return base.MoveNextPageCommandExecute();
    }

    private bool IsMultiSession()
    {
      // More than one track on the media of device info 0 counts as multi-session.
      if (CurrentPhysicalDevice.Value.GetDeviceInfo(0).GetMediaInfo().GetTracksNum() > 1)
        return true;

      return false;
    }

    public bool AdvancedOptionsEnabled
    {
      get
      {
        return _advancedOptionsEnabled;
      }
      set
      {
        if (_advancedOptionsEnabled == value)
          return;

        _advancedOptionsEnabled = value;
        OnPropertyChanged("AdvancedOptionsEnabled");
        SetNextButtonText();
      }
    }

    public override void SetNextButtonText()
    {
      if (!Wizard.IsWizardUnlocked)
        _nextButtonText.TranslationId = 9120;
      else
        _nextButtonText.TranslationId = 8479;
    }

    public override void Refresh()
    {
      RefreshDevices();
    }

    public override String DT10YouAreUsingSpaceStr
    {
      get
      {
        // This text is returned unchanged if fetching or formatting the localized string throws.
        string retVal = "LOCALIZATION ERROR STRING BAD FORMAT"; //international version missing string or bad format
        try
        {
          retVal = Localization.GetString(8979);
          // Placeholder {0} gets the used size and {1} the maximum, both formatted by
          // GetFileSizeString.
          retVal = String.Format(retVal, EngineHelper.GetFileSizeString(UsedSpace),
                                  EngineHelper.GetFileSizeString(MaxSpace));
        }
        catch (Exception) { }

        return retVal;
      }
    }
  }
}
