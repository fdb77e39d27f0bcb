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

		public DaemonEngineStandIn(string stateFolder)
		{
			StateFolder = stateFolder;
			Directory.CreateDirectory(stateFolder);
			_mediaManager = new MediaManagerStandIn(stateFolder);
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

		public ILanguageManager GetLanguageManager()
		{
			throw new NotSupportedException("GetLanguageManager");
		}

		public IDeviceManager GetDeviceManager()
		{
			throw new NotSupportedException("GetDeviceManager");
		}

		public void CheckSPTD(out uint SPTDVersion, out uint RequiredSPTDVersion, out uint SCSISupport, out uint IDESupport)
		{
			throw new NotSupportedException("CheckSPTD");
		}

		public ISupportedImages GetSupportedImages()
		{
			throw new NotSupportedException("GetSupportedImages");
		}

		public ISupportedAudioFiles GetSupportedAudio()
		{
			throw new NotSupportedException("GetSupportedAudio");
		}

		public ITree CreateFilesTree()
		{
			throw new NotSupportedException("CreateFilesTree");
		}

		public void GetCryptInfo(out ICryptInfo ppCryptInfo)
		{
			throw new NotSupportedException("GetCryptInfo");
		}

		public void GetImageInfo(string bsFileName, out IImageInfo ppImageInfo)
		{
			throw new NotSupportedException("GetImageInfo");
		}

		public IHashManager GetHashManager()
		{
			throw new NotSupportedException("GetHashManager");
		}

		public IImageCatalog GetImageCatalog()
		{
			throw new NotSupportedException("GetImageCatalog");
		}
	}
}
