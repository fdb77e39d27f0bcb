using System;
using System.Collections.Generic;
using JalraLia.NET.Common.Utils.Clases;

namespace DotNetCommon.FSExplorer
{
    /// <summary>A page that shows a folder tree the user picks folders to leave out of.</summary>
    public interface IFSExplorerContainingVM
    {
        FSExplorerTransportForVM FSExplorerTransportForVM { get; }
    }

    /// <summary>The folder tree a view shows for such a page; it reports a cancelled (re)filling.</summary>
    public class FSExplorerTreeView
    {
        public event EventHandler OnInitReinitCancelled;

        public void CancelInit()
        {
            OnInitReinitCancelled?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>What the page and its folder tree share: the tree, whether it is being filled, the folders left out.</summary>
    public class FSExplorerTransportForVM : NotifyPropertyChangedObject
    {
        private readonly List<string> _exceptedFileFolders = new List<string>();
        private bool _isTreeRefreshing;
        private FSExplorerTreeView _fsExplorerTreeView;

        public bool IsTreeRefreshing
        {
            get { return _isTreeRefreshing; }
            set
            {
                _isTreeRefreshing = value;
                OnPropertyChanged("IsTreeRefreshing");
            }
        }

        public FSExplorerTreeView FSExplorerTreeView
        {
            get { return _fsExplorerTreeView; }
            set
            {
                _fsExplorerTreeView = value;
                OnPropertyChanged("FSExplorerTreeView");
            }
        }

        public List<string> GetExceptedFileFolders()
        {
            return new List<string>(_exceptedFileFolders);
        }

        public void SetExceptionFolders(List<string> folders)
        {
            _exceptedFileFolders.Clear();
            _exceptedFileFolders.AddRange(folders);
            OnPropertyChanged("ExceptedFileFolders");
        }
    }
}
