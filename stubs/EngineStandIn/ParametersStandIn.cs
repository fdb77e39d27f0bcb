// Stand-in for the native engine's operation parameters (burn, erase, grab, copy, save, convert, hash, image search):
// one plain holder of whatever the caller sets. Not the real engine.
using System.Collections.Generic;
using EngineLib;

namespace EngineStandIn
{
	/// <summary>
	/// One mutable holder implements every parameter interface, so setters that share a field
	/// overwrite each other. SetDevice and SetReadDevice both set Device. SetWriteSpeed,
	/// SetEraseSpeed and SetSpeed all set Speed. SetPassword and SetImagePassword both set
	/// Password. AddExtension stores each extension lower-cased with one leading dot, so "ISO" and
	/// ".iso" both become ".iso". Clear empties only the folders, the extensions and the found
	/// count.
	/// </summary>
	public class ParametersStandIn : IBurnParameters, IEraseParameters, IGrabParameters, IDiskCopyParameters,
		ISaveImageParameters, IConvertParameters, IConvertCollection, IHashParameters, ISearchImagesParameters
	{
		public IMediaProcessLogHandler LogHandler;
		public int Asynchronous;
		public IPhysicalDevice Device, WriteDevice;
		public string ImageFileName, OutputFileName, Password, DestPassword, SourceImage, DestImagePath, HashFilePath;
		public TSpeed Speed;
		public int Verify, Finalize, DeleteSource, BurnRMPS, EraseBefore, Compress, SplitImage, SplitSizeInKb, CryptPassword;
		public int DeleteImageOnError, LockDevice, OpenExclusively, FlyCopy, AddToIC;
		public uint NumberOfCopies = 1, ClearStart, ClearEnd, SplitSize;
		public BurnType BurnType;
		public EraseDiskType EraseType;
		public IGrabberProfile Profile;
		public ITree Tree;
		public DiskFileSystemType FileSystem;
		public IAudioList AudioList;
		public DiskType DiskType;
		public ITreeItems ICFolder;
		public string ICImageName;
		public HashType HashType;
		public readonly List<IConvertParameters> Items = new List<IConvertParameters>();
		public readonly List<string> Folders = new List<string>(), Extensions = new List<string>();
		public int SearchSubFolders, SearchSystemFolders, FoundCount;

		public void SetLogHandler(IMediaProcessLogHandler pVal) { LogHandler = pVal; }
		public void SetAsynchronous(int bAsynch) { Asynchronous = bAsynch; }
		public void SetDevice(IPhysicalDevice pDevice) { Device = pDevice; }
		public void SetReadDevice(IPhysicalDevice pDevice) { Device = pDevice; }
		public void SetWriteDevice(IPhysicalDevice pDevice) { WriteDevice = pDevice; }
		public void SetImageFileName(string bsImageFileName) { ImageFileName = bsImageFileName; }
		public void SetImagePassword(string bsPassword) { Password = bsPassword; }
		public void SetWriteSpeed(TSpeed nSpeed) { Speed = nSpeed; }
		public void SetEraseSpeed(TSpeed nSpeed) { Speed = nSpeed; }
		public void SetSpeed(TSpeed nKbInSec) { Speed = nKbInSec; }
		public void SetVerify(int bVerify) { Verify = bVerify; }
		public void SetFinalize(int bFinalize) { Finalize = bFinalize; }
		public void SetDeleteSource(int bDeleteSource) { DeleteSource = bDeleteSource; }
		public void SetBurnType(BurnType burnType) { BurnType = burnType; }
		public void SetBurnRMPS(int bBurnRMPSData) { BurnRMPS = bBurnRMPSData; }
		public void SetEraseBeforeBurning(int bEraseBefore) { EraseBefore = bEraseBefore; }
		public void SetEraseType(EraseDiskType eraseDiskType) { EraseType = eraseDiskType; }
		public void SetProfile(IGrabberProfile pVal) { Profile = pVal; }
		public void GetOutputFileName(out string pbsFileName) { pbsFileName = OutputFileName; }
		public void SetOutputFileName(string bsFileName) { OutputFileName = bsFileName; }
		public void SetSplitInfo(int bSplitImage, int nSplitSizeInKb) { SplitImage = bSplitImage; SplitSizeInKb = nSplitSizeInKb; }
		public void SetPassword(int bCryptPassword, string bsPassword) { CryptPassword = bCryptPassword; Password = bsPassword; }
		public void SetCompress(int bCompress) { Compress = bCompress; }
		public void SetDeleteImageOnError(int bDeleteImageOnError) { DeleteImageOnError = bDeleteImageOnError; }
		public void SetDeviceAdditionalOptions(int bLockDevice, int bOpenExclusively) { LockDevice = bLockDevice; OpenExclusively = bOpenExclusively; }
		public void SetFlyCopy(int bFlyCopy) { FlyCopy = bFlyCopy; }
		public void SetNumberOfCopies(uint nNumberOfCopies) { NumberOfCopies = nNumberOfCopies; }
		public void SetTree(ITree pTree, DiskFileSystemType fileSystem) { Tree = pTree; FileSystem = fileSystem; }
		public void SetAudioList(IAudioList pAudioList) { AudioList = pAudioList; }
		public void SetDiskType(DiskType diskType) { DiskType = diskType; }
		public void SetSourceImage(string sourceImagePath) { SourceImage = sourceImagePath; }
		public void SetDestImagePath(string destImagePath) { DestImagePath = destImagePath; }
		public void GetDestImagePath(out string destImagePath) { destImagePath = DestImagePath; }
		public void SetDestPassword(string destPassword) { DestPassword = destPassword; }
		public void SetClearRange(uint startClearRange, uint endClearRange) { ClearStart = startClearRange; ClearEnd = endClearRange; }
		public void SetSplitSize(uint splitSize) { SplitSize = splitSize; }

		public void SetICOptions(int bAddToIC, ITreeItems pTreeItems, string bsImageName)
		{
			AddToIC = bAddToIC;
			ICFolder = pTreeItems;
			ICImageName = bsImageName;
		}

		public void GetICOptions(out int pbAddToIC, out ITreeItems ppTreeItems, out string pbsImageName)
		{
			pbAddToIC = AddToIC;
			ppTreeItems = ICFolder;
			pbsImageName = ICImageName;
		}

		public void AddItem(IConvertParameters pVal) { Items.Add(pVal); }
		public int GetCount() { return Items.Count; }
		public IConvertParameters GetItem(int Index) { return Items[Index]; }
		public void SetFilePath(string bsFilePath) { HashFilePath = bsFilePath; }
		public void SetHashType(HashType hashType) { HashType = hashType; }
		public void AddFolder(string bsFolder) { Folders.Add(bsFolder); }
		public void AddExtension(string bsFileExtension) { Extensions.Add("." + bsFileExtension.TrimStart('.').ToLowerInvariant()); }
		public void SetSearchSubFolders(int bSearch) { SearchSubFolders = bSearch; }
		public void SetSearchSystemFolders(int bSearch) { SearchSystemFolders = bSearch; }
		public void GetFindedCount(out int pnCount) { pnCount = FoundCount; }

		public void Clear()
		{
			Folders.Clear();
			Extensions.Clear();
			FoundCount = 0;
		}
	}
}
