/*
 * Supplies the wizard pages for this edition through IWizardViewFactory. Each method builds a new
 * view on every call, so no page instance is reused. Five requests are not handled and throw
 * NotSupportedException, so callers must not ask this factory for protected properties, bootable
 * properties, advanced image edit options, TC parameters or advanced grab-disc parameters.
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
			return new AudioProjectPageView();
		}

		public UserControl CreateDataProjectPage()
		{
			return new DataProjectPageView();
		}

		public UserControl CreateProtectedPropertiesPage()
		{
			// Throws rather than returning null, so an unsupported page request fails at the call
			// itself.
			throw new System.NotSupportedException();
		}

		public UserControl CreateBootablePropertiesPage()
		{
			throw new System.NotSupportedException();
		}

		public UserControl CrateEditImageAdvancedOptionsPage()
		{
			throw new System.NotSupportedException();
		}

		public UserControl CreateEraseDiscPage()
		{
			return new EraseDiscView();
		}

		public UserControl CreateBurnImagePage()
		{
			return new BurnImageView();
		}

		public UserControl CreateConverterPage()
		{
			return new ConverterParamsView();
		}

		public UserControl CreateCopyDiscPage()
		{
			return new CopyDiscView();
		}

		public UserControl CreateRAMDiscPage()
		{
			return new CreateRAMDiscView();
		}

		public UserControl CreateTCPage()
		{
			return new CreateTrueCryptImageView();
		}

		public UserControl CreateGrabFormatPage()
		{
			return new GrabFormatUSBView();
		}

		public UserControl CreateTCParamsPage()
		{
			throw new System.NotSupportedException();
		}

		public UserControl CreateVHDPage()
		{
			return new CreateVHDView();
		}

		public UserControl CreateGrabDiscPage()
		{
			return new MakeDiscImageView();
		}

		public UserControl CreateGrabDiscAdvancedParamsPage()
		{
			throw new System.NotSupportedException();
		}

		public UserControl CreateProtectUSBPage()
		{
			return new ProtectUSBView();
		}

		public UserControl CreateBootableUSBPage()
		{
			return new WriteBootImageToUSBView();
		}

		public UserControl CreateScanPCPage()
		{
			return new ScanThisPCView();
		}

		public UserControl CreateWritableROMPage()
		{
			return new WritableROMView();
		}

		public UserControl CreateProgressPage()
		{
			return new ProgressPageView();
		}

		public UserControl CreateAddNetworkDrivePage()
		{
			return new NetworkDeviceSettingsView();
		}

		public UserControl CreateAdvancedMountVhdPage()
		{
			return new AdvancedMountVhdView();
		}

		public UserControl CreateAdvancedMountEmuTypePage()
		{
			return new AdvancedMountEmuTypeView();
		}
	}
}
