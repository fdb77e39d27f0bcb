using System;
using System.Collections.Generic;
using FileTransfer;
using JalraLia.NET.Common.Utils.Clases;
using ObneVik.ViewModel.Interfaces;

namespace ObneVik.ViewModel.NetworkDevices.Base
{
	/// <summary>
	/// One file or folder of a network device as its category lists it, with the transfer state the service reports.
	/// The thumbnail is the image the view shows (a BitmapImage, held as object so the entry also lives without WPF).
	/// </summary>
	public class BaseNetDeviceFileVM : NotifyPropertyChangedObject, ICloneable, ISelectable
	{
		private bool _isBeingTransferred;
		private bool _isBeingSent;
		private int _beingTransferredProgress;
		private bool _isSelected;
		private object _thumbnail;
		private string _fileName;

		public bool IsUp { get; set; }
		public bool IsDirectory { get; set; }
		public bool IsAlbumItem { get; set; }
		public bool IsImagePreview { get; set; }
		public string Path { get; set; }
		public string FormattedPath { get; set; }
		public string RelPathWithFilename { get; set; }
		public string ThumbnailPath { get; set; }
		public string LocalPath { get; set; }
		public eFSCategory CategoryType { get; set; }
		public ulong FileSize { get; set; }
		public DateTime LastModDate { get; set; }
		public HashSet<int> BeingTransferredTaskIds { get; private set; } = new HashSet<int>();

		public string FileName
		{
			get { return _fileName; }
			set { _fileName = value; OnPropertyChanged("FileName"); }
		}

		public bool IsDefaultThumbnail
		{
			get { return _thumbnail == null; }
		}

		public object Thumbnail
		{
			get { return _thumbnail; }
			set
			{
				_thumbnail = value;
				OnPropertyChanged("Thumbnail");
				OnPropertyChanged("IsDefaultThumbnail");
			}
		}

		public bool IsSelected
		{
			get { return _isSelected; }
			set { _isSelected = value; OnPropertyChanged("IsSelected"); }
		}

		public bool IsBeingSent
		{
			get { return _isBeingSent; }
			set { _isBeingSent = value; OnPropertyChanged("IsBeingSent"); }
		}

		public bool IsBeingTransferred
		{
			get { return _isBeingTransferred; }
			set { _isBeingTransferred = value; OnPropertyChanged("IsBeingTransferred"); }
		}

		public int BeingTransferredProgress
		{
			get { return _beingTransferredProgress; }
			set { _beingTransferredProgress = value; OnPropertyChanged("BeingTransferredProgress"); }
		}

		/// <summary>Ends the entry's part in a task; with no task left it is no longer in transfer.</summary>
		public void ClearProgress(int taskId, bool notify = true)
		{
			BeingTransferredTaskIds.Remove(taskId);
			if (BeingTransferredTaskIds.Count > 0)
				return;
			_isBeingTransferred = false;
			_isBeingSent = false;
			_beingTransferredProgress = 0;
			if (notify)
			{
				OnPropertyChanged("IsBeingTransferred");
				OnPropertyChanged("IsBeingSent");
				OnPropertyChanged("BeingTransferredProgress");
			}
		}

		/// <summary>A copy with its own set of task ids (the lists replace an entry by a changed copy).</summary>
		public object Clone()
		{
			var copy = (BaseNetDeviceFileVM)MemberwiseClone();
			copy.BeingTransferredTaskIds = new HashSet<int>(BeingTransferredTaskIds);
			return copy;
		}
	}
}
