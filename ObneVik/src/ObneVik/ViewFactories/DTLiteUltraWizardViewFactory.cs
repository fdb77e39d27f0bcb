/*
 * Supplies the wizard pages for this edition through IWizardViewFactory. Each method builds a new
 * view on every call, so no page instance is reused. Where a page has two copies (View/WizardPages,
 * View/DT10WizardPages, View/WizardControls) the one whose code matches its page model is made. Three
 * requests have no view in the program and throw NotSupportedException: protected properties, TC
 * parameters and the USB grab format page (no wizard asks for them).
 */
using System.Windows.Controls;
using DotNetCommon.Interfaces;
using ObneVik.View.WizardPages;

namespace ObneVik.ViewFactories
{
	public class DTLiteUltraWizardViewFactory : IWizardViewFactory
	{
		public UserControl CreateAudioProjectPage()
		{
			return new ObneVik.View.WizardControls.AudioListControl();
		}

		public UserControl CreateDataProjectPage()
		{
			return new ObneVik.View.WizardControls.DataListControl();
		}

		public UserControl CreateProtectedPropertiesPage()
		{
			// Throws rather than returning null, so an unsupported page request fails at the call
			// itself.
			throw new System.NotSupportedException();
		}

		public UserControl CreateBootablePropertiesPage()
		{
			return new BootablePropertiesPageView();
		}

		public UserControl CrateEditImageAdvancedOptionsPage()
		{
			return new EditImageAdvancedOptionsView();
		}

		public UserControl CreateEraseDiscPage()
		{
			return new EraseDiscView();
		}

		public UserControl CreateBurnImagePage()
		{
			return new ObneVik.View.DT10WizardPages.BurnImageView();
		}

		public UserControl CreateConverterPage()
		{
			return new ObneVik.View.DT10WizardPages.ConverterParamsView();
		}

		public UserControl CreateCopyDiscPage()
		{
			return new ObneVik.View.DT10WizardPages.CopyDiscView();
		}

		public UserControl CreateRAMDiscPage()
		{
			return new ObneVik.View.DT10WizardPages.CreateRAMDiscView();
		}

		public UserControl CreateTCPage()
		{
			return new ObneVik.View.DT10WizardPages.CreateTrueCryptImageView();
		}

		public UserControl CreateGrabFormatPage()
		{
			throw new System.NotSupportedException();
		}

		public UserControl CreateTCParamsPage()
		{
			throw new System.NotSupportedException();
		}

		public UserControl CreateVHDPage()
		{
			return new ObneVik.View.DT10WizardPages.CreateVHDView();
		}

		public UserControl CreateGrabDiscPage()
		{
			return new MakeDiscImageView();
		}

		public UserControl CreateGrabDiscAdvancedParamsPage()
		{
			return new MakeDiscImageAdvancedParamsView();
		}

		public UserControl CreateProtectUSBPage()
		{
			return new ObneVik.View.DT10WizardPages.ProtectUSBView();
		}

		public UserControl CreateBootableUSBPage()
		{
			return new ObneVik.View.DT10WizardPages.WriteBootImageToUSBView();
		}

		public UserControl CreateScanPCPage()
		{
			return new ObneVik.View.WizardControls.ScanPC.ScanListControl();
		}

		public UserControl CreateWritableROMPage()
		{
			return new ObneVik.View.DT10WizardPages.WritableROMView();
		}

		public UserControl CreateProgressPage()
		{
			return new ProgressPageView();
		}

		public UserControl CreateAddNetworkDrivePage()
		{
			return new ObneVik.View.DT10WizardPages.NetworkDeviceSettingsView();
		}

		public UserControl CreateAdvancedMountVhdPage()
		{
			return new AdvancedMountView();
		}

		public UserControl CreateAdvancedMountEmuTypePage()
		{
			return new AdvancedMountEmuTypeView();
		}

		public UserControl CreateBackupTypePage()
		{
			return new ObneVik.View.DT10WizardPages.BackupTypeView();
		}

		public UserControl CreateBackupSourcePage()
		{
			return new ObneVik.View.DT10WizardPages.BackupSourceView();
		}
	}
}
