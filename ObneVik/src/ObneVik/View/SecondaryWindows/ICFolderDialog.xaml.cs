/*
 * Shows the image catalog's folder tree so the user can pick a folder path, and lets them rename
 * or delete folders in place. The constructor builds a root node with a null catalog item, then
 * AddFolders adds catalog folders under it recursively. Selecting a node writes into tbICFolder
 * the header names from the top node down, joined with backslashes; OK or Enter copies that text
 * into FolderPath and closes. F2 or the rename button starts an edit (editingItem plus
 * bIsEditing); EndRename finishes it on Enter, on a selection change or on a click elsewhere. The
 * root cannot be renamed or deleted, because its node has no catalog item.
 */
using JalraLia.NET.Common.Localization;
using JalraLia.NET.Common.Utils;
using ObneVik.View.Controls;
using JalraLia.NET.Common.View.SecondaryWindows.Base;
using JalraLia.NET.Common.View.SecondaryWindows.DTMessageBox;
using DotNetCommon.Utils;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using KeyEventArgs = System.Windows.Input.KeyEventArgs;
using ObneVik.Utils;

namespace ObneVik.View.SecondaryWindows
{
    public partial class ICFolderDialog : BaseSecondaryWindow
    {
        #region Private backing fields
        /// <summary>
        /// Backing field for FolderPath; it is only set through the property, so the text box stays
        /// in step with it.
        /// </summary>
        private string _folderPath;
        #endregion

        #region Properties
        #region Public
        /// <summary>
        /// The caller reads this after the dialog closes with OK; it holds whatever the text box
        /// showed at that moment.
        /// </summary>
        public string FolderPath
        {
            get { return _folderPath; }
            set
            {
                // Assigning the same value again skips the text box update.
                if (_folderPath == value)
                    return;

                _folderPath = value;
                tbICFolder.Text = _folderPath;
            }
        }
        #endregion
        #endregion

        #region CTR
        public ICFolderDialog()
        {
            InitializeComponent();
            PreviewKeyDown += Window_KeyDown;
            // Until something is selected, the text box holds the root's display name, so an
            // immediate OK returns that name.
            tbICFolder.Text = DTLocalization.GetString(5073);

            //добавление корневой папки ИК
            EngineLib.ITreeItems root;
            // The catalog root's folders are listed under the root node below.
            EngineHelper.DaemonEngine.GetImageCatalog().GetRootFolder(out root);

            // The null treeItem marks this node as the root, and the rename, delete and EndRename
            // paths all test for it.
            ICFolderItem folderData = new ICFolderItem()
            {
                Name = DTLocalization.GetString(5073),
                treeItem = null
            };
            TreeViewItem rootFolder = new TreeViewItem();

            // Header layout is an image at index 0 and an EditableTextBlock at index 1; the path
            // builders and EndRename read Children[1], so AddFolders must keep the same order.
            StackPanel holder = new StackPanel();
            holder.Orientation = Orientation.Horizontal;
            System.Windows.Controls.Image icon = new System.Windows.Controls.Image();
            icon.Source = System.Windows.Application.Current.TryFindResource("ICRoot") as System.Windows.Media.ImageSource;
            holder.Children.Add(icon);
            EditableTextBlock nameTB = new EditableTextBlock();
            nameTB.Text = folderData.Name;
            holder.Children.Add(nameTB);

            rootFolder.Tag = folderData;
            rootFolder.IsExpanded = true;
            rootFolder.Header = holder;

            ICTree.Items.Add(rootFolder);
            AddFolders(rootFolder, root);
            // Focus goes to the root node so keyboard input reaches the tree straight away.
            rootFolder.Focus();
        }

        /// <summary>Lists the catalog's folders (items without an image file) under the node, with the root's header layout.</summary>
        private void AddFolders(TreeViewItem node, EngineLib.ITreeItems folder)
        {
            int count;
            folder.Count(out count);
            for (int i = 0; i < count; i++)
            {
                EngineLib.ITreeItem item;
                folder.GetItem(i, out item);
                EngineLib.IImageInfo info;
                item.GetImageInfo(out info);
                // Entries with an image path, or entries that cannot hold children, are skipped; a
                // null image info still counts as a folder when the item is an ITreeItems.
                if (!string.IsNullOrEmpty(info?.Path) || !(item is EngineLib.ITreeItems))
                    continue;
                StackPanel holder = new StackPanel { Orientation = Orientation.Horizontal };
                holder.Children.Add(new System.Windows.Controls.Image());
                holder.Children.Add(new EditableTextBlock { Text = item.Name });
                // Each child's Tag keeps the catalog item so it can be renamed or deleted later.
                TreeViewItem child = new TreeViewItem { Header = holder, Tag = new ICFolderItem { Name = item.Name, treeItem = item } };
                node.Items.Add(child);
                // Recursion goes down the catalog one level per call until a folder has no
                // subfolders.
                AddFolders(child, (EngineLib.ITreeItems)item);
            }
        }
        #endregion

        #region Event handlers
        protected override void OkButton_Click(object sender, RoutedEventArgs e)
        {
            this.FolderPath = tbICFolder.Text;
            this.WindowResult = MessageBoxResult.OK;
            Close();
        }
        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            this.WindowResult = MessageBoxResult.Cancel;
            Close();
        }
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // While a rename is open, Enter commits the name instead of closing the dialog.
                if (!bIsEditing)
                {
                    e.Handled = true;
                    this.WindowResult = MessageBoxResult.OK;
                    this.FolderPath = tbICFolder.Text;
                    Close();
                }
                else
                {
                    EndRename();
                    e.Handled = true;
                }
            }
        }
        #region Tree handlers
        private void ICTree_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<Object> e)
        {
            // Moving the selection commits any open rename first, so the path below uses the new
            // name.
            if (bIsEditing)
            {
                EndRename();
            }

            TreeViewItem _item = e.NewValue as TreeViewItem;
            if (_item == null)
                return;

            // Every node built here carries an ICFolderItem Tag, so the cast holds for any tree
            // node.
            selectedItem = (ICFolderItem)_item.Tag;
            if (selectedItem.treeItem == null)
            {
                // The root has no catalog item, so renaming is switched off while it is selected.
                RenameBtn.IsEnabled = false;
            }
            else
            {
                RenameBtn.IsEnabled = true;
            }

            tbICFolder.Text = selectedItem.Name;
            // The path is built bottom-up by prepending each parent's name: with the root named
            // "Root", folder "A" and selected "B", the text goes "B", then "A\B", then "Root\A\B".
            while (_item.Parent is TreeViewItem)
            {
                _item = _item.Parent as TreeViewItem;
                tbICFolder.Text = tbICFolder.Text.Insert(0, String.Concat((((_item.Header as StackPanel).Children[1]) as EditableTextBlock).Text, "\\"));
            }
        }
        private void ICTree_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == Key.F2 && e.OriginalSource is TreeViewItem)
            {
                Rename(e.OriginalSource as TreeViewItem);
            }
            if (e.Key == Key.Delete)
            {
                TreeViewItem _item = e.OriginalSource as TreeViewItem;
                // Delete is ignored unless the event came from a node with a catalog item, which
                // rules out the root.
                EngineLib.ITreeItem _treeItem = _item == null ? null : ((ICFolderItem)_item.Tag).treeItem;

                if ((_item == null) || (_treeItem == null))
                    return;

                // The folder is removed only after the user answers Yes.
                if (DTMessageBox.Show(DTLocalization.GetString(526), MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    Remove(_item);
                }
            }
        }
        #endregion
        #region Logic
        private void EndRename()
        {
            //1 get old element name

            EngineLib.ITreeItem _item = ((ICFolderItem)editingItem.Tag).treeItem;
            // The root has no catalog item, so an edit on it ends with nothing saved.
            if (_item == null)
                return;
            string itemName = (((editingItem.Header as StackPanel).Children[1]) as EditableTextBlock).Text;
            // A blank name is rejected and returns without clearing bIsEditing, so the editor
            // stays open for another try.
            if (itemName.Trim() == "")
            {
                DTMessageBox.Show(this, DTLocalization.GetString(5284), MessageBoxButton.OK, MessageBoxImage.Error, null);
                return;
            }

            if (!Validators.ValidateNameInIC(itemName))
            {
                DTMessageBox.Show(this, DTLocalization.GetString(524), MessageBoxButton.OK, MessageBoxImage.Error, null);
                return;
            }

            string newName = "";
            EngineLib.ITreeItems _tree;
            EngineHelper.DaemonEngine.GetImageCatalog().GetRootFolder(out _tree);
            EngineLib.ITreeItem _checkExistItem;
            // The name is looked up across the whole catalog from its root, not only among the
            // node's siblings.
            _tree.FindItem(itemName, EngineLib.FieldType.ftLinkName, out _checkExistItem);
            //if названия различаются (при условии, что такой существует в дереве) -> получить новое имя и назначить
            if (_checkExistItem != _item)
            {
                // If the lookup returns anything other than the item being edited, the name is
                // passed through GetUniqueName before it is used.
                _tree.GetUniqueName(itemName, out newName);
                itemName = newName;
            }

            (((editingItem.Header as StackPanel).Children[1]) as EditableTextBlock).Text = itemName;
            // The node's Tag is updated with the final name so later selections show it.
            ICFolderItem _folderItem = (ICFolderItem)editingItem.Tag;
            _folderItem.Name = itemName;
            editingItem.Tag = _folderItem;
            (((editingItem.Header as StackPanel).Children[1]) as EditableTextBlock).IsInEditMode = false;
            if (_item != null)
            {
                _item.Name = itemName;
                // The new name is written to the catalog item and committed right away.
                EngineHelper.DaemonEngine.GetImageCatalog().CommitChanges();
            }
            // The edit state is cleared before the node is focused and selected again.
            bIsEditing = false;
            editingItem.Focus();
            editingItem.IsSelected = true;
            tbICFolder.Text = itemName;
            // The path is rebuilt by walking a separate reference up to the top node, so after this
            // editingItem still points at the renamed item.
            TreeViewItem _node = editingItem;
            while (_node.Parent is TreeViewItem)
            {
                _node = _node.Parent as TreeViewItem;
                tbICFolder.Text = tbICFolder.Text.Insert(0, String.Concat((((_node.Header as StackPanel).Children[1]) as EditableTextBlock).Text, "\\"));
            }
        }
        /// <summary>
        /// The catalog item is deleted and committed first, and the node is then removed from its
        /// parent node; only non-root nodes reach here, so a TreeViewItem parent exists.
        /// </summary>
        private void Remove(TreeViewItem item)
        {
            EngineLib.ITreeItem _item = ((ICFolderItem)item.Tag).treeItem;
            EngineHelper.DaemonEngine.GetImageCatalog().DeleteTreeItem(_item, 0);
            EngineHelper.DaemonEngine.GetImageCatalog().CommitChanges();
            (item.Parent as TreeViewItem).Items.Remove(item);
        }
        private void Rename(TreeViewItem item)
        {
            // Only nodes with a catalog item can enter edit mode; for the root, nothing happens.
            if (((ICFolderItem)item.Tag).treeItem != null)
            {
                editingItem = item;
                (((editingItem.Header as StackPanel).Children[1]) as EditableTextBlock).IsInEditMode = true;
                bIsEditing = true;
            }
        }

        private void RenameBtn_Click(object sender, RoutedEventArgs e)
        {
            Rename(ICTree.SelectedItem as TreeViewItem);
        }

        #endregion

        #region Tree handlers 2

        private void ICTree_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // The click target is mapped to its enclosing tree node; clicks inside the node being
            // edited are left alone.
            TreeViewItem item = VisualTreeHelperExt.FindParent<TreeViewItem>(e.OriginalSource as DependencyObject, null);
            if (editingItem == item)
                return;
            // Clicking any other place commits an open rename.
            if ((editingItem != null) && bIsEditing)
            {
                EndRename();
            }

            // Turning the root's selection off and on again fires SelectedItemChanged even when
            // the root is already selected, so the text box is reset to the root name.
            if (item == ICTree.Items[0] as TreeViewItem)
            {
                item.IsSelected = false;
                item.IsSelected = true;
            }

        }

        #endregion
        #endregion

        #region Additional properties
        /// <summary>
        /// Set on each selection change; the rename button state and the path text are based on it.
        /// </summary>
        public ICFolderItem selectedItem;
        /// <summary>
        /// True only between Rename and a successful EndRename; editingItem names the node being
        /// edited.
        /// </summary>
        private bool bIsEditing = false;
        TreeViewItem editingItem;
        #endregion
    }
}
