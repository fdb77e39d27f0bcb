using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Input;
using DotNetCommon;
using ElriNex;
using EngineLib;
using JalraLia.NET.Common.Utils.Clases;
using ObneVik.View.SecondaryWindows;
using ObneVik.ViewModel.ImageCatalog.Base;

// The catalog tests reach ImageInfoModel, which the program declares internal.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("ObneVik.Tests")]

namespace ObneVik.ViewModel.ImageCatalog.Items
{
    /// <summary>
    /// The image catalog list: the engine's catalog tree under a root item, the folder shown, the selection, and what
    /// the list and its context menu do with them (mount, add, move, delete, the image dialogs).
    /// </summary>
    public partial class ICListViewModel : ListViewModel
    {
        private ICItem _rootItem;
        private ICItem _parentItemsModel;
        private bool _isExpanded;
        private RelayCommand _mountCommand;
        private RelayCommand _unmountCommand;
        private RelayCommand _addImagesCommand;
        private RelayCommand _addToCatalogCommand;
        private RelayCommand _refreshCommand;
        private RelayCommand _deleteCommand;
        private RelayCommand _imageInfoCommand;
        private RelayCommand _boxArtCommand;
        private RelayCommand _propertiesCommand;

        public ICListViewModel()
        {
            _rootItem = new ICItem(null, null) { IsRoot = true, IsTreeItem = true };
        }

        public ListViewModelType ListViewModelType { get; set; } = ListViewModelType.List;

        public ObservableCollection<ItemModel> SelectedItems { get; } = new ObservableCollection<ItemModel>();

        public override ItemModel ItemsModel => _rootItem;

        public override ItemModel ParentItemsModel
        {
            get { return _parentItemsModel ?? _rootItem; }
            set
            {
                if (_parentItemsModel == value) return;
                _parentItemsModel = value as ICItem;
                OnPropertyChanged("ParentItemsModel");
            }
        }

        public bool IsExpanded
        {
            get { return _isExpanded; }
            set { _isExpanded = value; OnPropertyChanged("IsExpanded"); }
        }

        protected override string RegistrySaveKey => "ICSort";

        protected override bool IsICList => true;

        public ICommand MountCommand => _mountCommand ?? (_mountCommand = new RelayCommand(MountImage, () => SelectedImage != null));
        public ICommand UnmountCommand => _unmountCommand ?? (_unmountCommand = new RelayCommand(UnmountImage, () => SelectedImage != null && SelectedImage.IsMounted));
        public ICommand AddImagesCommand => _addImagesCommand ?? (_addImagesCommand = new RelayCommand(AddImagesIC));
        public ICommand AddToCatalogCommand => _addToCatalogCommand ?? (_addToCatalogCommand = new RelayCommand(AddToCatalog));
        public ICommand RefreshCommand => _refreshCommand ?? (_refreshCommand = new RelayCommand(Refresh));
        public ICommand DeleteCommand => _deleteCommand ?? (_deleteCommand = new RelayCommand(DeleteSelected, () => SelectedItems.Count > 0));
        public ICommand ImageInfoCommand => _imageInfoCommand ?? (_imageInfoCommand = new RelayCommand(ShowImageInfo, () => SelectedImage != null && SelectedImage.IsImage));
        public ICommand BoxArtCommand => _boxArtCommand ?? (_boxArtCommand = new RelayCommand(ShowBoxArt, () => SelectedImage != null && SelectedImage.IsImage));
        public ICommand PropertiesCommand => _propertiesCommand ?? (_propertiesCommand = new RelayCommand(ShowImageProperties, () => SelectedImage != null && SelectedImage.IsImage));

        /// <summary>The item selected last, or null.</summary>
        public ICItem SelectedImage => SelectedItems.LastOrDefault() as ICItem;

        private IImageCatalog Catalog => BaseAppCore.DaemonEngine.GetImageCatalog();

        /// <summary>Reads the engine's catalog tree into the root item; the folder shown stays when it still exists.</summary>
        public void LoadImageCatalog()
        {
            ITreeItems root;
            Catalog.GetRootFolder(out root);
            _rootItem.Folder = root;
            _rootItem.Children.Clear();
            _rootItem.ListChildren.Clear();
            LoadFolder(_rootItem);
            SelectedItems.Clear();
            if (_parentItemsModel != null)
                _parentItemsModel = Find(_rootItem, i => i.IsTreeItem && i.Name == _parentItemsModel.Name);
            InitFilteredImageCollection();
            foreach (ICItem image in AllImages(_rootItem))
                image.IsMounted = ICItem.IsImageMounted(image.ImagePath);
        }

        private static void LoadFolder(ICItem folder)
        {
            int count;
            folder.Folder.Count(out count);
            for (int i = 0; i < count; i++)
            {
                ITreeItem treeItem;
                folder.Folder.GetItem(i, out treeItem);
                ICItem item = new ICItem(treeItem, folder);
                folder.ListChildren.Add(item);
                if (item.IsTreeItem)
                {
                    item.Folder = (ITreeItems)treeItem;
                    folder.Children.Add(item);
                    LoadFolder(item);
                }
            }
        }

        private static IEnumerable<ICItem> AllImages(ICItem folder)
        {
            foreach (ICItem item in folder.ListChildren.OfType<ICItem>())
            {
                if (!item.IsTreeItem) yield return item;
                else foreach (ICItem sub in AllImages(item)) yield return sub;
            }
        }

        private static ICItem Find(ICItem folder, Func<ICItem, bool> match)
        {
            foreach (ICItem item in folder.ListChildren.OfType<ICItem>())
            {
                if (match(item)) return item;
                ICItem found = item.IsTreeItem ? Find(item, match) : null;
                if (found != null) return found;
            }
            return null;
        }

        public void Refresh()
        {
            LoadImageCatalog();
        }

        /// <summary>The list shows what others changed in the catalog meanwhile (a scan, a wizard's add-to-catalog step).</summary>
        public override void OnShow()
        {
            LoadImageCatalog();
        }

        #region Selection

        public void DeSelectAll()
        {
            // A copy: the list view deselects each row back through DeSelectICItem (its IsSelected binding).
            foreach (ItemModel item in SelectedItems.ToList())
                item.IsSelectedInList = false;
            SelectedItems.Clear();
        }

        public void SelectICItem(ICItem item)
        {
            if (SelectedItems.Contains(item)) return;
            item.IsSelectedInList = true;
            SelectedItems.Add(item);
        }

        public void DeSelectICItem(ICItem item)
        {
            item.IsSelectedInList = false;
            SelectedItems.Remove(item);
        }

        public void OnSelectionChanged()
        {
            OnPropertyChanged("SelectedItems");
            OnPropertyChanged("SelectedImage");
        }

        /// <summary>Opens a folder: the list shows its content.</summary>
        public void UpdateListView(ItemModel item)
        {
            DeSelectAll();
            ParentItemsModel = item;
        }

        #endregion

        #region Mount

        /// <summary>Mounts the selected image on a new virtual device; the devices panel gets the result.</summary>
        public void MountImage()
        {
            ICItem image = SelectedImage;
            if (image == null || image.IsTreeItem) return;
            try
            {
                BaseAppCore.BusService?.DeviceManager.Mount(image.ImagePath, null, 0, TDeviceEmulationType.etStandard, DevicesViewModel.Instance, "");
            }
            catch (COMException)
            {
                DevicesViewModel.ServiceStopped();
            }
        }

        /// <summary>Unmounts every device that holds the selected image.</summary>
        public void UnmountImage()
        {
            ICItem image = SelectedImage;
            if (image != null)
                DevicesViewModel.Instance.UnmountImage(image.ImagePath);
        }

        #endregion

        #region Add, move, delete

        /// <summary>
        /// Adds image files to the folder shown (toRoot: to the catalog's root) under unique names; files already in
        /// the catalog and folders are skipped. Returns the items added.
        /// </summary>
        public List<ICItem> AddImages(StringCollection files, bool toRoot = false)
        {
            ICItem folder = toRoot ? _rootItem : (ICItem)ParentItemsModel;
            List<ICItem> added = new List<ICItem>();
            foreach (string file in files)
            {
                if (!File.Exists(file) || Find(_rootItem, i => string.Equals(i.ImagePath, file, StringComparison.OrdinalIgnoreCase)) != null)
                    continue;
                added.Add(AddItem(folder, file, Path.GetFileNameWithoutExtension(file)));
            }
            Catalog.CommitChanges();
            InitFilteredImageCollection();
            return added;
        }

        /// <summary>Adds one image (no path: a folder) to a catalog folder under a name made unique in that folder.</summary>
        public ICItem AddItem(ICItem folder, string imagePath, string name)
        {
            string uniqueName;
            folder.Folder.GetUniqueName(name, out uniqueName);
            ITreeItem treeItem = null;
            Catalog.AddItem(folder.Folder, ref treeItem);
            IImageInfo info;
            treeItem.GetImageInfo(out info);
            info.Path = imagePath;
            treeItem.Name = uniqueName;
            ICItem item = new ICItem(treeItem, folder);
            if (item.IsTreeItem)
                item.Folder = (ITreeItems)treeItem;
            folder.ListChildren.Add(item);
            return item;
        }

        /// <summary>The Ctrl+I and context-menu form: asks for the image files.</summary>
        public void AddImagesIC()
        {
            Microsoft.Win32.OpenFileDialog dialog = new Microsoft.Win32.OpenFileDialog { Multiselect = true };
            BaseApp.bFileDialogOpened = true;
            bool? result = dialog.ShowDialog(BaseApp.m_MainWnd);
            BaseApp.bFileDialogOpened = false;
            if (result == true)
            {
                StringCollection files = new StringCollection();
                files.AddRange(dialog.FileNames);
                AddImages(files);
            }
        }

        /// <summary>Adds one image under the name and in the catalog folder the add-to-catalog dialog asks for.</summary>
        public void AddToCatalog()
        {
            Microsoft.Win32.OpenFileDialog files = new Microsoft.Win32.OpenFileDialog();
            if (files.ShowDialog(BaseApp.m_MainWnd) != true) return;
            AddToICDialog dialog = new AddToICDialog(BaseApp.m_MainWnd);
            dialog.NameInIC = Path.GetFileNameWithoutExtension(files.FileName);
            dialog.ShowDialog();
            if (dialog.WindowResult == MessageBoxResult.OK)
                AddToCatalog(files.FileName, dialog.selectedICFolder, dialog.NameInIC);
            // Folders renamed or deleted in the dialog's folder chooser show at once.
            LoadImageCatalog();
        }

        /// <summary>Adds the image into the folder the dialog chose; a folder without its catalog item is made in the root.</summary>
        public void AddToCatalog(string imagePath, ICFolderItem folderItem, string name)
        {
            ICItem folder = folderItem.treeItem == null ? AddItem(_rootItem, null, folderItem.Name)
                : Find(_rootItem, i => i.IsTreeItem && i.TreeItem == folderItem.treeItem) ?? _rootItem;
            AddItem(folder, imagePath, name);
            Catalog.CommitChanges();
        }

        /// <summary>Moves items into a catalog folder (AddItem with the item moves it), each under a name unique there.</summary>
        public void MoveItem(List<ItemModel> items, ICItem target)
        {
            foreach (ICItem item in items.OfType<ICItem>().Where(i => i.Parent != target && i != target))
            {
                string uniqueName;
                target.Folder.GetUniqueName(item.Name, out uniqueName);
                ITreeItem treeItem = item.TreeItem;
                Catalog.AddItem(target.Folder, ref treeItem);
                treeItem.Name = uniqueName;
                item.Name = uniqueName;
                item.Parent.ListChildren.Remove(item);
                item.Parent.Children.Remove(item);
                item.Parent = target;
                target.ListChildren.Add(item);
                if (item.IsTreeItem)
                    target.Children.Add(item);
                SelectedItems.Remove(item);
            }
            Catalog.CommitChanges();
            InitFilteredImageCollection();
        }

        /// <summary>Asks how to delete the selected items (from the catalog, or also from the disk) and deletes them.</summary>
        public void DeleteSelected()
        {
            List<ICItem> items = SelectedItems.OfType<ICItem>().ToList();
            if (items.Count == 0) return;
            RemoveResult result = DeleteImageDialog.Show(BaseApp.m_MainWnd, items.Count == 1 ? items[0].Name : items.Count.ToString(), items.Any(i => i.IsImage));
            if (result != RemoveResult.None)
                RemoveItems(items, result == RemoveResult.DeleteFromPCAndRemove);
        }

        /// <summary>Deletes items from the catalog; deleteFiles also deletes the image files.</summary>
        public void RemoveItems(List<ICItem> items, bool deleteFiles)
        {
            foreach (ICItem item in items)
            {
                Catalog.DeleteTreeItem(item.TreeItem, deleteFiles ? 1 : 0);
                item.Parent.ListChildren.Remove(item);
                item.Parent.Children.Remove(item);
                SelectedItems.Remove(item);
            }
            Catalog.CommitChanges();
        }

        #endregion

        #region Image dialogs

        public void ShowImageInfo()
        {
            new ImageInfoDialog { Owner = BaseApp.m_MainWnd, DataContext = new ImageInfoModel(SelectedImage) }.ShowDialog();
        }

        public void ShowBoxArt()
        {
            new AddChangeGameSpaceBoxArt(SelectedImage) { Owner = BaseApp.m_MainWnd }.ShowDialog();
        }

        /// <summary>The image's default mount options; the dialog saves them to the image info and commits the catalog.</summary>
        public void ShowImageProperties()
        {
            new ImagePropertiesDialog(SelectedImage) { Owner = BaseApp.m_MainWnd }.ShowDialog();
        }

        #endregion

        protected override IComparable SortKey(ItemModel item, SortBy sortBy)
        {
            ICItem image = item as ICItem;
            switch (sortBy)
            {
                case SortBy.Size: return image?.SizeInBytes ?? 0;
                case SortBy.Format: return image?.Format ?? "";
                case SortBy.Path: return image?.ImagePath ?? "";
                default: return item.Name ?? "";
            }
        }
    }
}
