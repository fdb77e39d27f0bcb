// Stand-in for the native engine's data-project file tree: folders and files in memory, a file's size read from its
// source file unless set. Not the real engine.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using EngineLib;

namespace EngineStandIn
{
	public class FilesTreeStandIn : ITree
	{
		private TreeNodeStandIn _bootImage;
		private TEmulationType _emulationType;
		private ushort _loadSegment = 0x7C0, _sectorsCount = 4;

		public NodeListStandIn Root { get; } = new NodeListStandIn(null);
		public string Label { get; set; } = "";

		public void GetRootNodeList(out INodeList ppNodeList) { ppNodeList = Root; }

		public void MoveNode(INode pSource, INodeList pDest)
		{
			var node = (TreeNodeStandIn)pSource;
			var dest = (NodeListStandIn)pDest;
			if (dest.Owner != null && (dest.Owner == node || dest.Owner.IsInside(node)))
				throw Operation.Error(Operation.ErrorInvalidParameter);
			node.Parent.Items.Remove(node);
			node.Parent = dest;
			dest.Items.Add(node);
		}

		public void DeleteNode(INode pNode)
		{
			var node = (TreeNodeStandIn)pNode;
			node.Parent.Items.Remove(node);
			if (_bootImage != null && (_bootImage == node || _bootImage.IsInside(node)))
				_bootImage = null;
		}

		public void DeleteAll()
		{
			Root.Items.Clear();
			_bootImage = null;
		}

		public void AddNodeAsFile(INodeList pNodeList, out INode ppNode) { ppNode = Add(pNodeList, ImageType.itFile); }
		public void AddNodeAsFolder(INodeList pNodeList, out INode ppNode) { ppNode = Add(pNodeList, ImageType.itFolder); }

		public TreeNodeStandIn Add(INodeList list, ImageType type)
		{
			var parent = (NodeListStandIn)list;
			var node = new TreeNodeStandIn(parent, type) { Tree = this };
			parent.Items.Add(node);
			return node;
		}

		/// <summary>Removes every imported node, and the folders left with nothing but imported nodes in them.</summary>
		public void DeleteAllImported() { Root.DeleteImported(); }

		public void SetBootImage(INode pNode) { _bootImage = (TreeNodeStandIn)pNode; }
		public void GetBootImage(out INode ppNode) { ppNode = _bootImage; }

		public void SetBootParameters(TEmulationType EmulationType, ushort wLoadSegment, ushort wSectorsCount)
		{
			_emulationType = EmulationType;
			_loadSegment = wLoadSegment;
			_sectorsCount = wSectorsCount;
		}

		public void GetBootParameters(out TEmulationType pEmulationType, out ushort pwLoadSegment, out ushort pwSectorsCount)
		{
			pEmulationType = _emulationType;
			pwLoadSegment = _loadSegment;
			pwSectorsCount = _sectorsCount;
		}

		public void SortTree() { Root.Sort(); }

		public bool IsBoot(TreeNodeStandIn node) { return node == _bootImage; }
	}

	public class NodeListStandIn : INodeList
	{
		public NodeListStandIn(TreeNodeStandIn owner) { Owner = owner; }

		public TreeNodeStandIn Owner { get; }
		public List<TreeNodeStandIn> Items { get; } = new List<TreeNodeStandIn>();

		public void Count(out int pnCount) { pnCount = Items.Count; }
		public void GetItem(int nIndex, out INode ppNode) { ppNode = Items[nIndex]; }

		public void FindNode(string bsNodeName, out INode ppNode)
		{
			ppNode = Items.FirstOrDefault(n => string.Equals(n.Name, bsNodeName, StringComparison.OrdinalIgnoreCase));
		}

		public void GetFullSize(out long pnSize, out long pnImportedSize, out uint pdwFilesCount, out uint pdwFoldersCount)
		{
			pnSize = pnImportedSize = 0;
			pdwFilesCount = pdwFoldersCount = 0;
			foreach (var node in Items)
			{
				long size, imported;
				node.GetSize(out size, out imported);
				pnSize += size;
				pnImportedSize += imported;
				if (node.Type == ImageType.itFile)
					pdwFilesCount++;
				else
				{
					uint files, folders;
					node.Children.GetFullSize(out size, out imported, out files, out folders);
					pdwFilesCount += files;
					pdwFoldersCount += folders + 1;
				}
			}
		}

		public IEnumerable<TreeNodeStandIn> Files()
		{
			return Items.SelectMany(n => n.Type == ImageType.itFile ? new[] { n } : n.Children.Files());
		}

		internal void DeleteImported()
		{
			foreach (var node in Items.ToList())
			{
				if (node.Type == ImageType.itFolder)
					node.Children.DeleteImported();
				if (node.Imported && (node.Type == ImageType.itFile || node.Children.Items.Count == 0))
					Items.Remove(node);
			}
		}

		internal void Sort()
		{
			Items.Sort((a, b) => a.Type != b.Type ? b.Type.CompareTo(a.Type) : string.Compare(a.Name, b.Name, StringComparison.OrdinalIgnoreCase));
			Items.ForEach(n => n.Children.Sort());
		}
	}

	public class TreeNodeStandIn : INode
	{
		private long? _size;

		public TreeNodeStandIn(NodeListStandIn parent, ImageType type)
		{
			Parent = parent;
			Type = type;
			Children = new NodeListStandIn(this);
		}

		public FilesTreeStandIn Tree { get; set; }
		public NodeListStandIn Parent { get; set; }
		public NodeListStandIn Children { get; }
		public string Name { get; set; } = "";
		public string source { get; set; }
		public long Size { set { _size = value; } }
		public ImageType Type { get; }
		public bool PickedUp { get; set; }
		public bool Burnt { get; set; }
		public bool Imported { get; set; }

		/// <summary>Relative path inside the tree, parts joined with '/'.</summary>
		public string TreePath { get { return Parent.Owner == null ? Name : Parent.Owner.TreePath + "/" + Name; } }

		public bool IsInside(TreeNodeStandIn folder)
		{
			return Parent.Owner != null && (Parent.Owner == folder || Parent.Owner.IsInside(folder));
		}

		public void GetSize(out long pnSize, out long pnImportedSize)
		{
			if (Type == ImageType.itFolder)
			{
				uint files, folders;
				Children.GetFullSize(out pnSize, out pnImportedSize, out files, out folders);
				return;
			}
			// An imported node's bytes count as imported size only.
			long bytes = _size ?? (File.Exists(source) ? new FileInfo(source).Length : 0);
			pnSize = Imported ? 0 : bytes;
			pnImportedSize = Imported ? bytes : 0;
		}

		public void GetParentNodeList(out INodeList ppNodeList) { ppNodeList = Parent; }
		public void GetNodeList(out INodeList ppNodeList) { ppNodeList = Children; }

		public void IsBoot(out int pbIsBoot)
		{
			pbIsBoot = Tree != null && Tree.IsBoot(this) ? 1 : 0;
		}
	}
}
