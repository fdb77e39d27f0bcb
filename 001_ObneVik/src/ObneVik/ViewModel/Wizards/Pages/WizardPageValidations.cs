using System;
using DotNetCommon.Utils;
using ObneVik.ViewModel.Interfaces;
using ObneVik.ViewModel.Wizards.Base;

namespace ObneVik.ViewModel.Wizards.Pages
{
	/// <summary>
	/// The checks the wizard pages share. Each sets the page's ErrorText to the id Validators answers and returns false
	/// when its rule fails.
	/// </summary>
	public static class WizardPageValidations
	{
		/// <summary>The folder of the file to be made exists.</summary>
		public static bool IsPathParamsValid<T>(T page) where T : DTWizardPageBaseVM, IBrowseImageFileModel
		{
			return Check(page, Validators.ValidateDestinationImagePath(page.ImagePath));
		}

		/// <summary>The image of the given size fits the destination: its free space and, on FAT32, the file size limit.</summary>
		public static bool IsVHDSizeValid<T>(T page, bool fixedSize) where T : DTWizardPageBaseVM, IBrowseImageFileModel, ISizeSelectionControls
		{
			if (!fixedSize)
			{
				return true;
			}
			long bytes = page.Size * (long)Math.Pow(1024, (int)page.SizeMeasurement);
			return Check(page, Validators.ValidateFat32DestinationImageSize(page.ImagePath, bytes))
				&& Check(page, Validators.ValidateDestinationPartitionAvailiableSpace(page.ImagePath, bytes));
		}

		private static bool Check(DTWizardPageBaseVM page, int errorId)
		{
			if (errorId != 0)
			{
				page.ErrorText.TranslationId = errorId;
				return false;
			}
			return true;
		}
	}
}
