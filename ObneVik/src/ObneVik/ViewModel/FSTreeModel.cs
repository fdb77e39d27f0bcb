/*
 * Mirrors the engine's project tree (ITree) as a tree of FSItem view objects that a tree view
 * binds to, and changes engine state together with the matching items on most edits. A hidden root
 * item holds one visible top item that has no engine node, and most methods reach that top as
 * root.Children[0]. DisplayTree fills items from engine node lists, while CreateFolder, AddFiles,
 * Remove and MarkItemAsBoot call the engine and then update items; MoveNode, RemoveAll and the
 * sorts touch only items. Folder sizes are refreshed upward from a changed item, either re-read
 * from the engine or shifted by a byte delta. AddFiles may run on a worker thread and sends each
 * engine and item access through the main window's dispatcher.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Collections.Generic;
using System.Windows;
using System.IO;
using EngineLib;
using ObneVik.View;
using JalraLia.NET.Common.Utils.Clases;
using ObneVik.View.SecondaryWindows;
using ObneVik.Utils;
using System.Collections.ObjectModel;
using System.Windows.Forms;
using System.Linq;
using JalraLia.NET.Common.View.SecondaryWindows.WaitDialog;
using JalraLia.NET.Common.View.SecondaryWindows.DTMessageBox;

namespace ObneVik.ViewModel
{
    public class FSTreeModel : NotifyPropertyChangedObject
    {
        public Wrapper<FrameworkElement> OwnerControl;

        /// <summary>
        /// 2^32 bytes; AddFiles refuses a file strictly larger than this unless the file system is
        /// UDF, so a file of exactly 4294967296 bytes is still accepted.
        /// </summary>
        const long SIZE_4GB = 4294967296; /// 1024*1024*1024*4

        /// <summary>
        /// The hidden root is never shown; Root exposes its Children, which the constructor and
        /// ClearTree seed with one visible top item that has IsRoot set and no engine node.
        /// </summary>
        public FSTreeModel(EngineLib.ITree projectTree, Window ownerWindow, Wrapper<FrameworkElement> ownerControl)
        {
            root = new FSItem(ownerWindow, this);
            _projectTree = projectTree;
            _ownerWindow = ownerWindow;
            OwnerControl = ownerControl;


            root.Children.Add(new FSItem(_ownerWindow, this)
            {
                IsRoot = true,
                fsItem = null,
                FileName = this.NewLabel()
            });
        }

        /// <summary>
        /// Within this class the value is read only by the 4 GB check in AddFiles, so it has to be
        /// set before files are added for that check to match the target file system.
        /// </summary>
        public void SetFileSystem(DiskFileSystemType FSType)
        {
            m_CurrentFS = FSType;
        }

        /// <summary>
        /// Returns the largest own size among file nodes, recursing into folders and starting at
        /// the engine's root list when no list is passed. Imported nodes are skipped, and with them
        /// whole imported folders. Only the first size from GetSize counts, not the imported part,
        /// and an empty list gives 0.
        /// </summary>
        public long GetMaxFileSize(INodeList pNodeList = null)
        {
            long MaxFileSize = 0;

            INodeList NodeList = pNodeList;
            if (pNodeList == null)
            {
                _projectTree.GetRootNodeList(out NodeList);
            }

            int Count;
            NodeList.Count(out Count);
            for (int i = 0; i < Count; i++)
            {
                INode Node;
                NodeList.GetItem(i, out Node);
                ImageType type = Node.Type;
                if (!Node.Imported)
                {
                    if (type == ImageType.itFolder)
                    {
                        INodeList NodeListTemp;
                        Node.GetNodeList(out NodeListTemp);
                        MaxFileSize = Math.Max(MaxFileSize, GetMaxFileSize(NodeListTemp));
                    }
                    else
                    {
                        long TempFileSize;
                        long TempImportedFileSize;
                        if (!Node.Imported)
                        {
                            Node.GetSize(out TempFileSize, out TempImportedFileSize);
                            MaxFileSize = Math.Max(TempFileSize, MaxFileSize);
                        }
                    }
                }
            }
            return MaxFileSize;
        }

        /// <summary>
        /// Drops every item, the visible top included, and puts in a fresh top with a new date
        /// label; the engine tree and prevMarkedBootItem are not touched here.
        /// </summary>
        public void ClearTree()
        {
            this.root.Children.Clear();
            this.root.Children.Add(new FSItem(_ownerWindow, this)
            {
                IsRoot = true,
                fsItem = null,
                FileName = this.NewLabel()
            });
        }

        /// <summary>
        /// Uses the current culture's short date format, so the label text depends on the locale.
        /// </summary>
        public string NewLabel()
        {
            return "New " + DateTime.Now.ToShortDateString();
        }

        /// <summary>
        /// A null parent sorts from the visible top item; the ordering itself is done by FSItem.
        /// </summary>
        public void SortBySize(bool isDescending, FSItem parentItem = null)
        {
            if (parentItem == null)
            {
                parentItem = root.Children[0];
            }
            parentItem.SortBySize(isDescending);
        }
        public void SortByName(bool isDescending, FSItem parentItem = null)
        {
            if (parentItem == null)
            {
                parentItem = root.Children[0];
            }
            parentItem.SortByName(isDescending);
        }
        /// <summary>
        /// Adds bytes (negative to subtract) to item and each ancestor, refreshing the display
        /// string, and stops on reaching the visible top item, whose size is left unchanged.
        /// Example: moving a 100-byte file from A/B to C subtracts 100 from B, then from A, and
        /// adds 100 to C.
        /// </summary>
        private void FixParentSize(FSItem item, long bytes)
        {
            if (item == root.Children[0])
            {
                return;
            }

            item.SizeInBytes += bytes;
            item.Size = EngineHelper.GetFileSizeString(item.SizeInBytes);
            if (item.Parent != null)
            {
                FixParentSize(item.Parent, bytes);
            }
        }
        /// <summary>
        /// Moves an item between folders in the view tree only; no engine call is made here. Sizes
        /// are shifted by the item's byte count rather than read again from the engine.
        /// </summary>
        public void MoveNode(FSItem source, FSItem target)
        {
            FSItem item = source;
            // Parent must still point at the old folder here, so that folder's chain is reduced
            // before the item is re-parented.
            source.Parent.Children.Remove(source);
            FixParentSize(source.Parent, -source.SizeInBytes);

            item.Parent = target;
            item.IndentationLevel = target.IndentationLevel + 1;
            target.Children.Add(item);
            
            FixParentSize(target, source.SizeInBytes);
        }

        /// <summary>
        /// Builds view items for each node in nodeList under parent (the visible top when null) and
        /// recurses into every folder node. Folders are inserted at the front in the order met and
        /// files are appended, so within one call folders come before files. The size shown is own
        /// size plus imported size.
        /// </summary>
        public void DisplayTree(FSItem parent, INodeList nodeList)
        {
            if (parent == null)
            {
                parent = root.Children[0];
            }

            int count = 0;
            nodeList.Count(out count);

            int folderCount = 0;

            for (int i = 0; i < count; i++)
            {
                INode node;
                nodeList.GetItem(i, out node);

                bool isImported = false;
                bool isImportedFromImage = false;

                long size = 0;
                long importedSize = 0;
                node.GetSize(out size, out importedSize);
                int isMarkedAsBoot;
                node.IsBoot(out isMarkedAsBoot);

                // IsImportedFromImage follows node.Imported, while IsImported means burnt or
                // picked up; the two flags are set separately.
                if (node.Imported)
                {
                    isImportedFromImage = true;
                }

                if (node.Burnt || node.PickedUp)
                {
                    isImported = true;
                }

                if (node.Type == ImageType.itFolder)
                {
                    FSItem itemFolder = new FSItem(_ownerWindow, this)
                    {
                        isFolder = true,
                        fsItem = node,
                        IsImported = isImported,
                        IsImportedFromImage = isImportedFromImage,
                        FileName = node.Name,
                        bSelected = false,
                        IsMarked = false,
                        IsMarkedAsBoot = Convert.ToBoolean(isMarkedAsBoot),
                        IsExpanded = false,
                        IsEditing = false,
                        Parent = parent,
                        Size = EngineHelper.GetFileSizeString(importedSize + size),
                        SizeInBytes = importedSize + size,
                        IndentationLevel = parent.IndentationLevel + 1
                    };

                    // folderCount counts the folders placed in this call, keeping them in engine
                    // order ahead of any existing children and of the files.
                    parent.Children.Insert(folderCount, itemFolder);
                    folderCount++;

                    INodeList childNodeList;
                    node.GetNodeList(out childNodeList);
                    this.DisplayTree(itemFolder, childNodeList);
                }
                else
                {
                    FSItem item = new FSItem(_ownerWindow, this)
                    {
                        isFolder = false,
                        fsItem = node,
                        IsImported = isImported,
                        IsImportedFromImage = isImportedFromImage,
                        FileName = node.Name,
                        SourceFileName = node.source,
                        bSelected = false,
                        IsMarked = false,
                        IsMarkedAsBoot = Convert.ToBoolean(isMarkedAsBoot),
                        IsExpanded = false,
                        IsEditing = false,
                        Parent = parent,
                        Size = EngineHelper.GetFileSizeString(importedSize + size),
                        SizeInBytes = importedSize + size,
                        IndentationLevel = parent.IndentationLevel + 1
                    };
                    // Only file items are remembered as the boot item; if several are marked, the
                    // last one read is kept, and MarkItemAsBoot toggles against it.
                    if (Convert.ToBoolean(isMarkedAsBoot))
                    {
                        prevMarkedBootItem = item;
                    }

                    parent.Children.Add(item);
                }
            }
        }

        /// <summary>
        /// Trace: with nothing set, clicking A sends A to the engine and marks it. Clicking A again
        /// sends null and flips A off. A third click sets it again, and clicking B then unmarks A
        /// and marks B.
        /// </summary>
        public void MarkItemAsBoot(FSItem item)
        {
            // Clicking the boot item again clears the boot image in the engine too, as the UI shows it.
            _projectTree.SetBootImage(prevMarkedBootItem == item && item.IsMarkedAsBoot ? null : item.fsItem);

            if (prevMarkedBootItem != null)
            {
                // For the same item the flag is flipped, matching the null or node sent to the
                // engine above.
                if (prevMarkedBootItem == item)
                {
                    item.IsMarkedAsBoot = !item.IsMarkedAsBoot;
                }
                else
                {
                    prevMarkedBootItem.IsMarkedAsBoot = false;
                }
            }

            if (prevMarkedBootItem != item)
            {
                item.IsMarkedAsBoot = true;
            }

            prevMarkedBootItem = item;
        }

        /// <summary>
        /// Used by TreeView to get children.
        /// Basically get list of children for the TreeView.
        /// </summary>
        /// <param name="parent"></param>
        /// <returns></returns>
        public IEnumerable GetChildren(object parent)
        {
            // A null parent means the tree view's top level, answered with the hidden root's
            // children, that is, the visible top item.
            if (parent == null)
            {
                parent = this.root;
            }

            // parent has to be an FSItem; for any other object the cast gives null and the
            // property access throws.
            return (parent as FSItem).Children;
        }

        /// <summary>
        /// Used by TreeView to know if a given item has children, 
        /// to indicate the expandable node sign.
        /// </summary>
        public bool HasChildren(object parent)
        {
            // Unlike GetChildren there is no null fallback here, so parent has to be an FSItem.
            return (parent as FSItem).Children.Count > 0;
        }

        #region Properties

        /// <summary>
        /// This is the collection the tree view binds at top level: the hidden root's own children,
        /// not a copy.
        /// </summary>
        public ObservableCollection<FSItem> Root
        {
            get
            {
                return this.root.Children;
            }
        }      

        /// <summary>
        /// Finds the engine list that new nodes go into for item. That is a folder's own child
        /// list, or the tree's root list for the visible top, which has no engine node. For a file
        /// it is the list holding the file, and item is moved to the file's parent so callers add
        /// next to it; callers see this through the ref.
        /// </summary>
        private INodeList GetEngineNodeList(ref FSItem item)
        {
            INodeList nodeList = null;

            if (item.fsItem != null)
            {
                if (item.fsItem.Type == ImageType.itFolder)
                {
                    item.fsItem.GetNodeList(out nodeList);
                }
                else
                {
                    item.fsItem.GetParentNodeList(out nodeList);
                    item = item.Parent;
                }
            }
            else
            {
                _projectTree.GetRootNodeList(out nodeList);
            }
            return nodeList;
        }

        #endregion
        /// <summary>
        /// Creates an engine folder node and its view item at the top of the target's children;
        /// when item is a file, the folder lands in that file's folder because of
        /// GetEngineNodeList. The name is first passed through EngineHelper.GetUniqueFolderName
        /// against that engine list, and the new item starts with an empty size string and 0 bytes.
        /// </summary>
        public FSItem CreateFolder(FSItem item, string folderName)
        {
            INodeList pNodeList = GetEngineNodeList(ref item);

            folderName = EngineHelper.GetUniqueFolderName(pNodeList, folderName);
            INode pNode;
            _projectTree.AddNodeAsFolder(pNodeList, out pNode);
            pNode.Name = folderName;

            FSItem newItem = new FSItem(_ownerWindow, this)
            {
                isFolder = true,
                fsItem = pNode,
                IsImported = false,
                FileName = pNode.Name,
                bSelected = false,
                IsMarked = false,
                IsExpanded = false,
                IsEditing = false,
                Parent = item,
                Size = "",
                SizeInBytes = 0,
                IndentationLevel = item.IndentationLevel + 1
            };

            item.Children.Insert(0, newItem);
            return newItem;
        }

        #region Delete func

        /// <summary>
        /// Deletes the engine node first, then the view item, and re-reads sizes from the engine
        /// for the old parent and its ancestors; the visible top item is ignored.
        /// </summary>
        public void Remove(FSItem item)
        {
            if (!item.IsRoot)
            {
                _projectTree.DeleteNode(item.fsItem);
                FSItem parent = item.Parent;
                parent.Children.Remove(item);
                UpdateSizes(parent);
            }
        }

        /// <summary>
        /// Clears only the view items under the visible top; no engine call is made here.
        /// </summary>
        public void RemoveAll()
        {
            root.Children[0].Children.Clear();
        }

        #endregion
        /// <summary>
        /// Runs d on the main window's thread, either through its Dispatcher or directly when
        /// already there. Dispatcher.Invoke waits for d to finish, so values written inside the
        /// delegate are ready when this returns, which AddFiles and UpdateSizes depend on.
        /// </summary>
        void ExecuteInProperThread(MethodInvoker d, bool fromThread)
        {
            // The data wizard adds its files on a worker thread without the flag: the tree's items and the replace
            // prompt still go to the window's thread.
            if (fromThread || !BaseApp.m_MainWnd.Dispatcher.CheckAccess())
            {
                BaseApp.m_MainWnd.Dispatcher.Invoke(d);
            }
            else
            {
                d.Invoke();
            }
        }
        #region Add Files func
        /// <summary>
        /// Adds each path to the engine and the view under parentItem, recursing into folders.
        /// replaceAction is shared by ref with the caller and every nested call, so an "all" answer
        /// or None from the prompt holds for the rest of the run. Sizes are re-read from the engine
        /// once at the end, but a pending cancel returns before that.
        /// </summary>
        public void AddFiles(FSItem parentItem, StringCollection fileNames, ref AddReplaceResult replaceAction, bool fromThread = false)
        {
           
            foreach (string fileName in fileNames)
            {
                // Checked before each path and before each recursion, so a cancel stops at the
                // next path without refreshing sizes.
                if (WaitDialog.CancelationPending)
                {
                    return;
                }

                INodeList nodeList = null;

                // This can move parentItem to a file's parent (see GetEngineNodeList); the
                // captured variable keeps that change for the rest of this call, including the
                // final UpdateSizes.
                ExecuteInProperThread(() =>
                {
                    nodeList = GetEngineNodeList(ref parentItem);
                }, fromThread);

                try
                {
                    FileInfo file = new FileInfo(fileName);

                    INode pNewNode = null;

                    if ((file.Attributes & FileAttributes.Directory) != 0)
                    {
                        string folderName = file.Name;
                        // An empty Name falls back to the full path, cut at the first occurrence
                        // of each forbidden character in turn. Trace for the path D:\: the
                        // backslash cut gives D:, and the colon cut then gives D.
                        if (file.Name == "")
                        {
                            folderName = fileName;

                            string namePatern = "/\\:*?\"<>|";
                            for (int i = 0; i < namePatern.Length; i++)
                            {
                                int dashIndex = folderName.IndexOf(namePatern.ElementAt(i));
                                if (dashIndex >= 0)
                                {
                                    folderName = folderName.Remove(dashIndex);
                                }
                            }
                        }

                        // An existing child with exactly the same name is reused, so the
                        // directory's contents merge into it instead of creating a second folder.
                        FSItem childFolder = parentItem.Children.FirstOrDefault(item => item.FileName == folderName);

                        if (childFolder == null)
                        {
                            ExecuteInProperThread(() =>
                            {
                                childFolder = CreateFolder(parentItem, folderName);
                            }, fromThread);
                        }

                        // Subdirectories are listed before files, and each becomes a path for the
                        // recursive call.
                        DirectoryInfo dir = new DirectoryInfo(fileName);
                        StringCollection temp = new StringCollection();
                        try
                        {
                            foreach (var item in dir.GetDirectories())
                            {
                                temp.Add(item.FullName);
                            }
                            foreach (var item in dir.GetFiles())
                            {
                                temp.Add(item.FullName);
                            }
                        }
                        catch (Exception ex)
                        {
                            // If listing fails, the error is shown and this path is skipped; a
                            // folder created above stays, empty.
                            ExecuteInProperThread(() =>
                            {
                                DTMessageBox.Show(_ownerWindow, ex.Message,
                                    MessageBoxButton.OK, MessageBoxImage.Error);
                            }, fromThread);
                            continue;
                        }


                        if (!WaitDialog.CancelationPending)
                        {
                            AddFiles(childFolder, temp, ref replaceAction, fromThread);
                        }
                    }
                    else
                    {
                        INode tempNode = null;

                        // fileSize is taken from disk before any prompt, and the 4 GB check below
                        // uses it.
                        long fileSize = file.Length;
                        ExecuteInProperThread(() =>
                        {
                            // The name clash is looked up in the engine list by the file's own
                            // name.
                            nodeList.FindNode(file.Name, out tempNode);
                        }, fromThread);
                        if (tempNode != null)
                        {
                            AddReplaceResult tempResult = AddReplaceResult.NotDefined;

                            // The prompt appears only while no ReplaceAll, LeaveAll or None is
                            // stored; its answer is then kept for later clashes.
                            if (replaceAction != AddReplaceResult.ReplaceAll &&
                                replaceAction != AddReplaceResult.LeaveAll &&
                                replaceAction != AddReplaceResult.None)
                            {
                                string bsFileName = "'" + file.Name + "'";
                                ExecuteInProperThread(() =>
                                {
                                    tempResult = AddReplaceDialog.Show(_ownerWindow, bsFileName, false);
                                }, fromThread);
                                replaceAction = tempResult;
                            }
                            

                            // None ends this call's loop. Because it stays in replaceAction, the
                            // next clash in a caller or nested call ends that loop too, while
                            // paths without a clash are still added. Sizes are still refreshed
                            // after the break.
                            if (replaceAction == AddReplaceResult.None)
                            {
                                break;
                            }
                            else if (replaceAction == AddReplaceResult.Leave ||
                                replaceAction == AddReplaceResult.LeaveAll || 
                                replaceAction == AddReplaceResult.NotDefined)
                            {
                                // Leave, LeaveAll and NotDefined keep the existing node and skip
                                // this file.
                                ExecuteInProperThread(() =>
                                {
                                    pNewNode = tempNode;

                                    long importedSize, size;
                                    pNewNode.GetSize(out size, out importedSize);
                                    fileSize = size + importedSize;
                                }, fromThread);
                                continue;
                            }
                            else
                            {
                                // For a replace, the view item bound to the old node is removed
                                // and the engine node deleted; the file is then added below as if
                                // new.
                                foreach (FSItem itemTemp in parentItem.Children)
                                {
                                    if (itemTemp.fsItem == tempNode)
                                    {
                                        ExecuteInProperThread(() =>
                                        {
                                            parentItem.Children.Remove(itemTemp);
                                        }, fromThread);
                                        break;
                                    }
                                }
                                ExecuteInProperThread(() =>
                                {
                                    _projectTree.DeleteNode(tempNode);
                                }, fromThread);                                
                            }
                        }

                        if (pNewNode == null)
                        {
                            ExecuteInProperThread(() =>
                            {
                            // Files over 2^32 bytes are refused unless the file system is UDF; the
                            // return leaves only this delegate, so the loop goes on with the next
                            // path.
                            if ((fileSize > SIZE_4GB) && (m_CurrentFS != DiskFileSystemType.fsUDF))
                            {
                                DTMessageBox.Show(_ownerWindow, Localization.GetString("components[@id='file.is.too.big'].[_]"),
                                    MessageBoxButton.OK, MessageBoxImage.Error);
                                return;
                            }
                            // The engine node gets its name, source path and size before the view
                            // item is built from it.
                            _projectTree.AddNodeAsFile(nodeList, out pNewNode);
                            pNewNode.Name = file.Name;
                            pNewNode.source = fileName;
                            pNewNode.Size = fileSize;
                            parentItem.Children.Add(new FSItem(_ownerWindow, this)
                            {
                                isFolder = false,
                                fsItem = pNewNode,
                                IsImported = false,
                                FileName = pNewNode.Name,
                                SourceFileName = fileName,
                                IsEditing = false,
                                Parent = parentItem,
                                Size = EngineHelper.GetFileSizeString(fileSize),
                                SizeInBytes = fileSize,
                                IndentationLevel = parentItem.IndentationLevel + 1
                            });
                            }, fromThread);

                        }
                    }
                }
                catch (Exception ex)
                {
                    // A failure for one path is shown, and the loop moves on to the next path.
                    ExecuteInProperThread(() =>
                    {
                        DTMessageBox.Show(_ownerWindow, ex.Message,
                            MessageBoxButton.OK, MessageBoxImage.Error);
                    }, fromThread);
                }
            }
            // parentItem here may be a file's parent if a file was passed as the target.
            UpdateSizes(parentItem, fromThread);
        }
        /// <summary>
        /// Walks from item up through its ancestors, re-reading each size from the engine as own
        /// plus imported bytes. It stops at the first item with no engine node, the visible top,
        /// which is not updated. item advances inside the delegate, which works because the
        /// dispatcher call waits. ProjectSize's change is raised afterwards.
        /// </summary>
        private void UpdateSizes(FSItem item, bool fromThread = false)
        {
            while (item.fsItem != null)
            {
                long Size = 0;
                long ImportedSize = 0;

                ExecuteInProperThread(() =>
                {
                    item.fsItem.GetSize(out Size, out ImportedSize);
                    long totalSize = Size + ImportedSize;
                    item.Size = EngineHelper.GetFileSizeString(totalSize);
                    item.SizeInBytes = totalSize;
                    item = item.Parent;
                }, fromThread);
            }
            OnPropertyChanged("ProjectSize");
        }
        #endregion

        /// <summary>
        /// With bOnlyVisible, each item is listed before its children and only expanded items are
        /// descended into, as a tree view shows them; otherwise every item is listed after its
        /// children. The starting item itself is not added.
        /// </summary>
        void FillItemsList(List<FSItem> allItems, FSItem item, bool bOnlyVisible)
        {
            foreach (FSItem innerItem in item.Children)
            {
                if (bOnlyVisible)
                {
                    allItems.Add(innerItem);
                }

                if (!bOnlyVisible || innerItem.IsExpanded)
                {
                    FillItemsList(allItems, innerItem, bOnlyVisible);
                }

                if (!bOnlyVisible)
                {
                    allItems.Add(innerItem);
                }
            }
        }

        /// <summary>
        /// Starts from the hidden root, so the visible top is the first entry in visible order and
        /// the last otherwise. The list is built when enumeration begins, so changes made while
        /// yielding do not alter what is returned.
        /// </summary>
        public IEnumerable<FSItem> GetAllItems(bool bOnlyVisible = true)
        {
            List<FSItem> allItems = new List<FSItem>();

            FillItemsList(allItems, this.root, bOnlyVisible);

            foreach (FSItem item in allItems)
            {
                yield return item;
            }
        }

        /// <summary>
        /// Asked of the engine on every read; returns only the first size from GetFullSize, without
        /// the imported size that item sizes include.
        /// </summary>
        public long ProjectSize
        {
            get
            {
                INodeList listNodes;
                _projectTree.GetRootNodeList(out listNodes);
                long size;
                long Importedsize;
                uint pLinkCount, pCount;
                listNodes.GetFullSize(out size, out Importedsize, out pLinkCount, out pCount);
                return size;
            }
        }

        /// <summary>
        /// Passed to every new FSItem and used as the owner of dialogs.
        /// </summary>
        Window _ownerWindow;

        EngineLib.DiskFileSystemType m_CurrentFS;
        FSItem root;
        ITree _projectTree;
        /// <summary>
        /// The file item last marked as boot, set by DisplayTree and MarkItemAsBoot.
        /// </summary>
        FSItem prevMarkedBootItem;
    }
}
