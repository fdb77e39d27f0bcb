// Stand-in for the native engine (engine.dll!GetDTEngine): not the real engine. It keeps its state in memory and in
// files under the folder its creator names; licence checks always come back not activated, and activation is refused.
using System;
using System.IO;
using EngineLib;

namespace EngineStandIn
{
	public class DaemonEngineStandIn : IDaemonProEngine
	{
		private readonly MediaManagerStandIn _mediaManager;
		private readonly FileAssociationManagerStandIn _fileAssociationManager = new FileAssociationManagerStandIn();
		private readonly LanguageManagerStandIn _languageManager;
		private readonly ImageCatalogStandIn _imageCatalog;
		private readonly HashManagerStandIn _hashManager = new HashManagerStandIn();

		/// <summary>An engine keeping its files under stateFolder, offering the languages named (English names).</summary>
		public DaemonEngineStandIn(string stateFolder, params string[] languages)
		{
			StateFolder = stateFolder;
			Directory.CreateDirectory(stateFolder);
			_mediaManager = new MediaManagerStandIn(stateFolder);
			_languageManager = new LanguageManagerStandIn(languages);
			_imageCatalog = new ImageCatalogStandIn(stateFolder);
		}

		public string StateFolder { get; private set; }

		/// <summary>Window handle of the last Initialization, IntPtr.Zero before any.</summary>
		public IntPtr InitializedFor { get; private set; }

		public int InitializationCount { get; private set; }

		public void Initialization(IntPtr WndHandle, out int adminRequired, out int rebootRequired)
		{
			InitializedFor = WndHandle;
			InitializationCount++;
			adminRequired = 0;
			rebootRequired = 0;
		}

		public void CheckActivation(TCheckType checkType, out TCheckingResultInfo res)
		{
			res = NotActivated();
		}

		public void CheckActivation(int purpose, int bForce, out TCheckingResultInfo res)
		{
			res = NotActivated();
		}

		public void ActivateLicense(LicenseType licenseType, string bsSerial, string bsEmail, out TCheckingResultInfo res)
		{
			res = NotActivated();
			res.Result = TLicenseCheckingResult.lcrInvalidLicense;
		}

		private static TCheckingResultInfo NotActivated()
		{
			return new TCheckingResultInfo
			{
				Result = TLicenseCheckingResult.lcrNotActivated,
				IsSuccessResult = 0,
				FeaturesCount = 0,
			};
		}

		public IMediaManager GetMediaManager()
		{
			return _mediaManager;
		}

		public IFileAssociationManager GetFileAssociationManager()
		{
			return _fileAssociationManager;
		}

		public ILanguageManager GetLanguageManager() { return _languageManager; }
		public IDeviceManager GetDeviceManager() { return _mediaManager; }
		public ISupportedImages GetSupportedImages() { return new SupportedImagesStandIn(false); }
		public ISupportedAudioFiles GetSupportedAudio() { return new SupportedImagesStandIn(true); }
		public ITree CreateFilesTree() { return new FilesTreeStandIn(); }
		public void GetCryptInfo(out ICryptInfo ppCryptInfo) { ppCryptInfo = new CryptInfoStandIn(); }
		/// <summary>A catalogued image answers with its catalog item's information (defaults, title, genre, box art).</summary>
		public void GetImageInfo(string bsFileName, out IImageInfo ppImageInfo)
		{
			ppImageInfo = _imageCatalog.Root.Find(bsFileName, FieldType.ftFileName)?.Info ?? new ImageInfoStandIn(bsFileName);
		}
		public IHashManager GetHashManager() { return _hashManager; }
		public IImageCatalog GetImageCatalog() { return _imageCatalog; }

		/// <summary>No SPTD driver is installed here: every version and support flag reads 0.</summary>
		public void CheckSPTD(out uint SPTDVersion, out uint RequiredSPTDVersion, out uint SCSISupport, out uint IDESupport)
		{
			SPTDVersion = RequiredSPTDVersion = SCSISupport = IDESupport = 0;
		}
	}
}
