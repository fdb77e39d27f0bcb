/*
 * Wraps an engine catalog item for the catalog lists. The constructor reads the item's name and
 * image path and decides whether it is a folder. Images then pull their title, genre and box art
 * through RefreshNetInfo, and mount state is read from the bus service's devices. Format, size and
 * the medium icon are computed on each read, from the file system or from the stored Base64
 * picture. Static helpers map box art positions to WPF stretch modes and convert images to PNG
 * Base64 text and back.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using DotNetCommon;
using ElriNex;
using EngineLib;
using ObneVik.Utils;
using ObneVik.ViewModel.ImageCatalog.Base;

namespace ObneVik.ViewModel.ImageCatalog.Items
{
    /// <summary>
    /// An image or a folder of the engine's image catalog. A folder's engine item is also an ITreeItems, and has no image file.
    /// </summary>
    public class ICItem : ItemModel
    {
        private bool _isMounted;
        private string _pictureMedium = "";

        public ICItem(ITreeItem treeItem, ICItem parent)
        {
            TreeItem = treeItem;
            Parent = parent;
            itemType = ItemType.IC;
            // The catalog root has no engine item, so it keeps the empty name and path and is not
            // marked a folder here.
            if (treeItem != null)
            {
                Name = treeItem.Name;
                IImageInfo info;
                treeItem.GetImageInfo(out info);
                ImagePath = info?.Path ?? "";
                // An item without an image file is a folder.
                IsTreeItem = ImagePath.Length == 0 && treeItem is ITreeItems;
                // Only images have net info to read. RefreshNetInfo needs TreeItem, which is
                // non-null here.
                if (!IsTreeItem)
                    RefreshNetInfo();
            }
        }

        /// <summary>The engine's item; null for the catalog root.</summary>
        public ITreeItem TreeItem { get; }

        /// <summary>The engine's folder: the root folder for the root, TreeItem for a folder, null for an image.</summary>
        public ITreeItems Folder { get; set; }

        public string ImagePath { get; private set; } = "";

        public bool IsImage => !IsTreeItem;

        public bool IsVHD => IsImage && EngineHelper.IsVHD(ImagePath);

        public bool IsTrueCrypt => IsImage && EngineHelper.IsTrueCrypt(ImagePath);

        public bool IsHDD => IsImage && EngineHelper.IsHDD(ImagePath);

        /// <summary>
        /// This is the extension without its dot, upper-cased: disc.iso gives ISO. Folders give an
        /// empty string.
        /// </summary>
        public string Format => IsImage ? Path.GetExtension(ImagePath).TrimStart('.').ToUpperInvariant() : "";

        /// <summary>
        /// The size is read from disk on each get. It is 0 for folders and for images whose file is
        /// missing.
        /// </summary>
        public long SizeInBytes => IsImage && File.Exists(ImagePath) ? new FileInfo(ImagePath).Length : 0;

        public bool IsMounted
        {
            get { return _isMounted; }
            set { if (_isMounted == value) return; _isMounted = value; OnPropertyChanged("IsMounted"); }
        }

        public string Genre { get; private set; } = "";

        public string NetName { get; private set; } = "";

        public BoxArtImageSource BAImageSource { get; private set; }

        public BoxArtImagePosition BAImagePosition { get; private set; }

        /// <summary>
        /// The icon is decoded anew on every read, and it is null when no picture was stored.
        /// </summary>
        public ImageSource IconMedium => string.IsNullOrEmpty(_pictureMedium) ? null : Base64ToImage(_pictureMedium);

        /// <summary>Reads the title, genre and box art the engine keeps for the image.</summary>
        public void RefreshNetInfo()
        {
            IImageInfo info;
            TreeItem.GetImageInfo(out info);
            INetImageInfo net = info?.GetNetImageInfo();
            // Without net info the earlier values stay and nothing is raised.
            if (net == null) return;
            NetName = net.Name ?? "";
            Genre = net.Genre ?? "";
            _pictureMedium = net.PictureMedium ?? "";
            BAImageSource = net.ImageSourceType;
            BAImagePosition = net.ImagePositionType;
            // Only these three properties notify; the box art source and position change without a
            // notification.
            OnPropertyChanged("NetName");
            OnPropertyChanged("Genre");
            OnPropertyChanged("IconMedium");
        }

        /// <summary>
        /// The engine reports that an image was mounted or unmounted: every image of this subtree with that path
        /// reads its state from the device manager's devices.
        /// </summary>
        public void ChangeImageMountState(string imagePath)
        {
            foreach (ItemModel child in ListChildren)
            {
                ICItem item = child as ICItem;
                if (item == null) continue;
                // Folders recurse into their own ListChildren. An image matches when its
                // ImagePath, lower-cased, equals imagePath.
                if (item.IsTreeItem)
                    item.ChangeImageMountState(imagePath);
                else if (item.ImagePath.ToLower() == imagePath)
                    item.IsMounted = IsImageMounted(imagePath);
            }
        }

        public static bool IsImageMounted(string imagePath)
        {
            // A null service gives a null manager, and the loop then reports the image as not
            // mounted.
            IDSDeviceManager manager = BaseAppCore.BusService?.DeviceManager;
            try
            {
                for (int i = 0; manager != null && i < manager.DevicesCount; i++)
                {
                    TDevice device;
                    manager.GetDevice(i, out device);
                    // Paths compare ignoring case, and any one device holding the image is enough.
                    if (string.Equals(device.bsSource, imagePath, StringComparison.OrdinalIgnoreCase))
                        return true;
                }
            }
            catch (COMException)
            {
                DevicesViewModel.ServiceStopped();
            }
            return false;
        }

        public static Stretch GetStretchByPosition(BoxArtImagePosition position)
        {
            switch (position)
            {
                case BoxArtImagePosition.posFill: return Stretch.UniformToFill;
                case BoxArtImagePosition.posFit: return Stretch.Uniform;
                case BoxArtImagePosition.posStretch: return Stretch.Fill;
                // Any other position draws the picture at its own size.
                default: return Stretch.None;
            }
        }

        public static string ImageToBase64(ImageSource image)
        {
            BitmapSource bitmap = image as BitmapSource;
            // Only bitmaps can be encoded; any other ImageSource, or null, gives an empty string.
            if (bitmap == null) return "";
            PngBitmapEncoder encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(bitmap));
            using (MemoryStream stream = new MemoryStream())
            {
                encoder.Save(stream);
                return Convert.ToBase64String(stream.ToArray());
            }
        }

        private static ImageSource Base64ToImage(string base64)
        {
            BitmapImage image = new BitmapImage();
            image.BeginInit();
            // OnLoad reads the whole stream at EndInit, so the image does not depend on the stream
            // afterwards. Text that is not valid Base64 makes FromBase64String throw a
            // FormatException.
            image.CacheOption = BitmapCacheOption.OnLoad;
            image.StreamSource = new MemoryStream(Convert.FromBase64String(base64));
            image.EndInit();
            return image;
        }
    }
}
