/*
 * Declares one creation method per wizard page. Each method returns a WPF UserControl, and the
 * interface keeps no state and needs no order of calls.
 */
using System.Windows.Controls;

namespace DotNetCommon.Interfaces
{
	/// <summary>Makes the wizard page views (BaseApp.WizardViewFactory); the program registers its factory in Main.</summary>
	public interface IWizardViewFactory
	{
		/// <summary>
		/// The return type is the UserControl base, so callers never see a concrete page class.
		/// </summary>
		UserControl CreateAudioProjectPage();
		UserControl CreateDataProjectPage();
		UserControl CreateProtectedPropertiesPage();
		UserControl CreateBootablePropertiesPage();
		/// <summary>
		/// The name stands as declared, so implementations must match it exactly.
		/// </summary>
		UserControl CrateEditImageAdvancedOptionsPage();
		UserControl CreateEraseDiscPage();
		UserControl CreateBurnImagePage();
		UserControl CreateConverterPage();
		UserControl CreateCopyDiscPage();
		UserControl CreateRAMDiscPage();
		UserControl CreateTCPage();
		UserControl CreateGrabFormatPage();
		UserControl CreateTCParamsPage();
		UserControl CreateVHDPage();
		UserControl CreateGrabDiscPage();
		UserControl CreateGrabDiscAdvancedParamsPage();
		UserControl CreateProtectUSBPage();
		UserControl CreateBootableUSBPage();
		UserControl CreateScanPCPage();
		UserControl CreateWritableROMPage();
		UserControl CreateProgressPage();
		UserControl CreateAddNetworkDrivePage();
		UserControl CreateAdvancedMountVhdPage();
		UserControl CreateAdvancedMountEmuTypePage();
		UserControl CreateBackupTypePage();
		UserControl CreateBackupSourcePage();
	}
}
