/*
 * Keeps one process-wide sink between the device service and the views. Listeners are stored by
 * the interface type they were added as: in _handlers, or for progress in _taskHandlers under a
 * task id, all guarded by _lock. Every add then calls Attach, which joins whatever service
 * BaseAppCore.NetworkDeviceManager holds at that moment, so adding a listener after the service
 * was replaced moves the sink to the new one. Each service callback copies the matching list under
 * the lock and calls the listeners outside it. Dispose leaves the service and empties both tables.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using ElriNex;
using JalraLia.NET.Common.Localization;
using DTError = FileTransfer.DTError;

namespace DotNetCommon.Utils.FileTransfer
{
	/// <summary>
	/// The one event sink of the network device manager (BaseAppCore.NetworkDeviceManager): it hands each call the
	/// service makes on to the listeners added for its kind, and the per-task progress calls to the listeners added
	/// under that task id. A listener that throws does not stop the others, and nothing is thrown back into the service.
	/// </summary>
	public class FileTransferHelper : IDSNetworkDeviceManagerEvents, IDisposable
	{
		/// <summary>
		/// Created on first use of Instance and cleared by Dispose, so the next Instance builds a
		/// fresh sink.
		/// </summary>
		private static FileTransferHelper _instance;
		/// <summary>
		/// Guards _handlers, _taskHandlers and _downloadEnds; _service is changed outside it.
		/// </summary>
		private readonly object _lock = new object();
		/// <summary>
		/// The service this sink is registered with; null before any add and after a registration
		/// that threw COMException.
		/// </summary>
		private IDSNetworkDeviceManager _service;
		/// <summary>
		/// Keyed by the interface type T given at Add, so one object added as two interfaces sits
		/// in two lists and gets both kinds of calls.
		/// </summary>
		private readonly Dictionary<Type, List<object>> _handlers = new Dictionary<Type, List<object>>();
		/// <summary>
		/// Interface type, then task id, then listeners; RemoveForTask drops a task's entry once
		/// its list is empty, while the per-type dictionaries stay.
		/// </summary>
		private readonly Dictionary<Type, Dictionary<int, List<object>>> _taskHandlers = new Dictionary<Type, Dictionary<int, List<object>>>();
		/// <summary>
		/// Task ids for which only one of the two parties, the download end or the
		/// DownloadEndedAlready check, has arrived so far.
		/// </summary>
		private readonly HashSet<int> _downloadEnds = new HashSet<int>();

		public static FileTransferHelper Instance
		{
			get { return _instance ?? (_instance = new FileTransferHelper()); }
		}

		private FileTransferHelper() { }

		/// <summary>Registers this sink with the service the program holds now (again after the service was replaced).</summary>
		private void Attach()
		{
			// The service is read again on every add, and the comparison is by reference, so the
			// same object as before leaves the registration as it is.
			IDSNetworkDeviceManager service = BaseAppCore.NetworkDeviceManager;
			if (ReferenceEquals(service, _service))
				return;
			try
			{
				// Leaves the old service first so it stops calling this sink; a COMException there
				// is ignored so that the new service is still joined.
				_service?.RemoveEventHandler(this);
			}
			catch (COMException) { }
			_service = service;
			try
			{
				_service?.AddEventHandler(this);
			}
			catch (COMException)
			{
				// Clearing _service makes the next Add retry: with a non-null service,
				// ReferenceEquals(service, null) is false, so registration runs again.
				_service = null;
			}
		}

		private void Add<T>(T handler)
		{
			lock (_lock)
			{
				List<object> list;
				if (!_handlers.TryGetValue(typeof(T), out list))
					_handlers[typeof(T)] = list = new List<object>();
				// Contains uses Equals, so adding the same listener twice keeps one entry and it
				// is called once per event.
				if (!list.Contains(handler))
					list.Add(handler);
			}
			// Called after the lock is released, so the service call is never made while holding
			// _lock.
			Attach();
		}

		/// <summary>
		/// Removing a listener that was never added does nothing. Removing the last listener does
		/// not leave the service.
		/// </summary>
		private void Remove<T>(T handler)
		{
			lock (_lock)
			{
				List<object> list;
				if (_handlers.TryGetValue(typeof(T), out list))
					list.Remove(handler);
			}
		}

		private void AddForTask<T>(T handler, int taskId)
		{
			lock (_lock)
			{
				Dictionary<int, List<object>> byTask;
				if (!_taskHandlers.TryGetValue(typeof(T), out byTask))
					_taskHandlers[typeof(T)] = byTask = new Dictionary<int, List<object>>();
				List<object> list;
				if (!byTask.TryGetValue(taskId, out list))
					byTask[taskId] = list = new List<object>();
				if (!list.Contains(handler))
					list.Add(handler);
			}
			Attach();
		}

		private void RemoveForTask<T>(T handler, int taskId)
		{
			lock (_lock)
			{
				Dictionary<int, List<object>> byTask;
				List<object> list;
				if (_taskHandlers.TryGetValue(typeof(T), out byTask) && byTask.TryGetValue(taskId, out list))
				{
					list.Remove(handler);
					// Without this, every finished task would leave an empty list behind in the
					// table.
					if (list.Count == 0)
						byTask.Remove(taskId);
				}
			}
		}

		private void Raise<T>(Action<T> call)
		{
			List<object> snapshot;
			lock (_lock)
			{
				List<object> list;
				// The copy lets a listener add or remove listeners during its call without
				// altering the list being walked, and keeps _lock free while listeners run.
				snapshot = _handlers.TryGetValue(typeof(T), out list) ? list.ToList() : new List<object>();
			}
			Call(snapshot, call);
		}

		private void RaiseForTask<T>(int taskId, Action<T> call)
		{
			// With no listener for this type and task, the snapshot stays empty and nothing is
			// called.
			List<object> snapshot = new List<object>();
			lock (_lock)
			{
				Dictionary<int, List<object>> byTask;
				List<object> list;
				if (_taskHandlers.TryGetValue(typeof(T), out byTask) && byTask.TryGetValue(taskId, out list))
					snapshot = list.ToList();
			}
			Call(snapshot, call);
		}

		private static void Call<T>(List<object> handlers, Action<T> call)
		{
			// The cast to T holds because each list is filed under typeof(T) and filled only
			// through Add<T> or AddForTask<T>.
			foreach (T handler in handlers)
			{
				try
				{
					call(handler);
				}
				catch (Exception ex)
				{
					// The failure goes to the trace only; the loop goes on to the next listener
					// and the service never sees the exception.
					Trace.WriteLine("File transfer listener failed: " + ex);
				}
			}
		}

		public void AddDeviceHandler(IFileTransferDeviceEvents handler) { Add(handler); }
		public void RemoveDeviceHandler(IFileTransferDeviceEvents handler) { Remove(handler); }
		public void AddBrowseEventsHandler(IFileTransferBrowseEvents handler) { Add(handler); }
		public void RemoveBrowseEventsHandler(IFileTransferBrowseEvents handler) { Remove(handler); }
		public void AddDevicePermissionsHandler(IFileTransferDevicePermissionsEvents handler) { Add(handler); }
		public void RemoveDevicePermissionsHandler(IFileTransferDevicePermissionsEvents handler) { Remove(handler); }
		public void AddCategoriesHandler(IFileTransferCategoriesEvents handler) { Add(handler); }
		public void RemoveCategoriesHandler(IFileTransferCategoriesEvents handler) { Remove(handler); }
		public void AddThumbnailHandler(IFileTransferThumbnailEvents handler) { Add(handler); }
		public void RemoveThumbnailHandler(IFileTransferThumbnailEvents handler) { Remove(handler); }
		public void AddBackupCreationEventHandler(IFileTransferBackupCreationEvents handler) { Add(handler); }
		public void RemoveBackupCreationEventHandler(IFileTransferBackupCreationEvents handler) { Remove(handler); }
		/// <summary>
		/// The id given here must equal the taskId inside the TTaskIdent of the service's progress
		/// calls, and removal needs the same id.
		/// </summary>
		public void AddTaskProgressHandler(IFTTaskProgressEvents handler, int taskId) { AddForTask(handler, taskId); }
		public void RemoveTaskProgressHandler(IFTTaskProgressEvents handler, int taskId) { RemoveForTask(handler, taskId); }
		public void AddFileProgressHandler(IFTFileProgressEvents handler, int taskId) { AddForTask(handler, taskId); }
		public void RemoveFileProgressHandler(IFTFileProgressEvents handler, int taskId) { RemoveForTask(handler, taskId); }
		public void AddFilePreciseProgressHandler(IFTFilePreciseProgressEvents handler, int taskId) { AddForTask(handler, taskId); }
		public void RemoveFilePreciseProgressHandler(IFTFilePreciseProgressEvents handler, int taskId) { RemoveForTask(handler, taskId); }

		/// <summary>
		/// Whether the service reported the end of a download before the call that started it returned with its id (a
		/// service may answer at once). The end and this check each note the id, and whichever comes second clears it.
		/// </summary>
		public bool DownloadEndedAlready(int taskId) { return !ToggleDownloadEnd(taskId); }

		/// <summary>
		/// HashSet.Add is true for the first party, so it returns true and the id stays noted. For
		/// the second party Add is false, Remove clears the id and the result is false. Trace: end
		/// first gives true; the later check then gets false, so DownloadEndedAlready is true.
		/// Check first gives true, so DownloadEndedAlready is false, and the later end clears the
		/// id.
		/// </summary>
		private bool ToggleDownloadEnd(int taskId)
		{
			lock (_lock)
				return _downloadEnds.Add(taskId) || !_downloadEnds.Remove(taskId);
		}

		/// <summary>Leaves the service and forgets every listener (at exit); the next Instance is a new sink.</summary>
		public void Dispose()
		{
			try
			{
				// Leaving the service may throw COMException; it is ignored so that the tables are
				// still emptied.
				_service?.RemoveEventHandler(this);
			}
			catch (COMException) { }
			_service = null;
			lock (_lock)
			{
				_handlers.Clear();
				_taskHandlers.Clear();
			}
			// Only the current singleton clears _instance.
			if (_instance == this)
				_instance = null;
		}

		/// <summary>
		/// Compared against the lowercased extension, dot included.
		/// </summary>
		private static readonly string[] ImageExtensions = { ".jpg", ".jpeg", ".png", ".gif", ".bmp", ".heic", ".tif", ".tiff", ".webp" };
		private static readonly string[] VideoExtensions = { ".mp4", ".mov", ".avi", ".mkv", ".3gp", ".m4v", ".wmv", ".webm" };

		public static FileTransferFileType GetFileTypeForPath(string path)
		{
			// A null path becomes empty and its extension "" falls through to Other; "a.JPG" gives
			// ".jpg" and so Image. Only the last extension counts, so "clip.mp4.part" is Other.
			string ext = Path.GetExtension(path ?? string.Empty).ToLowerInvariant();
			if (ImageExtensions.Contains(ext))
				return FileTransferFileType.Image;
			if (VideoExtensions.Contains(ext))
				return FileTransferFileType.Video;
			return FileTransferFileType.Other;
		}

		/// <summary>
		/// The text of a service error, looked up by the error's name in the program's language resource (the numeric
		/// ids of these texts are not in the repo). The device name fills a "{0}" in it; the flag selects nothing more.
		/// </summary>
		public static string GetErrorText(DTError error, string devName, bool withDeviceName = true)
		{
			// Example: a text "Cannot reach {0}" with devName "NAS" gives "Cannot reach NAS". With
			// withDeviceName false, or with no "{0}" in the text, the text is returned as it is,
			// placeholder included.
			string text = DTLocalization.GetString(error);
			return withDeviceName && text.Contains("{0}") ? string.Format(text, devName) : text;
		}

		#region IDSNetworkDeviceManagerEvents
		public void OnDeviceFound(TNetworkDevice device) { Raise<IFileTransferDeviceEvents>(h => h.OnDeviceFound(device)); }
		public void OnDeviceAdded(TNetworkDevice device) { Raise<IFileTransferDeviceEvents>(h => h.OnDeviceAdded(device)); }
		public void OnDeviceNotFound(int nError) { Raise<IFileTransferDeviceEvents>(h => h.OnDeviceNotFound(nError)); }
		public void OnDeviceRemoved(string bsDevId) { Raise<IFileTransferDeviceEvents>(h => h.OnDeviceRemoved(bsDevId)); }
		public void OnDeviceUpdated(string bsDevId, string bsName, int bIsFavorite, int bIsOnline)
		{
			// The service's ints become bools; any nonzero value, such as 2, is true.
			Raise<IFileTransferDeviceEvents>(h => h.OnDeviceUpdated(bsDevId, bsName, bIsFavorite != 0, bIsOnline != 0));
		}

		public void OnCategoriesRequestStarted(string bsDevId) { Raise<IFileTransferCategoriesEvents>(h => h.OnCategoriesRequestStarted(bsDevId)); }
		public void OnCategoryFound(string bsDevId, TFSCategory category) { Raise<IFileTransferCategoriesEvents>(h => h.OnCategoryFound(bsDevId, category)); }
		public void OnCategoriesRequestFinished(string bsDevId, string bsDevName, int nError)
		{
			Raise<IFileTransferCategoriesEvents>(h => h.OnCategoriesRequestFinished(bsDevId, bsDevName, nError));
		}

		public void OnThumbnailGot(string bsDevId, string bsForFileUri, string bsThumbnailPath, int nError)
		{
			Raise<IFileTransferThumbnailEvents>(h => h.OnThumbnailGot(bsDevId, bsForFileUri, bsThumbnailPath, nError));
		}

		public void OnRequestContentStarted(string devId) { Raise<IFileTransferBrowseEvents>(h => h.OnRequestContentStarted(devId)); }
		public void OnRequestContentFinished(string devId, TFSList list, int err) { Raise<IFileTransferBrowseEvents>(h => h.OnRequestContentFinished(devId, list, err)); }
		public void OnFinishedBrowsingSmb(string devId, int err) { Raise<IFileTransferBrowseEvents>(h => h.OnFinishedBrowsingSmb(devId, err)); }
		public void OnRemoveFilesStarted(string devId) { Raise<IFileTransferBrowseEvents>(h => h.OnRemoveFilesStarted(devId)); }
		public void OnFileRemoved(string devId, int err, string path) { Raise<IFileTransferBrowseEvents>(h => h.OnFileRemoved(devId, err, path)); }
		public void OnRemoveFilesFinished(string devId, int err) { Raise<IFileTransferBrowseEvents>(h => h.OnRemoveFilesFinished(devId, err)); }
		public void OnMkDirStarted(string devId) { Raise<IFileTransferBrowseEvents>(h => h.OnMkDirStarted(devId)); }
		public void OnMkDirFinished(string devId, string parentPath, TFSItem newItem, int err) { Raise<IFileTransferBrowseEvents>(h => h.OnMkDirFinished(devId, parentPath, newItem, err)); }
		public void OnRenameFileStarted(string devId) { Raise<IFileTransferBrowseEvents>(h => h.OnRenameFileStarted(devId)); }
		public void OnRenameFileFinished(string devId, string oldPath, TFSItem newItem, int err) { Raise<IFileTransferBrowseEvents>(h => h.OnRenameFileFinished(devId, oldPath, newItem, err)); }
		public void OnDownloadTaskStarted(TTaskIdent id, string devName) { Raise<IFileTransferBrowseEvents>(h => h.OnDownloadTaskStarted(id, devName)); }
		public void OnDownloadTaskFinished(TTaskIdent id, int err)
		{
			// The end is noted before any listener runs, and the toggle's result is not needed
			// here, since the pairing is read by DownloadEndedAlready.
			ToggleDownloadEnd(id.taskId);
			Raise<IFileTransferBrowseEvents>(h => h.OnDownloadTaskFinished(id, err));
		}
		public void OnAddProgressPlaceholders(string devId, TPlaceholdersList list, int err) { Raise<IFileTransferBrowseEvents>(h => h.OnAddProgressPlaceholders(devId, list, err)); }
		public void OnSendingTaskStarted(TTaskIdent id, string devName, int fileCnt) { Raise<IFileTransferBrowseEvents>(h => h.OnSendingTaskStarted(id, devName, fileCnt)); }
		public void OnSendingTaskFinished(TTaskIdent taskIdent, int nError, int bRepeat, int bIsInitiator)
		{
			// bRepeat and bIsInitiator are ints from the service; any nonzero value is true.
			Raise<IFileTransferBrowseEvents>(h => h.OnSendingTaskFinished(taskIdent, nError, bRepeat != 0, bIsInitiator != 0));
		}
		public void OnFileSendingFinished(TTaskIdent id, int err, int warn, TFSItem oldItem, TFSItem newItem) { Raise<IFileTransferBrowseEvents>(h => h.OnFileSendingFinished(id, err, warn, oldItem, newItem)); }
		public void OnFileReceivingFinished(TTaskIdent id, int err, int warn, string savedToPath, string formattedPath) { Raise<IFileTransferBrowseEvents>(h => h.OnFileReceivingFinished(id, err, warn, savedToPath, formattedPath)); }
		public void OnReceivingTaskFinished(TTaskIdent id, int err) { Raise<IFileTransferBrowseEvents>(h => h.OnReceivingTaskFinished(id, err)); }

		/// <summary>
		/// Goes only to listeners added under id.taskId; listeners added through the other Add
		/// methods never get progress.
		/// </summary>
		public void OnSendingTaskProgress(TTaskIdent id, TTaskProgressInfo progress) { RaiseForTask<IFTTaskProgressEvents>(id.taskId, h => h.OnSendingTaskProgress(id, progress)); }
		public void OnReceivingTaskProgress(TTaskIdent id, TTaskProgressInfo progress) { RaiseForTask<IFTTaskProgressEvents>(id.taskId, h => h.OnReceivingTaskProgress(id, progress)); }
		public void OnFileSendingUpdateProgress(TTaskIdent id, string path, int value) { RaiseForTask<IFTFileProgressEvents>(id.taskId, h => h.OnFileSendingUpdateProgress(id, path, value)); }
		public void OnFileReceivingUpdateProgress(TTaskIdent id, string path, int value) { RaiseForTask<IFTFileProgressEvents>(id.taskId, h => h.OnFileReceivingUpdateProgress(id, path, value)); }

		public void OnFileSubscribedToProgress(TTaskIdent taskIdent, string bsFileUri, int nPercent)
		{
			// The service's file uri is handed to the listener's formattedPath parameter.
			RaiseForTask<IFTFilePreciseProgressEvents>(taskIdent.taskId, h => h.OnFileSubscribedToProgress(taskIdent, bsFileUri, nPercent));
		}

		public void OnAuthDeviceAdded(string devId, string name, int browseLevel, int transferLevel)
		{
			// The access levels are passed on as the service's ints, without mapping.
			Raise<IFileTransferDevicePermissionsEvents>(h => h.OnAuthDeviceAdded(devId, name, browseLevel, transferLevel));
		}
		public void OnAuthDeviceUpdated(string bsDevId, string bsName, int nBrowseLevel, int nTransferLevel)
		{
			Raise<IFileTransferDevicePermissionsEvents>(h => h.OnAuthDeviceUpdated(bsDevId, bsName, nBrowseLevel, nTransferLevel));
		}

		public void OnBackupCategoriesGot(string bsDevId, TFTCategoriesList categories, int nError)
		{
			Raise<IFileTransferBackupCreationEvents>(h => h.OnBackupCategoriesGot(bsDevId, categories, nError));
		}
		/// <summary>
		/// Delivered to every backup-creation listener; the device id is how a listener tells whose
		/// folders these are.
		/// </summary>
		public void OnRequestFoldersStarted(string bsDevId) { Raise<IFileTransferBackupCreationEvents>(h => h.OnRequestFoldersStarted(bsDevId)); }
		public void OnRequestFoldersFinished(string bsDevId, TFSList folders, int nError)
		{
			Raise<IFileTransferBackupCreationEvents>(h => h.OnRequestFoldersFinished(bsDevId, folders, nError));
		}
		public void OnBackupTaskCreationFinished(string bsDevId, int nError)
		{
			// nError is the service's code, passed unchanged to every backup-creation listener.
			Raise<IFileTransferBackupCreationEvents>(h => h.OnBackupTaskCreationFinished(bsDevId, nError));
		}
		#endregion
	}
}
