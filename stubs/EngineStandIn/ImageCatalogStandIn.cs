// Stand-in for the native engine's image catalog and image information: a tree of folders and items kept in memory
// and written to catalog.xml under the state folder on CommitChanges (with each image's title, genre and box art); image
// information is read from the real file.
// The image search walks the real folders and adds what it finds to the catalog.
// Not the real engine.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using EngineLib;

namespace EngineStandIn
{
	public class ImageCatalogStandIn : IImageCatalog
	{
		private readonly string _file;
		private readonly List<IImageCatalogEvents> _handlers = new List<IImageCatalogEvents>();

		public ImageCatalogStandIn(string stateFolder)
		{
			_file = Path.Combine(stateFolder, "catalog.xml");
			Root = File.Exists(_file) ? CatalogItemStandIn.FromXml(XElement.Load(_file), null) : new CatalogItemStandIn(null);
		}

		public CatalogItemStandIn Root { get; private set; }

		public void GetRootFolder(out ITreeItems ppTreeItems) { ppTreeItems = Root; }

		public void DeleteTreeItem(ITreeItem pTreeItem, int bDeleteFiles)
		{
			var item = (CatalogItemStandIn)pTreeItem;
			if (item.Parent == null || !item.Parent.Children.Remove(item))
				throw Operation.Error(Operation.ErrorNotFound);
			if (bDeleteFiles != 0)
				foreach (var path in new[] { item }.Concat(item.Descendants()).Select(i => i.Info.Path).Where(File.Exists))
					foreach (var file in ImageFiles(path))
						File.Delete(file);
			_handlers.ForEach(h => h.OnItemDelete(item));
		}

		/// <summary>The image file, and for a descriptor (.mds) its data file .mdf and split parts .md0, .md1...</summary>
		private static IEnumerable<string> ImageFiles(string path)
		{
			yield return path;
			if (string.Equals(Path.GetExtension(path), ".mds", StringComparison.OrdinalIgnoreCase))
				foreach (var part in Directory.GetFiles(Path.GetDirectoryName(path), Path.GetFileNameWithoutExtension(path) + ".md*"))
					if (System.Text.RegularExpressions.Regex.IsMatch(Path.GetExtension(part), @"^\.md(f|\d+)$", System.Text.RegularExpressions.RegexOptions.IgnoreCase))
						yield return part;
		}

		public void CommitChanges() { Root.ToXml().Save(_file); }

		public void LoadImageCatalogFile(string bsFileName, int bForceReload) { Root = CatalogItemStandIn.FromXml(XElement.Load(bsFileName), null); }

		public void SaveImageCatalogFile(string bsFileName) { Root.ToXml().Save(bsFileName); }

		public void OnMountFile(string bsDeviceId, string bsFileName, int bAddToMountspace)
		{
			if (bAddToMountspace != 0 && Root.Find(bsFileName, FieldType.ftFileName) == null)
			{
				ITreeItem item = null;
				AddItem(Root, ref item);
				((CatalogItemStandIn)item).Info.Path = bsFileName;
				item.Name = Path.GetFileNameWithoutExtension(bsFileName);
			}
		}

		public void AddEventHandler(IImageCatalogEvents pEventHandler) { _handlers.Add(pEventHandler); }
		public void RemoveEventHandler(IImageCatalogEvents pEventHandler) { _handlers.Remove(pEventHandler); }

		public void AddItem(ref ITreeItem ppTreeItem) { AddItem(Root, ref ppTreeItem); }

		/// <summary>Adds a new item under pParent, or moves the item given there.</summary>
		public void AddItem(ITreeItems pParent, ref ITreeItem ppTreeItem)
		{
			var parent = (CatalogItemStandIn)pParent;
			var item = ppTreeItem as CatalogItemStandIn ?? new CatalogItemStandIn(parent);
			item.Parent?.Children.Remove(item);
			item.Parent = parent;
			parent.Children.Add(item);
			ppTreeItem = item;
			_handlers.ForEach(h => h.OnItemAdd(item));
		}

		public void RefreshValidation()
		{
			foreach (var item in Root.Descendants())
				item.Info.RefreshValidation(1);
		}

		public void SendInterprocessEvents(int bEnabled) { }
		public void EnableImageInfoFromNet(ref int pVal) { }
		public ISearchImagesParameters CreateSearchImagesParameters() { return new ParametersStandIn(); }

		/// <summary>
		/// Searches the folders asked (and their sub-folders when asked) for files with the extensions asked; each one
		/// found is counted and reported to the log handler, and one not in the catalog yet is added to its root under a
		/// unique name (the catalog's handlers get OnItemAdd). The catalog is committed at the end, also when canceled.
		/// </summary>
		public void FindImages(ISearchImagesParameters pSearchParams, int bAsynch)
		{
			var p = (ParametersStandIn)pSearchParams;
			p.FoundCount = 0;
			Operation.Run(p.LogHandler, bAsynch, string.Join("; ", p.Folders), report =>
			{
				if (p.Extensions.Count == 0)
					throw Operation.Error(Operation.ErrorInvalidParameter);
				var folders = p.Folders.Where(Directory.Exists).ToList();
				bool done = true;
				for (int i = 0; i < folders.Count && done; i++)
					done = Search(p, folders[i], 100.0 * i / folders.Count, 100.0 * (i + 1) / folders.Count, report);
				CommitChanges();
				return done ? Operation.Ok : Operation.EAbort;
			});
		}

		/// <summary>
		/// Searches one folder, its share of the progress split among its sub-folders; links are not followed, system
		/// folders only when asked, and a folder that cannot be read is passed over. False once the caller cancels.
		/// </summary>
		private bool Search(ParametersStandIn p, string folder, double from, double to, ProgressReport report)
		{
			string[] files, folders;
			var skipped = p.SearchSystemFolders != 0 ? FileAttributes.ReparsePoint : FileAttributes.ReparsePoint | FileAttributes.System;
			try
			{
				files = Directory.GetFiles(folder);
				folders = p.SearchSubFolders == 0 ? new string[0]
					: Directory.GetDirectories(folder).Where(f => (new DirectoryInfo(f).Attributes & skipped) == 0).ToArray();
			}
			catch (Exception e) when (e is UnauthorizedAccessException || e is IOException)
			{
				return report(to);
			}
			foreach (var file in files.Where(f => p.Extensions.Contains(Path.GetExtension(f).ToLowerInvariant())))
			{
				p.FoundCount++;
				p.LogHandler?.OnBurnMessage(file, TMediaProcessLogMessageType.lmtInformation);
				if (Root.Find(file, FieldType.ftFileName) != null)
					continue;
				var item = new CatalogItemStandIn(null);
				Root.GetUniqueName(Path.GetFileNameWithoutExtension(file), out var name);
				item.Name = name;
				item.Info.Path = file;
				item.Info.Validate();
				ITreeItem added = item;
				AddItem(Root, ref added);
			}
			for (int i = 0; i < folders.Length; i++)
				if (!Search(p, folders[i], from + (to - from) * i / folders.Length, from + (to - from) * (i + 1) / folders.Length, report))
					return false;
			return report(to);
		}
	}

	/// <summary>A catalog folder or image item: its children make it a folder.</summary>
	public class CatalogItemStandIn : ITreeItem, ITreeItems
	{
		public CatalogItemStandIn(CatalogItemStandIn parent)
		{
			Parent = parent;
		}

		public CatalogItemStandIn Parent { get; set; }
		public List<CatalogItemStandIn> Children { get; } = new List<CatalogItemStandIn>();
		public ImageInfoStandIn Info { get; } = new ImageInfoStandIn(null);
		public string Name { get; set; } = "";
		/// <summary>Fills the two unused slots before IsFavorite, as ImageInfoStandIn does for its own.</summary>
		public virtual void _VtblGap1_2() { }
		public int IsFavorite { get; set; }
		public string Guid { get; private set; } = System.Guid.NewGuid().ToString("B");

		public void GetImageInfo(out IImageInfo ppImageInfo) { ppImageInfo = Info; }
		public void Count(out int pnCount) { pnCount = Children.Count; }
		public void GetItem(int nIndex, out ITreeItem ppTreeItem) { ppTreeItem = Children[nIndex]; }

		/// <summary>The name itself when no child of this folder has it, otherwise the name with the first free " (n)".</summary>
		public void GetUniqueName(string bsName, out string pbsOutputName)
		{
			string name = bsName;
			for (int n = 2; Children.Any(c => string.Equals(c.Name, name, StringComparison.OrdinalIgnoreCase)); n++)
				name = bsName + " (" + n + ")";
			pbsOutputName = name;
		}

		public void FindItem(string bsField, FieldType ftType, out ITreeItem ppTreeItem) { ppTreeItem = Find(bsField, ftType); }

		public void FindItem(string bsField, FieldType ftType, bool bIgnoreCase, out ITreeItem ppTreeItem) { ppTreeItem = Find(bsField, ftType, bIgnoreCase); }

		public void CountItems(string bsPath, out int pnCount)
		{
			pnCount = Descendants().Count(i => string.Equals(i.Info.Path, bsPath, StringComparison.OrdinalIgnoreCase));
		}

		public CatalogItemStandIn Find(string field, FieldType type, bool ignoreCase = true)
		{
			var comparison = ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;
			return Descendants().FirstOrDefault(i => string.Equals(
				type == FieldType.ftFileName ? i.Info.Path : type == FieldType.ftLinkName ? i.Name : i.Guid, field, comparison));
		}

		public IEnumerable<CatalogItemStandIn> Descendants()
		{
			return Children.SelectMany(c => new[] { c }.Concat(c.Descendants()));
		}

		public XElement ToXml()
		{
			return new XElement("item", new XAttribute("name", Name), new XAttribute("guid", Guid), new XAttribute("favorite", IsFavorite),
				new XAttribute("path", Info.Path ?? ""), new XAttribute("device", Info.DefaultDevice ?? ""),
				new XAttribute("letter", Info.DefaultLetter ?? ""), new XAttribute("folder", Info.DefaultMountFolder ?? ""),
				new XAttribute("region", Info.DefaultDVDRegion), new XAttribute("burner", Info.IsVirtualBurner),
				new XElement("net", new XAttribute("fromNet", Info.FromNet), new XAttribute("title", Info.Name ?? ""),
					new XAttribute("description", Info.Description ?? ""), new XAttribute("genre", Info.Genre ?? ""), new XAttribute("url", Info.URL ?? ""),
					new XAttribute("small", Info.PictureSmall ?? ""), new XAttribute("big", Info.PictureBig ?? ""), new XAttribute("medium", Info.PictureMedium ?? ""),
					new XAttribute("position", (int)Info.ImagePositionType), new XAttribute("source", (int)Info.ImageSourceType)),
				Children.Select(c => c.ToXml()));
		}

		public static CatalogItemStandIn FromXml(XElement element, CatalogItemStandIn parent)
		{
			var item = new CatalogItemStandIn(parent)
			{
				Name = (string)element.Attribute("name"),
				Guid = (string)element.Attribute("guid"),
				IsFavorite = (int)element.Attribute("favorite"),
			};
			item.Info.Path = NullIfEmpty((string)element.Attribute("path"));
			item.Info.DefaultDevice = (string)element.Attribute("device");
			item.Info.DefaultLetter = (string)element.Attribute("letter");
			item.Info.DefaultMountFolder = NullIfEmpty((string)element.Attribute("folder"));
			item.Info.DefaultDVDRegion = (int)element.Attribute("region");
			item.Info.IsVirtualBurner = (bool)element.Attribute("burner");
			var net = element.Element("net");
			if (net != null)
				item.Info.SetImageInfo((int)net.Attribute("fromNet"), (string)net.Attribute("title"), (string)net.Attribute("description"),
					(string)net.Attribute("genre"), (string)net.Attribute("url"), (string)net.Attribute("small"), (string)net.Attribute("big"),
					(string)net.Attribute("medium"), (BoxArtImagePosition)(int)net.Attribute("position"), (BoxArtImageSource)(int)net.Attribute("source"));
			item.Children.AddRange(element.Elements("item").Select(e => FromXml(e, item)));
			return item;
		}

		private static string NullIfEmpty(string value)
		{
			return string.IsNullOrEmpty(value) ? null : value;
		}
	}

	/// <summary>Information about one image file, read from the file itself.</summary>
	public class ImageInfoStandIn : IImageInfo, IMediaInfo, INetImageInfo
	{
		private static readonly string[] AudioExtensions = { ".ape", ".flac", ".wav", ".cue" };
		private ImageValidation _validation;

		public ImageInfoStandIn(string path)
		{
			Path = path;
			Validate();
		}

		public string Path { get; set; }
		public long FileSize { get { return File.Exists(Path) ? new FileInfo(Path).Length : 0; } }
		public ImageValidation ImageValidation { get { return _validation; } }
		public bool IsVirtualBurner { get; set; }
		public string DefaultDevice { get; set; } = "";
		public string DefaultLetter { get; set; } = "";
		public string DefaultMountFolder { get; set; }
		public int DefaultDVDRegion { get; set; }

		/// <summary>Not existing, not an image format the engine reads, or valid.</summary>
		public void Validate()
		{
			if (string.IsNullOrEmpty(Path))
				_validation = ImageValidation.ivNotValidated;
			else if (Path.StartsWith(@"\\"))
				_validation = ImageValidation.ivNetImage;
			else if (!File.Exists(Path))
				_validation = ImageValidation.ivNotExist;
			else
				_validation = SupportedImagesStandIn.IsImageFile(Path) ? ImageValidation.ivValid : ImageValidation.ivNotValid;
		}

		public void RefreshValidation(int bForce) { Validate(); }
		public IMediaInfo GetMediaInfo() { return this; }
		public INetImageInfo GetNetImageInfo() { return this; }

		public bool IsAudio { get { return Path != null && AudioExtensions.Contains(System.IO.Path.GetExtension(Path).ToLowerInvariant()); } }
		public long SectorsCount { get { return FileSize / (IsAudio ? 2352 : 2048); } }
		public int GetTracksNum() { return FileSize > 0 ? 1 : 0; }
		public int GetSessionsNum() { return GetTracksNum(); }
		public long GetSize() { return FileSize; }
		public int GetAudioLen() { return IsAudio ? (int)Math.Min(int.MaxValue, SectorsCount) : 0; }

		public TTrackInfo GetTrack(int nTrackIdx, int bFull)
		{
			if (nTrackIdx < 0 || nTrackIdx >= GetTracksNum())
				throw Operation.Error(Operation.ErrorInvalidParameter);
			return new TTrackInfo { TrackIdx = nTrackIdx + 1, TrackType = IsAudio ? TTrackType.ttAudio : TTrackType.ttMode1, Size = FileSize, SectorsNum = (int)SectorsCount };
		}

		public string Name { get; private set; }
		public string Description { get; private set; }
		public string URL { get; private set; }
		public string Genre { get; private set; }
		public string PictureSmall { get; private set; }
		public string PictureMedium { get; private set; }
		public string PictureBig { get; private set; }
		/// <summary>Fills the unused slot before ImageSourceType: the compiler hides it, and Mono loads the type only when a public virtual method of its name is there.</summary>
		public virtual void _VtblGap1_1() { }
		public BoxArtImageSource ImageSourceType { get; private set; }
		public BoxArtImagePosition ImagePositionType { get; private set; }
		public int FromNet { get; private set; }

		public void SetImageInfo(int bFromNet, string bsName, string bsDescription, string bsGenre, string bsUrl, string bsPictureSmall,
			string bsPictureBig, string bsPictureMedium, BoxArtImagePosition position, BoxArtImageSource source)
		{
			FromNet = bFromNet;
			Name = bsName;
			Description = bsDescription;
			Genre = bsGenre;
			URL = bsUrl;
			PictureSmall = bsPictureSmall;
			PictureBig = bsPictureBig;
			PictureMedium = bsPictureMedium;
			ImagePositionType = position;
			ImageSourceType = source;
		}
	}
}
