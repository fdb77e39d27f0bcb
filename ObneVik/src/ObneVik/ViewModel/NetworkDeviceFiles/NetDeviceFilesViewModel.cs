/*
 * Lists the file categories of one paired network device and keeps them in step with events from
 * the background file-transfer service. The constructor registers this object with the
 * FileTransferHelper singleton; every handler then drops events for other device ids and moves its
 * work onto the main dispatcher before touching the bound collections. Categories arrive through a
 * started, found, finished sequence, and later events (browse results, folder creation, renames,
 * removals, imports, placeholders and progress) patch the Files of one or all categories. Entries
 * are usually cloned and written back at the same index, so views see a replacement. Progress
 * handlers are registered per task id and removed when that task finishes; Dispose or the end of
 * browsing removes the remaining registrations.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using JalraLia.NET.Common.Extensions;
using JalraLia.NET.Common.Localization;
using JalraLia.NET.Common.Utils;
using JalraLia.NET.Common.Utils.Clases;
using JalraLia.NET.Common.View.SecondaryWindows.DTMessageBox;
using JalraLia.NET.Common.View.SecondaryWindows.WaitDialog;
using ElriNex;
using BaseDSServiceApp = DotNetCommon.BaseAppCore;
using DotNetCommon.Structs;
using DotNetCommon.Utils;
using DotNetCommon.Utils.FileTransfer;
using DotNetCommon.ViewModel.Wizards.Base;
using ObneVik.Utils;
using ObneVik.View.NetworkDeviceFiles;
using ObneVik.ViewModel.NetworkDeviceFiles.Base;
using ObneVik.ViewModel.NetworkDevices.Base;
using JalraLia.NET.Common.Utils.Clases;
using FileTransfer;
 
namespace ObneVik.ViewModel.NetworkDeviceFiles
{ 
	/// <summary>
	/// Attention! when adding a new event : 
	/// 1. make sure it does not fire when tab is closed
	/// 2. implement DotNetCommon.Utils.FileTransfer.IXXX interface
	/// 3. add it into UnSubscribe function
	/// </summary>
	public class NetDeviceFilesViewModel : NotifyPropertyChangedObject, IDisposable, IFileTransferCategoriesEvents, IFileTransferThumbnailEvents, IFileTransferBrowseEvents, IFileTransferDevicePermissionsEvents, IFTTaskProgressEvents, IFTFileProgressEvents, IFTFilePreciseProgressEvents
	{
		/// <summary>
		/// Device whose events this model accepts. Each handler compares the incoming device id
		/// with its Id.
		/// </summary>
		private NetworkDevice _device;
		/// <summary>
		/// Each pair joins a category view with its NetDeviceCategory model. Items are added only
		/// by OnCategoryFound and emptied by RefreshCategories.
		/// </summary>
		private ObservableCollection<ViewModelPair<NetDeviceCategory>> _categories = new ObservableCollection<ViewModelPair<NetDeviceCategory>>();
		/// <summary>
		/// Several handlers touch only this category: content results, placeholders, and sending or
		/// receiving progress.
		/// </summary>
		private ViewModelPair<NetDeviceCategory> _selectedCategory;
		/// <summary>
		/// True while a category request is in flight. It disables RefreshCategoriesCommand and is
		/// cleared by OnCategoriesRequestFinished (or a failed request).
		/// </summary>
		private bool _isCatListRefreshing;
		/// <summary>
		/// Guards Dispose(bool) so repeated calls do nothing.
		/// </summary>
		private bool disposed;

		private RelayCommand _downloadSelectedFiles;

		public NetworkDevice Device
		{
			get { return _device; }
			set
			{
				// Only an Id change counts, so a value with the same Id but another name or
				// address is ignored. OnAuthDeviceUpdated writes the field directly to get around
				// this.
				if (_device.Id == value.Id)
				{
					return;
				}

				_device = value;
				OnPropertyChanged(nameof(Device));
			}
		}

		public ObservableCollection<ViewModelPair<NetDeviceCategory>> Categories
		{
			get { return _categories; }
			set
			{
				// ObservableCollection does not override Equals, so this is a reference
				// comparison. Assigning the same instance raises nothing.
				if (_categories.Equals(value))
				{
					return;
				}

				_categories = value;
				OnPropertyChanged(nameof(Categories));
			}
		}

		public ViewModelPair<NetDeviceCategory> SelectedCategory
		{
			get { return _selectedCategory; }
			set
			{
				// The static object.Equals accepts null on either side, so setting null twice
				// raises only one change.
				if (Equals(_selectedCategory, value))
				{
					return;
				}

				_selectedCategory = value;

				OnPropertyChanged(nameof(SelectedCategory));
			}
		}


		public bool IsCatListRefreshing
		{
			get
			{
				return _isCatListRefreshing;
			}
			set
			{
				if (_isCatListRefreshing == value)
				{
					return;
				}
				_isCatListRefreshing = value;
				OnPropertyChanged(nameof(IsCatListRefreshing));
			}
		}

		public ICommand DownloadSelectedFilesCommand
		{
			// The command is created on first read and cached, so bindings share one instance.
			get { return _downloadSelectedFiles ?? (_downloadSelectedFiles = new RelayCommand(DownloadSelectedFiles)); }
		}

		private void DownloadSelectedFiles()
		{
			var category = SelectedCategory?.Model;
			category?.Download(category.SelectedFiles.ToList(), null);
		}


		private RelayCommand _refreshCategories;
		public ICommand RefreshCategoriesCommand
		{
			// WPF re-queries the CanExecute delegate. OnCategoriesRequestFinished calls
			// InvalidateRequerySuggested after clearing the flag, so the button is enabled again.
			get { return _refreshCategories ?? (_refreshCategories = new RelayCommand(RefreshCategories, RefreshCategoriesCanExecute)); }
		}

		private void RefreshCategories()
		{
			// The selection is cleared before the request is sent, so OnCategoryFound makes the
			// first category of the new list the selection.
			Categories.Clear();
			SelectedCategory = null;

			try
			{
				// The flag is raised before the request, since the service may answer (and
				// OnCategoriesRequestFinished clear it) before the call returns. When the call
				// throws COMException, the flag is cleared and the service is treated as stopped.
				IsCatListRefreshing = true;
				BaseDSServiceApp.networkDeviceManager.RequestCategories(Device.Id);
			}
			catch (COMException)
			{
				IsCatListRefreshing = false;
				BaseDSServiceApp.OnServiceStopped();
			}
		}
		private bool RefreshCategoriesCanExecute()
		{
			return !IsCatListRefreshing;
		}


		public NetDeviceFilesViewModel()
		{ 
			FileTransferHelper.Instance.AddBrowseEventsHandler(this);
			FileTransferHelper.Instance.AddDevicePermissionsHandler(this);
			FileTransferHelper.Instance.AddCategoriesHandler(this);
			FileTransferHelper.Instance.AddThumbnailHandler(this);

			// Any add, remove or clear raises a change for the whole Categories property, not just
			// the collection's own notification.
			Categories.CollectionChanged += (sender, args) =>
			{
				OnPropertyChanged(nameof(Categories));
			};

			// Starts true, so RefreshCategoriesCommand stays disabled until the first
			// OnCategoriesRequestFinished.
			IsCatListRefreshing = true;
		}
		 
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// This is the usual dispose pattern. When disposing is false (the finalizer path),
		/// unsubscribing and disposing models are skipped, because other managed objects may
		/// already be finalized.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (disposed) return;

			if (disposing)
			{
				// Release managed resources
				UnSubscribe();

				// Each category model is disposed. Null pairs or models are skipped.
				foreach (var cat in Categories)
				{
					cat?.Model?.Dispose();
				}
			}

			disposed = true;
		}

		~NetDeviceFilesViewModel()
		{
			Dispose(false);
		}

		/// <summary>
		/// Undoes the four registrations made in the constructor and removes the progress handlers
		/// kept under the standalone-operations id. Also called from OnFinishedBrowsingSmb, which
		/// stops all further events.
		/// </summary>
		private void UnSubscribe()
		{
			FileTransferHelper.Instance.RemoveBrowseEventsHandler(this);
			FileTransferHelper.Instance.RemoveDevicePermissionsHandler(this);
			FileTransferHelper.Instance.RemoveCategoriesHandler(this);
			FileTransferHelper.Instance.RemoveThumbnailHandler(this);
			// The id is the ProgressType.StandaloneOperationsStarted value cast to int. Handlers
			// subscribed under real task ids are removed by the task-finished handlers instead.
			UnsubscribeFromProgressEvents((int)ProgressType.StandaloneOperationsStarted);
		}

		/// <summary>
		/// Shows the text with an OK button. When shouldCloseTab is true, it then signals that
		/// browsing of Device has stopped.
		/// </summary>
		private void ShowError(string errorText, bool shouldCloseTab)
		{
			DTMessageBox.Show(errorText, MessageBoxButton.OK);

			if (shouldCloseTab)
			{ 
				EventAggregator.FireOnNetworkDeviceStoppedBrowsing(Device);
			}
		}

		/// <summary>
		/// Keeps an open media preview consistent after the file at path was removed or renamed;
		/// path is the old path. If the previewed file itself changed, the preview steps to the
		/// next file, else to the previous one, else closes. A neighbour that matched path is then
		/// looked up again around the current file's index.
		/// </summary>
		private void UpdatePreviewOnFileChange(NetDeviceCategory cat, string path)
		{
			if (!cat.IsMediaPreviewOpened)
			{
				return;
			}

			// Stepping changes CurrentPreviewFile, so the neighbour checks below see the post-step
			// state.
			if (cat.CurrentPreviewFile?.Path == path)
			{
				if (cat.NextFilePreviewCommand.CanExecute(null))
				{
					cat.NextFilePreviewCommand.Execute(null);
				}
				else if (cat.PrevFilePreviewCommand.CanExecute(null))
				{
					cat.PrevFilePreviewCommand.Execute(null);
				}
				else
				{
					cat.CloseMediaPreviewCommand.Execute(null);
				}
			}
			// Example: the current file sits at index 4 and the next neighbour was removed, so the
			// search for a new next file starts at index 5.
			if (cat.NextPreviewFile?.Path == path && cat.CurrentPreviewFile != null)
			{
				var idx = cat.Files.IndexOf(cat.CurrentPreviewFile);

				// When the current file is no longer in Files, the neighbour is cleared. The
				// method then returns without checking PrevPreviewFile.
				if (idx == -1)
				{
					cat.NextPreviewFile = null;
					return;
				}

				cat.NextPreviewFile = cat.GetNextMediaFile(idx + 1);
			}

			if (cat.PrevPreviewFile?.Path == path && cat.CurrentPreviewFile != null)
			{
				var idx = cat.Files.IndexOf(cat.CurrentPreviewFile);

				if (idx == -1)
				{
					cat.PrevPreviewFile = null;
					return;
				}

				cat.PrevPreviewFile = cat.GetPrevMediaFile(idx - 1);
			}
		}
		 

		// Handle events
		#region IFileTransferBrowseEvents
		public void OnRequestContentStarted(string devID)
		{
			// Events for other device ids are ignored; every handler below starts the same way.
			if (Device.Id != devID)
			{
				return;
			}

			ThreadHelper.ExecuteInMainDispatcher(() =>
			{
				// The lambda given to the wait dialog dispatches a FinishBrowse request for this
				// device. A COMException there is handled as the service having stopped.
				WaitDialog.ShowDialogStatic(DTLocalization.GetString(5238), DTLocalization.GetString(6580), () =>
				{
					ThreadHelper.ExecuteInMainDispatcher(() =>
					{
						try
						{
							BaseDSServiceApp.networkDeviceManager.FinishBrowse(devID);
						}
						catch (COMException)
						{
							BaseDSServiceApp.OnServiceStopped();
						}
					});
				});
			});
		}



		/// <summary>
		/// Merges a folder listing into the selected category's Files, updating the '..' entry and
		/// in-transfer folders in place and appending everything else. Empty results trigger a
		/// category reload; other errors end browsing.
		/// </summary>
		public void OnRequestContentFinished(string devID, TFSList list, int err)
		{
			if (Device.Id != devID)
			{
				return;
			}

			ThreadHelper.ExecuteInMainDispatcher(() =>
			{
				WaitDialog.TryCloseWaitDialog();

				// The service reports errors as int, and they are read as DTError values.
				var error = (DTError)err;
				if (error == DTError.OK)
				{
					// Results always go to SelectedCategory. With no selection, or a selection
					// without Files, they are dropped.
					if (SelectedCategory?.Model?.Files == null)
					{
						return;
					}

					// items from service are unsorted
					var newItems = FileTransferUtils.ParseNetDeviceFiles(SelectedCategory.Model, list.bsParent, list.bsStructure);

					var toAdd = new ObservableCollection<BaseNetDeviceFileVM>();
					foreach (var item in newItems)
					{
						// An incoming '..' entry replaces the existing one at its index, so the
						// list keeps a single up entry. Without an existing one, the incoming
						// entry is appended.
						if (item.IsUp) //searching for the folder which is marked as 'UP'
						{
							var toBeUpdated = SelectedCategory.Model.Files.FirstOrDefault(f => f.IsUp);

							var idx = SelectedCategory.Model.Files.IndexOf(toBeUpdated);

							if (toBeUpdated != null && idx != -1)
							{
								SelectedCategory.Model.Files[idx] = item;
							}
							else
							{
								toAdd.Add(item);
							}
						}
						else if (item.IsDirectory)
						{
							// A folder that is already shown as an in-transfer placeholder (same
							// FormattedPath, being sent and being transferred) keeps its transfer
							// state. It is cloned, given the real name and paths, and written back
							// at its index.
							var existing = SelectedCategory.Model.Files.FirstOrDefault(f => f.IsDirectory
																							&& f.FormattedPath == item.FormattedPath
																							&& f.IsBeingSent
																							&& f.IsBeingTransferred);
							//updating content only for folders which are tagged as 'sent'
							int ind = SelectedCategory.Model.Files.IndexOf(existing);
							if (existing != null && ind != -1)
							{
								existing = (BaseNetDeviceFileVM)existing.Clone();
								existing.FileName = item.FileName;
								existing.RelPathWithFilename = item.RelPathWithFilename;
								existing.Path = item.Path;

								SelectedCategory.Model.Files[ind] = existing;
							}
							else
							{
								toAdd.Add(item);
							}
						}
						else
						{
							toAdd.Add(item);
						}
					}

					if (toAdd != null)
					{
						// New entries are appended and the whole list is re-sorted for the
						// category type, because the service sends items unsorted. The view is
						// then told that the content changed.
						SelectedCategory.Model.Files.AddRange(toAdd);

						SelectedCategory.Model.Files = FileTransferUtils.SortNetworkFiles(SelectedCategory.Model.Type, SelectedCategory.Model.Files);
						SelectedCategory.Model._linkedView?.OnUpdatedContent();
					}
					 
				}
				else if (error == DTError.CATEGORY_EMPTY || error == DTError.BROWSE_DIR_EMPTY)
				{
					// An empty category or folder shows the message and then reloads the whole
					// category list.
					ThreadHelper.ExecuteInMainDispatcher(() =>
					{
						DTMessageBox.Show(FileTransferHelper.GetErrorText(error, Device.Name));
						RefreshCategories();
					}, true);
				}
				else if (error == DTError.NETWORKOBJECT_NOT_FILE || error == DTError.CATEGORIES_ARE_NOT_ALLOWED)
				{
					// The error is shown and browsing of the device ends.
					ShowError(FileTransferHelper.GetErrorText(error, Device.Name), true);
				}
				else
				{
					// Any other error shows its text and ends browsing of the device as well.
					ShowError(FileTransferHelper.GetErrorText(error, Device.Name), true);
				}
			}, true); 
		}

		public void OnStartedBrowsingSmb(string devId, string devName)
		{
		}
		/// <summary>
		/// Ends this model's life for the device. On error, a message is shown, except for a sudden
		/// disconnect, which only signals the stop; then every category's dialogs are closed. For
		/// every result, including OK, the wait dialog closes, browsing stops and all handlers are
		/// removed.
		/// </summary>
		public void OnFinishedBrowsingSmb(string devId, int err)
		{
			if (Device.Id != devId)
			{
				return;
			}

			var error = (DTError)err;

			if (error != DTError.OK)
			{
				ThreadHelper.ExecuteInMainDispatcher(() =>
				{
					if (error != DTError.CATEGORIES_DISCONNECTED_SUDDENLY)
					{
						ShowError(FileTransferHelper.GetErrorText(error, Device.Name), true);
					}
					else
					{
						EventAggregator.FireOnNetworkDeviceStoppedBrowsing(Device);
					}
					 
					foreach (var cat in Categories)
					{
						cat?.Model?.CloseAllDialogs();
					}
				});
			}

			ThreadHelper.ExecuteInMainDispatcher(() =>
			{
				WaitDialog.TryCloseWaitDialog();

				// On an error the branch above has already signalled the stop.
				if (error == DTError.OK)
				{
					EventAggregator.FireOnNetworkDeviceStoppedBrowsing(Device);
				}

				UnSubscribe();
			});
			 
		}

		#endregion

		#region RemoveFiles
		/// <summary>
		/// Counts files whose removal failed during one removal run. It is reset when the run
		/// starts, after a cancel, and after the summary is shown.
		/// </summary>
		private int _removedFailedCount;
		public void OnRemoveFilesStarted(string devId)
		{
			if (Device.Id != devId)
			{
				return;
			}
			 

			ThreadHelper.ExecuteInMainDispatcher(() =>
			{
				_removedFailedCount = 0;
				// The dialog's callback asks the service to cancel the remaining removals and
				// closes the dialog itself.
				WaitDialog.ShowDialogStatic(DTLocalization.GetString(5238), DTLocalization.GetString(5005), () =>
				{
					try
					{
						BaseDSServiceApp.networkDeviceManager.CancelFilesRemove(devId);
					}
					catch (COMException)
					{
						BaseDSServiceApp.OnServiceStopped();
					}

					_removedFailedCount = 0; //hide that message
					WaitDialog.TryCloseWaitDialog();
				});
			}, true);
		}

		public void OnFileRemoved(string devId, int err, string path)
		{
			if (Device.Id != devId)
			{
				return;
			}

			// A failed file is only counted here and reported once by OnRemoveFilesFinished. The
			// list is left untouched.
			if (err != 0)
			{
				_removedFailedCount++;
				return;
			}

			// Every category is searched, not just the selected one, on the UI thread that edits
			// them. Entries with empty Path never match.
			ThreadHelper.ExecuteInMainDispatcher(() =>
			{
				foreach (var cat in Categories)
				{
					if (cat.Model?.Files == null)
					{
						continue;
					}

					var file = cat.Model.Files
						.FirstOrDefault(f => !string.IsNullOrWhiteSpace(f.Path) && f.Path.Equals(path));

					if (file == null)
					{
						continue;
					}

					cat.Model.Files.Remove(file);
					UpdatePreviewOnFileChange(cat.Model, path);
				}
			}, true);
		}


		public void OnRemoveFilesFinished(string devId, int err)
		{
			if (Device.Id != devId)
			{
				return;
			}
			 

			ThreadHelper.ExecuteInMainDispatcher(() =>
			{
				WaitDialog.TryCloseWaitDialog();

				var error = (DTError)err;
				// Example: 3 of 10 files fail and the run ends OK, so the counter is 3 and one
				// summary message is shown. Any other error shows its own text and resets the
				// counter.
				switch (error)
				{
					case DTError.OK:
					case DTError.REMOVE_CANCELLED:
						if (_removedFailedCount > 0)
						{
							DTMessageBox.Show(DTLocalization.GetString(6496), MessageBoxButton.OK, MessageBoxImage.Exclamation, null, false, MessageBoxResult.None);
							_removedFailedCount = 0;
						}

						break;
					default:
						DTMessageBox.Show(FileTransferHelper.GetErrorText(error, Device.Name), MessageBoxButton.OK, MessageBoxImage.Exclamation, null, false, MessageBoxResult.None);
						_removedFailedCount = 0;
						break;
				}

			}, true);
		}
		#endregion

		#region MakeDir
		public void OnMkDirStarted(string devId)
		{
			if (Device.Id != devId)
			{
				return;
			}
			 

			ThreadHelper.ExecuteInMainDispatcher(() =>
			{ 
				// Same wait dialog as for browsing; its Cancel only closes it (the browse session goes on).
				WaitDialog.ShowDialogStatic(DTLocalization.GetString(5238), DTLocalization.GetString(6580), WaitDialog.TryCloseWaitDialog);
			}, true);
		}
		/// <summary>
		/// Reports a folder-creation result. A duplicate name gets its own message. On success with
		/// no parent path, the selected category is refreshed; otherwise each category currently
		/// showing parentPath gets an entry built from newItem.
		/// </summary>
		public void OnMkDirFinished(string devId, string parentPath, TFSItem newItem, int err)
		{
			if (Device.Id != devId)
			{
				return;
			}

			ThreadHelper.ExecuteInMainDispatcher(() =>
			{
				WaitDialog.TryCloseWaitDialog();

				var error = (DTError)err;
				if (error != DTError.OK)
				{
					if (error == DTError.RESOURCE_ALREADY_EXISTS)
					{
						DTMessageBox.Show(DTLocalization.GetString(6497), MessageBoxButton.OK, MessageBoxImage.Exclamation, null, false, MessageBoxResult.None);
					}
					else
					{
						DTMessageBox.Show(FileTransferHelper.GetErrorText(error, Device.Name), MessageBoxButton.OK, MessageBoxImage.Exclamation, null, false, MessageBoxResult.None);
					}
				}
				else
				{
					if (string.IsNullOrWhiteSpace(parentPath))
					{
						SelectedCategory?.Model?.RefreshCommand.Execute(null);
					}
					else
					{
						foreach (var cat in Categories)
						{
							if (cat?.Model?.Files == null)
							{
								continue;
							}

							// The double negation reads as equality: only categories whose opened
							// path URI equals parentPath get the new folder.
							if (!(cat.Model.OpenedPath.Uri != parentPath))
							{
								var file = new BaseNetDeviceFileVM();
								file.CategoryType = cat.Model.Type;
								file.Path = newItem.Path;
								file.RelPathWithFilename = newItem.RelPathWithFileName;
								file.FileName = newItem.Name;
								file.FormattedPath = newItem.FormattedPath;
								file.FileSize = newItem.Size;
								// For a numeric IsFolder, Convert.ToBoolean treats any nonzero
								// value as true.
								file.IsDirectory = Convert.ToBoolean(newItem.IsFolder);
								try
								{
									// Lmd holds milliseconds after the Unix epoch; for example,
									// 86400000 gives one day after it. If the conversion fails,
									// LastModDate keeps its default.
									var dtDateTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
									file.LastModDate = dtDateTime.AddMilliseconds(Convert.ToDouble(Convert.ToInt64(newItem.Lmd))).ToLocalTime();
								}
								catch (Exception) { }

								//insert after '..' and before first file
								var idx = cat.Model.Files.Any(f => f.IsUp) ? 1 : 0;

								cat.Model.Files.Insert(idx, file);
							}
						}
					}
				}
			}, true);
		}
		#endregion

		#region RenameFile
		public void OnRenameFileStarted(string devId)
		{
			if (Device.Id != devId)
			{
				return;
			}


			ThreadHelper.ExecuteInMainDispatcher(() =>
			{
				// Same wait dialog as for folder creation; its Cancel only closes it.
				WaitDialog.ShowDialogStatic(DTLocalization.GetString(5238), DTLocalization.GetString(6580), WaitDialog.TryCloseWaitDialog);
			}, true);
		}
		/// <summary>
		/// Reports a rename result. In every category, the entry with the old Path is cloned, given
		/// the new name, path, size and date, and written back at its index. The open preview is
		/// then adjusted using the old path.
		/// </summary>
		public void OnRenameFileFinished(string devId, string oldPath, TFSItem newItem, int err)
		{
			if (Device.Id != devId)
			{
				return;
			}

			ThreadHelper.ExecuteInMainDispatcher(() =>
			{
				WaitDialog.TryCloseWaitDialog();

				var error = (DTError)err;
				if (error != DTError.OK)
				{
					if (error == DTError.RESOURCE_ALREADY_EXISTS)
					{
						DTMessageBox.Show(DTLocalization.GetString(6652), MessageBoxButton.OK, MessageBoxImage.Exclamation, null, false, MessageBoxResult.None);
					}
					else
					{
						DTMessageBox.Show(FileTransferHelper.GetErrorText(error, Device.Name), MessageBoxButton.OK, MessageBoxImage.Exclamation, null, false, MessageBoxResult.None);
					}
				}
				else
				{
					foreach (var cat in Categories)
					{
						if (cat?.Model?.Files == null)
						{
							continue;
						}

						var toBeUpdated = cat.Model.Files.FirstOrDefault(f => f.Path == oldPath);

						var idx = cat.Model.Files.IndexOf(toBeUpdated);

						if (toBeUpdated != null && idx != -1)
						{
							toBeUpdated = (BaseNetDeviceFileVM)toBeUpdated.Clone();
							toBeUpdated.Path = newItem.Path;
							toBeUpdated.FileName = newItem.Name;
							try
							{
								// If the size cannot be converted, the clone keeps the old size.
								toBeUpdated.FileSize = Convert.ToUInt64(newItem.Size);
							}
							catch (Exception) { }

							try
							{
								var dtDateTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
								toBeUpdated.LastModDate = dtDateTime.AddMilliseconds(Convert.ToDouble(Convert.ToInt64(newItem.Lmd))).ToLocalTime();
							}
							catch (Exception) { }

							toBeUpdated.FormattedPath = newItem.FormattedPath; //to keep DownloadCommand availability changed
							toBeUpdated.RelPathWithFilename = newItem.RelPathWithFileName;

							cat.Model.Files[idx] = toBeUpdated;

							UpdatePreviewOnFileChange(cat.Model, oldPath);
						}
					}
				} 
			}, true);
		}
		#endregion

		#region PreparingToStart
		public void OnDownloadTaskStarted(TTaskIdent id, string devName)
		{
			// The task's progress events reach this model until the task finishes.
			if (Device.Id == id.bsDevId)
			{
				SubscribeForProgressEvents(id.taskId);
			}
		}
		/// <summary>
		/// Download could be finished by
		/// 1) while preparing balls
		/// 2) while getting balls onto hd
		/// </summary>
		/// <param name="id"></param>
		/// <param name="err"></param>
		public void OnDownloadTaskFinished(TTaskIdent id, int err)
		{
			if (Device.Id != id.bsDevId)
			{
				return;
			}

			ThreadHelper.ExecuteInMainDispatcher(() =>
			{
				UnsubscribeFromProgressEvents(id.taskId);

				var error = (DTError)err;
				switch (error)
				{ 
					case DTError.OK:
					case DTError.REPEAT:
						break;
					default:
						try
						{
							// Any exception from showing the error is swallowed, so progress is
							// still cleared.
							ShowError(FileTransferHelper.GetErrorText(error, Device.Name), false);
						}
						catch (Exception) { }
						break;
				}

				foreach (var cat in Categories)
				{
					if (cat?.Model?.Files == null)
					{
						continue;
					}

					// ToList takes a snapshot of the matches before ClearProgress runs on each
					// one.
					foreach (var toBeSent in cat.Model.Files.Where(f => f.IsBeingTransferred && f.BeingTransferredTaskIds.Contains(id.taskId)).ToList())
					{
						toBeSent?.ClearProgress(id.taskId);
					}
				}
			});
		}
		/// <summary>
		/// Applies an import result to the entry found by its old Path. A failure removes that
		/// entry. A success writes the new path and, when a name is given, the new metadata.
		/// </summary>
		public void OnFileImported(string devId, string oldPath, TFSItem newItem, int err)
		{
			if (Device.Id != devId)
			{
				return;
			}
 
			ThreadHelper.ExecuteInMainDispatcher(() =>
			{
				foreach (var cat in Categories)
				{
					if (cat?.Model?.Files == null)
					{
						continue;
					}

					var toBeUpdated = cat.Model.Files.FirstOrDefault(f => f.Path == oldPath);

					var idx = cat.Model.Files.IndexOf(toBeUpdated);

					if (toBeUpdated != null && idx != -1)
					{
						if (err != 0)
						{
							// The return leaves the whole dispatched lambda, so no category after
							// this one is visited.
							cat.Model.Files.Remove(toBeUpdated);
							return;
						}

						toBeUpdated = (BaseNetDeviceFileVM)toBeUpdated.Clone();
						toBeUpdated.Path = newItem.Path;

						// When newItem has no name, only Path is updated.
						if (!string.IsNullOrWhiteSpace(newItem.Name))
						{
							toBeUpdated.FileName = newItem.Name;
							try
							{
								toBeUpdated.FileSize = Convert.ToUInt64(newItem.Size);
							}
							catch (Exception) { }
							try
							{
								var dtDateTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
								toBeUpdated.LastModDate = dtDateTime.AddMilliseconds(Convert.ToDouble(Convert.ToInt64(newItem.Lmd))).ToLocalTime();
							}
							catch (Exception) { }

							toBeUpdated.FormattedPath = newItem.FormattedPath; //downloadability!
							toBeUpdated.RelPathWithFilename = newItem.RelPathWithFileName;
						}

						cat.Model.Files[idx] = toBeUpdated;
					}
				}
			}, true);
		}

		/// <summary>
		/// Inserts placeholders for a starting transfer into the selected category, after any '..'
		/// entry. A placeholder folder that is already listed is replaced by a clone of the
		/// existing entry, tagged with the new task ids. Example: Files are '..', A, B and the
		/// placeholders are folder A and file C; the result is '..', C, A', B.
		/// </summary>
		public void OnAddProgressPlaceholders(string devId, TPlaceholdersList list, int err)
		{
			if (Device.Id != devId)
			{
				return;
			}


			ThreadHelper.ExecuteInMainDispatcher(() =>
			{
				if (err != 0)
				{
					// A failed placeholder request shows the error and closes the tab.
					ShowError(FileTransferHelper.GetErrorText((DTError)err, Device.Name), true);
					return;
				}

				if (SelectedCategory?.Model?.Files == null)
				{
					return;
				}

				var placeholders = FileTransferUtils.ParsePlaceholders(SelectedCategory.Model, list.bsStructure);

				var idx = SelectedCategory.Model.Files.Any(f => f.IsUp) ? 1 : 0;

				if (placeholders == null)
				{ 
					return;
				}

				//inside the category we've opened already: some files could be downloaded already or placeholders could be added into folder placeholders. Check that
				foreach (var pl in placeholders.ToList())
				{
					if (pl.IsDirectory)
					{
						var existing = SelectedCategory.Model.Files.FirstOrDefault(f => f.FormattedPath == pl.FormattedPath);
						if (existing != null)
						{
							existing.IsBeingTransferred = true;
							existing.IsBeingSent = true;
							// UnionWith merges the ids as a set, so one folder can be tagged by
							// several tasks without duplicates.
							existing.BeingTransferredTaskIds.UnionWith(pl.BeingTransferredTaskIds); //is downloading

							// The clone goes to the end of the placeholder list, and the original
							// leaves Files, so the folder appears only once after the insert.
							placeholders.Remove(pl);
							placeholders.Add((BaseNetDeviceFileVM)existing.Clone());

							SelectedCategory.Model.Files.Remove(existing);
						}
					}
				}

				SelectedCategory.Model.Files.InsertRange(idx, placeholders.ToList());

				SelectedCategory.Model._linkedView.OnUpdatedContent();
			}, true);
		}

		public void OnRequestContentContinues(string devId, TFSList list, int err)
		{
		}
		#endregion

		#region SendingStarted
		public void OnWillBeSentToAnotherCategory(string devId)
		{
			if (Device.Id != devId)
			{
				return;
			}

			ThreadHelper.ExecuteInMainDispatcher(() =>
			{
				// Shown without blocking, so event handling continues while the notice is open.
				DTMessageBox.ShowNonBlocking(DTLocalization.GetString(6648), MessageBoxButton.OK, MessageBoxImage.Exclamation);
			}, true);
		}

		public void OnPreparingSendingTask(TTaskIdent id, string devName)
		{
		}

		public void OnSendingTaskStarted(TTaskIdent id, string devName, int fileCnt)
		{
			if (Device.Id == id.bsDevId)
			{
				SubscribeForProgressEvents(id.taskId);
			}
		}

		public void OnSendingTaskProgress(TTaskIdent id, TTaskProgressInfo progress)
		{
		}

		/// <summary>
		/// Ends a sending task: progress events stop, and in each category holding entries of this
		/// task, an error is shown. Entries that never got a Path trigger a refresh of their
		/// category; the others have the task's progress cleared.
		/// </summary>
		public void OnSendingTaskFinished(TTaskIdent id, int err, bool repeat, bool isInitiator)
		{
			if (Device.Id != id.bsDevId)
			{
				return;
			}
			ThreadHelper.ExecuteInMainDispatcher(() =>
			{
				UnsubscribeFromProgressEvents(id.taskId);

				foreach (var cat in Categories)
				{
					if (cat?.Model?.Files == null)
					{
						continue;
					}

					// This is a deferred query. Count() and ToList() each run it again against the
					// current Files.
					var existing = cat.Model.Files
						.Where(f => f.IsBeingSent && f.BeingTransferredTaskIds.Contains(id.taskId));

					if (existing.Count() == 0)
					{
						continue;
					}

					var error = (DTError)err;
					switch (error)
					{
						case DTError.OK:
						case DTError.REPEAT:
							//no need to show message, because it could be follow after some err message
							break;
						default:
							try
							{
								// The error appears once for each category that holds entries of
								// this task.
								ShowError(FileTransferHelper.GetErrorText(error, Device.Name), false);
							}
							catch (Exception) { }
							break;
					}

					foreach (var toBeSent in existing.ToList())
					{
						if (string.IsNullOrWhiteSpace(toBeSent.Path))
						{
							cat?.Model?.RefreshCommand.Execute(null);
						}
						else
						{
							toBeSent?.ClearProgress(id.taskId);
						}
					}
				}

			});
		}
		#endregion

		#region ReceivingStarted
		public void OnReceivingTaskStarted(TTaskIdent id, string devName, int fileCnt)
		{
		}

		public void OnReceivingTaskProgress(TTaskIdent id, TTaskProgressInfo progress)
		{
		}

		/// <summary>
		/// Same cleanup as a finished download, without showing any error.
		/// </summary>
		public void OnReceivingTaskFinished(TTaskIdent id, int err)
		{
			if (Device.Id != id.bsDevId)
			{
				return;
			}

			ThreadHelper.ExecuteInMainDispatcher(() =>
			{
				UnsubscribeFromProgressEvents(id.taskId);

				foreach (var cat in Categories)
				{
					if (cat?.Model?.Files == null)
					{
						continue;
					}

					foreach (var toBeSent in cat.Model.Files.Where(f => f.IsBeingTransferred && f.BeingTransferredTaskIds.Contains(id.taskId)).ToList())
					{
						toBeSent?.ClearProgress(id.taskId);
					}
				}
			});
		}
		#endregion
		 
		#region Sending
		public void OnNonGalleryFilesSend(TTaskIdent taskId, string devName, int fileCnt)
		{
		}
		public void OnFileSendingStarted(TTaskIdent id, string path)
		{
		}
		/// <summary>
		/// Turns a sent file's placeholder, matched by old FormattedPath and task id, into the real
		/// entry. A failure removes the placeholder; a success gives a clone without this task's
		/// progress, fills in the new item's metadata, and writes it back at the same index.
		/// </summary>
		public void OnFileSendingFinished(TTaskIdent id, int err, int warn, TFSItem oldItem, TFSItem newItem)
		{
			if (Device.Id != id.bsDevId)
			{
				return;
			}

			ThreadHelper.ExecuteInMainDispatcher(() =>
			{
				foreach (var cat in Categories)
				{
					if (cat?.Model?.Files == null)
					{
						continue;
					}

					var existing = cat.Model.Files
						.FirstOrDefault(f => !string.IsNullOrWhiteSpace(f.FormattedPath)
											 && f.FormattedPath.Equals(oldItem.FormattedPath)
											 && f.IsBeingSent
											 && f.BeingTransferredTaskIds.Contains(id.taskId)
					);

					var idx = cat.Model.Files.IndexOf(existing);

					if (existing == null || idx == -1)
					{
						continue;
					}
					 
					if (err != 0)
					{
						cat.Model.Files.Remove(existing);
						continue;
					}

					existing = (BaseNetDeviceFileVM)existing.Clone();
					existing.ClearProgress(id.taskId, false);
					
					existing.FileName = newItem.Name;
					try
					{
						existing.FileSize = Convert.ToUInt64(newItem.Size);
					}
					catch (Exception) { }
					try
					{ 
						// If IsFolder cannot be converted, the clone keeps its previous
						// IsDirectory value.
						existing.IsDirectory = Convert.ToBoolean(newItem.IsFolder);
					}
					catch (Exception) { }
					try
					{
						var dtDateTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
						existing.LastModDate = dtDateTime.AddMilliseconds(Convert.ToDouble(Convert.ToInt64(newItem.Lmd))).ToLocalTime();
					}
					catch (Exception) { }

					existing.FormattedPath = newItem.FormattedPath;
					existing.RelPathWithFilename = newItem.RelPathWithFileName;
					existing.Path = newItem.Path;

					cat.Model.Files[idx] = existing;
				}

			});
		}


		public void OnFileReceivingStarted(TTaskIdent id, string path, string tmpPath)
		{
		}

		/// <summary>
		/// Clears this task's progress from the received entry, matched by FormattedPath, in every
		/// category. The entry is changed in place rather than cloned.
		/// </summary>
		public void OnFileReceivingFinished(TTaskIdent id, int err, int warn, string savedToPath, string formattedPath)
		{
			if (Device.Id != id.bsDevId)
			{
				return;
			}

			if (string.IsNullOrEmpty(formattedPath))
			{
				return;
			}

			ThreadHelper.ExecuteInMainDispatcher(() =>
			{
				foreach (var cat in Categories)
				{
					if (cat?.Model?.Files == null)
					{
						continue;
					}

					var existing = cat.Model.Files.FirstOrDefault(f => !string.IsNullOrWhiteSpace(f.FormattedPath)
							&& f.FormattedPath.Equals(formattedPath)
							&& f.IsBeingTransferred
							&& f.BeingTransferredTaskIds.Contains(id.taskId));
					
					if (existing != null)
					{
						existing.ClearProgress(id.taskId);
					}
				}
			}, true);
		}

		public void OnFileSendingUpdateProgress(TTaskIdent id, string formattedPath, int value)
		{
			//progress affects only on a current path
			if (Device.Id != id.bsDevId)
			{
				return;
			}

			if (string.IsNullOrEmpty(formattedPath))
			{
				return;
			}

			// Only entries of the selected category that are being sent for this task get the
			// value.
			ThreadHelper.ExecuteInMainDispatcher(() =>
			{
				if (SelectedCategory?.Model?.Files == null)
				{
					return;
				}

				 
				var existing = SelectedCategory.Model.Files
					.FirstOrDefault(f => !string.IsNullOrWhiteSpace(f.FormattedPath)
						&& f.FormattedPath.Equals(formattedPath)
						&& f.IsBeingSent
						&& f.BeingTransferredTaskIds.Contains(id.taskId)
					);

				if (existing != null)
				{
					existing.IsBeingTransferred = true;
					existing.BeingTransferredProgress = value;

				}
			});
		}


		public void OnFileReceivingUpdateProgress(TTaskIdent id, string formattedPath, int value)
		{
			if (Device.Id != id.bsDevId)
			{
				return;
			}

			if (string.IsNullOrEmpty(formattedPath))
			{
				return;
			}

			// Receive progress matches on FormattedPath alone, with no check of task or direction.
			ThreadHelper.ExecuteInMainDispatcher(() =>
			{
				if (SelectedCategory?.Model?.Files == null)
				{
					return;
				}

				var existing = SelectedCategory.Model.Files
					.FirstOrDefault(f => !string.IsNullOrWhiteSpace(f.FormattedPath)
						&& f.FormattedPath.Equals(formattedPath)
					);

				if (existing != null)
				{
					existing.IsBeingTransferred = true;
					existing.BeingTransferredProgress = value;

					// Reaching 100 clears the task's progress at once, without waiting for
					// OnFileReceivingFinished.
					if (value == 100)
					{
						existing.ClearProgress(id.taskId);
					}
				}
			});
		}

		#endregion

		#region IFTEventsByTasksIds

		/// <summary>
		/// Applies the progress value reported when a file is subscribed to a task. A value of 100
		/// clears the task's progress; any other value tags the first matching entry in each
		/// category with the task id and shows the value.
		/// </summary>
		public void OnFileSubscribedToProgress(TTaskIdent id, string formattedPath, int value)
		{
			if (Device.Id != id.bsDevId)
			{
				return;
			}

			if (string.IsNullOrEmpty(formattedPath))
			{
				return;
			}

			ThreadHelper.ExecuteInMainDispatcher(() =>
			{
				foreach (var cat in Categories)
				{
					if (cat?.Model?.Files == null)
					{
						continue;
					}

					var existing = cat.Model.Files
						.FirstOrDefault(f => !string.IsNullOrWhiteSpace(f.FormattedPath) && f.FormattedPath.Equals(formattedPath));

					if (existing != null)
					{
						if (value == 100)
						{
							existing.ClearProgress(id.taskId);
						}
						else
						{
							existing.BeingTransferredTaskIds.Add(id.taskId);
							existing.IsBeingTransferred = true;
							existing.BeingTransferredProgress = value;
						}

					}
				}
			});
		}
		#endregion

		#region ProgressHandling
		/// <summary>
		/// Registers this object for task, file and precise-file progress of one task id. Each call
		/// should be matched by UnsubscribeFromProgressEvents, which the finished handlers call
		/// with the same id.
		/// </summary>
		public void SubscribeForProgressEvents(int taskId)
		{
			FileTransferHelper.Instance.AddTaskProgressHandler(this, taskId);
			FileTransferHelper.Instance.AddFileProgressHandler(this, taskId);
			FileTransferHelper.Instance.AddFilePreciseProgressHandler(this, taskId);
		}

		public void UnsubscribeFromProgressEvents(int taskId)
		{
			FileTransferHelper.Instance.RemoveTaskProgressHandler(this, taskId);
			FileTransferHelper.Instance.RemoveFileProgressHandler(this, taskId);
			FileTransferHelper.Instance.RemoveFilePreciseProgressHandler(this, taskId);
		}
		#endregion

		#region DevicePermissionsHandling
		
		public void OnAuthDeviceAdded(string devId, string devName, int browseAccessLevel, int transferAccessLevel)
		{
		}

		/// <summary>
		/// The device id is checked inside the dispatched lambda, not before it. On a match, the
		/// device is read again from the service and stored straight into the field, skipping the
		/// setter's same-Id check, so name, address and port changes reach bindings.
		/// </summary>
		public void OnAuthDeviceUpdated(string devId, string devName, int browseAccLevel, int transferAccLevel)
		{
			ThreadHelper.ExecuteInMainDispatcher(() =>
			{
				var device = Device;
				if (device.Id.Equals(devId))
				{
					try
					{
						var dev = BaseDSServiceApp.networkDeviceManager.GetDeviceById(devId);

						_device = new NetworkDevice()
						{
							Id = dev.bsId,
							Name = dev.bsName,
							Ip = dev.bsIp,
							Port = dev.port,
							IsLiteInstalled = true
						};
						OnPropertyChanged(nameof(Device));
					}
					catch (COMException)
					{
						BaseDSServiceApp.OnServiceStopped();
					}
				}
			});
		}
		#endregion

		#region CategoryHandling
		public void OnCategoriesRequestStarted(string devId)
		{
			if (devId != Device.Id)
			{
				return;
			}

			ThreadHelper.ExecuteInMainDispatcher(() =>
			{
				// Any open wait dialog is closed first, so only one is shown. Its callback reports
				// the device page as closed.
				WaitDialog.TryCloseWaitDialog();

				WaitDialog.ShowDialogStatic(DTLocalization.GetString(5238), DTLocalization.GetString(6580), () =>
				{
					EventAggregator.FireNetworkDevicePageClosed(Device);
				});
			});
		}
		/// <summary>
		/// Builds one category from the service data. Gallery-like types and the mobile incoming
		/// folder get the gallery view and model; all others get the tree view. The parsed root
		/// items are sorted, the category is added, and it becomes the selection if nothing is
		/// selected yet.
		/// </summary>
		public void OnCategoryFound(string devId, TFSCategory cat)
		{
			if (devId != Device.Id)
			{
				return;
			}

			ThreadHelper.ExecuteInMainDispatcher(() =>
			{
				WaitDialog.TryCloseWaitDialog();
				ViewModelPair<NetDeviceCategory> category;
				if (NetDeviceCategory.IsGalleryLikeType((eFSCategory)cat.type) || cat.type == (int)eFSCategory.CAT_MOBILE_INCOMING_DIR)
				{
					category = new ViewModelPair<NetDeviceCategory>(new NetDeviceFilesGalleryView(), new NetDeviceGalleryCategory(Device));
				}
				else
				{
					category = new ViewModelPair<NetDeviceCategory>(new NetDeviceFilesTreeView(), new NetDeviceCategory(Device));
				}

				// The model keeps its view so that merges can call OnUpdatedContent.
				category.Model._linkedView = (BaseNetDeviceFilesListView)category.View;
				category.Model.Name = new Localizable(cat.bsName);
				category.Model.CategoryPath = cat.bsPath;
				category.Model.CategoryFormattedPath = cat.bsFormattedPath;
				category.Model.CategoryReadablePath = cat.bsReadablePath; 
				 
				category.Model.Type = (eFSCategory)cat.type;
				category.Model.OpenedPath = new NetworkDevicePath(cat.bsName, cat.bsPath, cat.bsFormattedPath);

				// Root items are parsed with an empty parent path.
				var parsedItems = FileTransferUtils.ParseNetDeviceFiles(category.Model, string.Empty, cat.bsStructure);
				category.Model.Files = FileTransferUtils.SortNetworkFiles(category.Model.Type, parsedItems);
				 
				ThreadHelper.ExecuteInMainDispatcher(() =>
				{
					Categories.Add(category);

					if (SelectedCategory == null)
					{
						SelectedCategory = category;
					}
				}, true);
			}, true);
		}
		public void OnCategoriesRequestFinished(string devId, string devName, int err)
		{
			if (devId != Device.Id)
			{
				return;
			}

			ThreadHelper.ExecuteInMainDispatcher(() =>
			{
				// Clearing the flag and asking WPF to re-query commands enables
				// RefreshCategoriesCommand again.
				IsCatListRefreshing = false;
				CommandManager.InvalidateRequerySuggested();

				WaitDialog.TryCloseWaitDialog();

				var error = (DTError)err;
				if (error != DTError.OK)
				{
					DTMessageBox.Show(FileTransferHelper.GetErrorText(error, devName), MessageBoxButton.OK);
					EventAggregator.FireOnNetworkDeviceStoppedBrowsing(Device);
				}
			});
		}
		#endregion

		#region ThumbnailHandling
		/// <summary>
		/// Attaches a thumbnail to every entry whose Path equals forFileUri in any category. Failed
		/// requests are ignored. The image is loaded with System.Drawing, re-encoded as PNG into
		/// memory and decoded into a BitmapImage.
		/// </summary>
		public void OnThumbnailGot(string devId, string forFileUri, string thumbnailPath, int err)
		{
			if (devId != Device.Id)
			{
				return;
			}

			if (err != 0)
			{
				return;
			}

			ThreadHelper.ExecuteInMainDispatcher(() =>
			{
				foreach (var cat in Categories)
				{
					foreach (var file in cat.Model.Files.Where(f => f.Path == forFileUri))
					{
						var bImg = new BitmapImage();
						try
						{
							using (System.Drawing.Image img = System.Drawing.Image.FromFile(thumbnailPath))
							using (var memory = new System.IO.MemoryStream())
							{
								img.Save(memory, System.Drawing.Imaging.ImageFormat.Png);
								memory.Position = 0;

								bImg.BeginInit();
								// OnLoad reads the whole stream during EndInit, so disposing the
								// MemoryStream afterwards does not affect the image.
								bImg.CacheOption = BitmapCacheOption.OnLoad;
								bImg.StreamSource = memory;
								bImg.EndInit();
								// Freezing makes the bitmap read-only and usable from any thread.
								bImg.Freeze();
							}
						}
						catch (Exception)
						{
							// On any load failure the entry still gets ThumbnailPath, but its
							// Thumbnail is null.
							bImg = null;
						}

						file.ThumbnailPath = thumbnailPath;
						file.Thumbnail = bImg;
					}
				}
			});
		}
		#endregion
	}
}
