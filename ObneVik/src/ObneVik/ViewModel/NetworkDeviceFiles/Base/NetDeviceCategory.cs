using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Input;
using DotNetCommon;
using DotNetCommon.Structs;
using DotNetCommon.Utils.FileTransfer;
using ElriNex;
using FileTransfer;
using JalraLia.NET.Common.Localization;
using JalraLia.NET.Common.Utils.Clases;
using ObneVik.ViewModel.NetworkDevices.Base;

namespace ObneVik.ViewModel.NetworkDeviceFiles.Base
{
	/// <summary>The list view of a category, told when the category's content was replaced.</summary>
	public interface INetDeviceFilesView
	{
		void OnUpdatedContent();
	}

	/// <summary>
	/// One file category of a browsed device: the folder opened in it, its entries, the selection and the media preview.
	/// Its commands start the file operations on the service (BaseAppCore.NetworkDeviceManager); the answers come back
	/// through FileTransferHelper to NetDeviceFilesViewModel, which merges them into Files.
	/// </summary>
	public class NetDeviceCategory : NotifyPropertyChangedObject, IDisposable
	{
		private readonly NetworkDevice _device;
		private ObservableCollection<BaseNetDeviceFileVM> _files = new ObservableCollection<BaseNetDeviceFileVM>();
		private BaseNetDeviceFileVM _currentPreviewFile;
		private bool _isMediaPreviewOpened;
		private string _selectedFilesDescription;

		/// <summary>The category's list view (set by NetDeviceFilesViewModel when it makes the pair).</summary>
		public INetDeviceFilesView _linkedView;

		public NetDeviceCategory(NetworkDevice device)
		{
			_device = device;
		}

		public NetworkDevice Device { get { return _device; } }
		public Localizable Name { get; set; }
		public eFSCategory Type { get; set; }
		public string CategoryPath { get; set; }
		public string CategoryFormattedPath { get; set; }
		public string CategoryReadablePath { get; set; }
		public NetworkDevicePath OpenedPath { get; set; }
		public bool IsFullScreenMode { get; set; }
		public BaseNetDeviceFileVM NextPreviewFile { get; set; }
		public BaseNetDeviceFileVM PrevPreviewFile { get; set; }
		public ObservableCollection<BaseNetDeviceFileVM> SelectedFiles { get; } = new ObservableCollection<BaseNetDeviceFileVM>();

		/// <summary>The dialogs (windows) opened for this category, closed when browsing ends.</summary>
		public Collection<object> OpenedDialogs { get; } = new Collection<object>();

		public bool IsGalleryLike { get { return IsGalleryLikeType(Type); } }

		public static bool IsGalleryLikeType(eFSCategory type)
		{
			return type == eFSCategory.Images || type == eFSCategory.Video || type == eFSCategory.Recycle;
		}

		public ObservableCollection<BaseNetDeviceFileVM> Files
		{
			get { return _files; }
			set { _files = value; OnPropertyChanged("Files"); }
		}

		public bool IsMediaPreviewOpened
		{
			get { return _isMediaPreviewOpened; }
			set { _isMediaPreviewOpened = value; OnPropertyChanged("IsMediaPreviewOpened"); }
		}

		public BaseNetDeviceFileVM CurrentPreviewFile
		{
			get { return _currentPreviewFile; }
			set
			{
				_currentPreviewFile = value;
				int idx = value == null ? -1 : Files.IndexOf(value);
				NextPreviewFile = idx == -1 ? null : GetNextMediaFile(idx + 1);
				PrevPreviewFile = idx == -1 ? null : GetPrevMediaFile(idx - 1);
				OnPropertyChanged("CurrentPreviewFile");
			}
		}

		public string SelectedFilesDescription
		{
			get { return _selectedFilesDescription; }
			private set { _selectedFilesDescription = value; OnPropertyChanged("SelectedFilesDescription"); }
		}

		private static bool IsMedia(BaseNetDeviceFileVM file)
		{
			if (file == null || file.IsDirectory || file.IsUp)
				return false;
			var type = FileTransferHelper.GetFileTypeForPath(file.FileName);
			return type == FileTransferFileType.Image || type == FileTransferFileType.Video;
		}

		public BaseNetDeviceFileVM GetNextMediaFile(int idx)
		{
			return Files.Skip(Math.Max(idx, 0)).FirstOrDefault(IsMedia);
		}

		public BaseNetDeviceFileVM GetPrevMediaFile(int idx)
		{
			return idx < 0 ? null : Files.Take(idx + 1).Reverse().FirstOrDefault(IsMedia);
		}

		/// <summary>The number of selected entries and their size in bytes, for the status line.</summary>
		public void UpdateSelectedFilesDescription()
		{
			SelectedFiles.Clear();
			foreach (var file in Files.Where(f => f.IsSelected))
				SelectedFiles.Add(file);
			SelectedFilesDescription = SelectedFiles.Count == 0 ? string.Empty
				: string.Format("{0} ({1:N0})", SelectedFiles.Count, SelectedFiles.Aggregate(0UL, (sum, f) => sum + f.FileSize));
		}

		private static IDSNetworkDeviceManager Service { get { return BaseAppCore.NetworkDeviceManager; } }

		/// <summary>Runs a service call; a COM failure means the service is gone.</summary>
		private static T CallService<T>(Func<T> call, T failed)
		{
			try
			{
				return call();
			}
			catch (COMException ex)
			{
				Trace.WriteLine("File-transfer service call failed: " + ex.Message);
				return failed;
			}
		}

		/// <summary>
		/// Opens a folder of the category (null: its root; the '..' entry: the folder above): the list is emptied and the
		/// service asked for the folder's content, which OnRequestContentFinished merges in.
		/// </summary>
		public void RequestContent(BaseNetDeviceFileVM folder)
		{
			OpenedPath = folder == null || (folder.IsUp && folder.Path == CategoryPath)
				? new NetworkDevicePath(Name?.Value, CategoryPath, CategoryFormattedPath)
				: new NetworkDevicePath(folder.IsUp ? folder.Path.Substring(folder.Path.LastIndexOf('/') + 1) : folder.FileName, folder.Path, folder.FormattedPath);
			SelectedFiles.Clear();
			Files.Clear();
			CallService(() => { Service.RequestContent(_device.Id, OpenedPath.Uri); return true; }, false);
		}

		/// <summary>Sends local files or folders into the given folder of the device (null: the opened one); the task id, or -1.</summary>
		public int SendFiles(string[] paths, BaseNetDeviceFileVM targetFolder)
		{
			if (paths == null || paths.Length == 0)
				return -1;
			string target = targetFolder != null && targetFolder.IsDirectory && !targetFolder.IsUp ? targetFolder.Path : OpenedPath?.Uri ?? CategoryPath;
			return CallService(() => Service.SendFiles(_device.Id, FileTransferUtils.GetPathsMapStr(paths), target), -1);
		}

		/// <summary>Downloads entries into a folder of this PC (null: the receive folder of the settings); the task id, or -1.</summary>
		public int Download(IEnumerable<BaseNetDeviceFileVM> files, string toFolder)
		{
			var list = files.Where(f => f != null && !f.IsUp && !string.IsNullOrEmpty(f.Path)).ToList();
			if (list.Count == 0)
				return -1;
			if (string.IsNullOrEmpty(toFolder))
			{
				TFTParameters parameters = default(TFTParameters);
				if (!CallService(() => { Service.GetParameters(out parameters); return true; }, false))
					return -1;
				toFolder = parameters.bsStorage;
			}
			int taskId = CallService(() => Service.DownloadFiles(_device.Id, FileTransferUtils.GetPathsMapStr(list.Select(f => f.Path)), toFolder), -1);
			// A download the service ended before this returned has had its finish already: nothing is left in transfer.
			if (taskId == -1 || FileTransferHelper.Instance.DownloadEndedAlready(taskId))
				return taskId;
			foreach (var file in list)
			{
				file.BeingTransferredTaskIds.Add(taskId);
				file.IsBeingTransferred = true;
			}
			return taskId;
		}

		public void RemoveFiles(IEnumerable<BaseNetDeviceFileVM> files)
		{
			var paths = files.Where(f => f != null && !f.IsUp && !string.IsNullOrEmpty(f.Path)).Select(f => f.Path).ToList();
			if (paths.Count > 0)
				CallService(() => { Service.RemoveFiles(_device.Id, FileTransferUtils.GetPathsMapStr(paths)); return true; }, false);
		}

		public void RenameFile(BaseNetDeviceFileVM file, string newName)
		{
			if (file == null || file.IsUp || string.IsNullOrWhiteSpace(newName) || newName == file.FileName)
				return;
			CallService(() => { Service.RenameFile(_device.Id, file.Path, newName); return true; }, false);
		}

		public void CreateFolder(string name)
		{
			if (string.IsNullOrWhiteSpace(name))
				return;
			CallService(() => { Service.MakeDir(_device.Id, OpenedPath?.Uri ?? CategoryPath, name); return true; }, false);
		}

		/// <summary>Every entry but '..' is selected (and there is one).</summary>
		public bool IsAllFilesSelected
		{
			get { return Files.Any(f => !f.IsUp) && Files.Where(f => !f.IsUp).All(f => f.IsSelected); }
		}

		private RelayCommand _selectUnselectAllCommand;
		/// <summary>Selects every entry but '..', or clears the selection when all were selected.</summary>
		public ICommand SelectUnselectAllCommand
		{
			get
			{
				return _selectUnselectAllCommand ?? (_selectUnselectAllCommand = new RelayCommand(() =>
				{
					bool select = !IsAllFilesSelected;
					foreach (var file in Files.Where(f => !f.IsUp))
						file.IsSelected = select;
					UpdateSelectedFilesDescription();
					OnPropertyChanged("IsAllFilesSelected");
				}));
			}
		}

		/// <summary>Cancels every transfer task the entries of this category are part of.</summary>
		public void CancelAllTransferTasks()
		{
			foreach (int taskId in Files.SelectMany(f => f.BeingTransferredTaskIds).Distinct().ToList())
				CallService(() => { Service.CancelTask(new TTaskIdent { taskId = taskId, bsDevId = _device.Id }); return true; }, false);
		}

		private RelayCommand _cancelAllTransferTasksCommand;
		public ICommand CancelAllTransferTasksCommand
		{
			get
			{
				return _cancelAllTransferTasksCommand ?? (_cancelAllTransferTasksCommand = new RelayCommand(CancelAllTransferTasks,
					() => Files.Any(f => f.IsBeingTransferred)));
			}
		}

		private RelayCommand _sendFilesCommand;
		/// <summary>Sends files chosen on this PC into the opened folder.</summary>
		public ICommand SendFilesCommand
		{
			get { return _sendFilesCommand ?? (_sendFilesCommand = new RelayCommand(() => SendFiles(NetDeviceCategoryDialogs.ChooseFiles(), null))); }
		}

		private RelayCommand _refreshCommand;
		public ICommand RefreshCommand
		{
			get
			{
				return _refreshCommand ?? (_refreshCommand = new RelayCommand(() =>
					RequestContent(OpenedPath == null || OpenedPath.Uri == CategoryPath ? null
						: new BaseNetDeviceFileVM { FileName = OpenedPath.Name, Path = OpenedPath.Uri, FormattedPath = OpenedPath.FormattedPath, IsDirectory = true })));
			}
		}

		private RelayCommand _moveUpCommand;
		public ICommand MoveUpCommand
		{
			get
			{
				return _moveUpCommand ?? (_moveUpCommand = new RelayCommand(() => RequestContent(Files.FirstOrDefault(f => f.IsUp)),
					() => Files.Any(f => f.IsUp)));
			}
		}

		private RelayCommand _openFileCommand;
		/// <summary>Opens the one selected entry: a folder is browsed, an image or video previewed, another file downloaded.</summary>
		public ICommand OpenFileCommand
		{
			get
			{
				return _openFileCommand ?? (_openFileCommand = new RelayCommand(() =>
				{
					var file = SelectedFiles.FirstOrDefault();
					if (file == null)
						return;
					if (file.IsDirectory || file.IsUp)
						RequestContent(file);
					else if (IsMedia(file))
					{
						CurrentPreviewFile = file;
						IsMediaPreviewOpened = true;
					}
					else
						Download(new[] { file }, null);
				}, () => SelectedFiles.Count == 1));
			}
		}

		private RelayCommand _downloadCommand;
		public ICommand DownloadCommand
		{
			get { return _downloadCommand ?? (_downloadCommand = new RelayCommand(() => Download(SelectedFiles.ToList(), null), () => SelectedFiles.Count > 0)); }
		}

		private RelayCommand _removeSelectedFilesCommand;
		public ICommand RemoveSelectedFilesCommand
		{
			get
			{
				return _removeSelectedFilesCommand ?? (_removeSelectedFilesCommand = new RelayCommand(() => RemoveFiles(SelectedFiles.ToList()),
					() => SelectedFiles.Any(f => !f.IsUp)));
			}
		}

		private RelayCommand _renameFileCommand;
		public ICommand RenameFileCommand
		{
			get
			{
				return _renameFileCommand ?? (_renameFileCommand = new RelayCommand(() => NetDeviceCategoryDialogs.Rename(this, SelectedFiles[0]),
					() => SelectedFiles.Count == 1 && !SelectedFiles[0].IsUp));
			}
		}

		private RelayCommand _createFolderCommand;
		public ICommand CreateFolderCommand
		{
			get { return _createFolderCommand ?? (_createFolderCommand = new RelayCommand(() => NetDeviceCategoryDialogs.CreateFolder(this))); }
		}

		private RelayCommand _downloadToFolderCommand;
		public ICommand DownloadToFolderCommand
		{
			get
			{
				return _downloadToFolderCommand ?? (_downloadToFolderCommand = new RelayCommand(() => NetDeviceCategoryDialogs.DownloadToFolder(this),
					() => SelectedFiles.Count > 0));
			}
		}

		private RelayCommand _nextFilePreviewCommand;
		public ICommand NextFilePreviewCommand
		{
			get { return _nextFilePreviewCommand ?? (_nextFilePreviewCommand = new RelayCommand(() => CurrentPreviewFile = NextPreviewFile, () => NextPreviewFile != null)); }
		}

		private RelayCommand _prevFilePreviewCommand;
		public ICommand PrevFilePreviewCommand
		{
			get { return _prevFilePreviewCommand ?? (_prevFilePreviewCommand = new RelayCommand(() => CurrentPreviewFile = PrevPreviewFile, () => PrevPreviewFile != null)); }
		}

		private RelayCommand _closeMediaPreviewCommand;
		public ICommand CloseMediaPreviewCommand
		{
			get
			{
				return _closeMediaPreviewCommand ?? (_closeMediaPreviewCommand = new RelayCommand(() =>
				{
					IsMediaPreviewOpened = false;
					CurrentPreviewFile = null;
				}));
			}
		}

		public void CloseAllDialogs()
		{
			foreach (object dialog in OpenedDialogs.ToList())
				NetDeviceCategoryDialogs.Close(dialog);
			OpenedDialogs.Clear();
		}

		public void Dispose()
		{
			CloseAllDialogs();
			foreach (var file in Files)
				file.Thumbnail = null;
		}
	}
}
