using System;
using System.Globalization;
using System.IO;
using EngineLib;
using ObneVik.ViewModel.Wizards.Pages.Base;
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
		private const int NoDeviceId = 8324;
		private const int NoDiscId = 8719;
		private const int EmptyPasswordId = 4706;
		private const int PasswordMismatchId = 4201;
		private const int PathNotFoundId = 4650;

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

		/// <summary>The image to be read exists.</summary>
		public static bool IsPathParamsForExistingImageValid<T>(T page) where T : DTWizardPageBaseVM, IBrowseImageFileModel
		{
			return Check(page, Validators.ValidateExistingImagePath(page.ImagePath));
		}

		/// <summary>A file of the size fits where the page saves it (free space; on FAT32 the file size limit).</summary>
		public static bool IsFileSaveAlowedSpaceValidation<T>(T page, long size) where T : DTWizardPageBaseVM, IBrowseImageFileModel
		{
			return Check(page, Validators.ValidateFat32DestinationImageSize(page.ImagePath, size))
				&& Check(page, Validators.ValidateDestinationPartitionAvailiableSpace(page.ImagePath, size));
		}

		/// <summary>A device is chosen (8324) and holds a disc (8719).</summary>
		public static bool IsBurnToDiscValid(DeviceInfo page)
		{
			if (page.CurrentPhysicalDevice == null || page.CurrentPhysicalDevice.Value == null)
			{
				return Check(page, NoDeviceId);
			}
			return Check(page, page.CurrentDiskType == DiskType.dtNO_MEDIA || page.CurrentDiskType == DiskType.dtUNKNOWN ? NoDiscId : 0);
		}

		/// <summary>A password asked for is given (4706) and confirmed (4201).</summary>
		public static bool IsPasswordParamsValid<T>(T page) where T : DTWizardPageBaseVM, IPasswordSetModel
		{
			if (!page.IsSetPasswordEnabled || !page.IsSetPasswordChecked)
			{
				return true;
			}
			if (string.IsNullOrEmpty(page.Password))
			{
				return Check(page, EmptyPasswordId);
			}
			return Check(page, page.Password != page.PasswordConfirm ? PasswordMismatchId : 0);
		}

		/// <summary>The folder exists (4650, the "path not found" id Validators answer, unless told not to show it).</summary>
		public static bool IsDirectoryPathParamsValidAndExists(DTWizardPageBaseVM page, bool showError, string path)
		{
			bool exists = !string.IsNullOrWhiteSpace(path) && Directory.Exists(path.Trim());
			return exists || !showError || Check(page, PathNotFoundId);
		}

		// The three rules below have no message of their own in the code: a failure only keeps Next disabled.

		/// <summary>A split file has a part size.</summary>
		public static bool IsSplitParamsValid(ISplitFileControls page)
		{
			return !page.IsSplitFileEnabled || !page.IsSplitFileChecked || page.SplitSize > 0;
		}

		/// <summary>The range of sectors to clear does not end before it starts.</summary>
		public static bool IsClearSectorsParamsValid(IClearSectorsControls page)
		{
			return !page.IsClearSectorsEnabled || !page.IsClearSectorsChecked || page.StartSector <= page.EndSector;
		}

		/// <summary>A bootable project has a hexadecimal load segment and a sector count.</summary>
		public static bool IsBootableParamsValid(IBootableControls page)
		{
			int segment;
			return !page.IsBootable
				|| (int.TryParse(page.LoadSegment, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out segment) && page.SectorsCount > 0);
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
