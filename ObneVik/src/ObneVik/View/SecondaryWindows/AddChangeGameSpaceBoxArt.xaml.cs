/*
 * Edits the box-art settings of one image catalog item. The constructor stores the item and the
 * rename flag, and OnLoaded copies the item's genre, name, image source, position and medium icon
 * into the view model. OK looks up the item's image through the daemon engine by its path, turns
 * the user's choices into upload info, commits the catalog and refreshes the item's net info. If
 * either lookup returns null, OK closes the window without saving.
 */
using System.Windows;
using System.Windows.Controls;
using JalraLia.NET.Common.Localization;
using JalraLia.NET.Common.View.SecondaryWindows.Base;
using DotNetCommon.Utils;
using ObneVik.ViewModel;
using ObneVik.ViewModel.ImageCatalog.Items;
using ObneVik.ViewModel.SecondaryWindows;
using EngineLib;

namespace ObneVik.View.SecondaryWindows
{
    /// <summary>
    /// Логика взаимодействия для AddChangeGameSpaceBoxArt.xaml
    /// </summary>
    public partial class AddChangeGameSpaceBoxArt : BaseSecondaryWindow
    {
        private readonly ICItem _icItem;
        /// <summary>
        /// Cast of the window's DataContext, which is null when no view model of this type is set,
        /// so the constructor and handlers below expect InitializeComponent to have supplied one.
        /// </summary>
        private AddChangeGameSpaceBoxArtVM _dataContext => DataContext as AddChangeGameSpaceBoxArtVM;

        public AddChangeGameSpaceBoxArt(ICItem icItem, bool isRename = false)
        {
            InitializeComponent();
            Loaded += OnLoaded;

            Title = DTLocalization.GetString(9216);
            _icItem = icItem;
            // Set in the constructor, before the window is shown and before Loaded fills in the
            // item's values.
            _dataContext.IsRenameMode = isRename;
        }

        private void OnLoaded(object sender, RoutedEventArgs routedEventArgs)
        {
            if (_icItem != null)
            {
                _dataContext.Genre = _icItem.Genre;
                _dataContext.Title = _icItem.NetName;

                // The item's current source and position are passed so the view model can build
                // its choice lists around them, and the preview icon's stretch is derived from
                // that same position.
                _dataContext.CreateAvailableImageSources(_icItem.BAImageSource);
                _dataContext.CreateAvailableImagePositions(_icItem.BAImagePosition);

                _dataContext.IconMedium = _icItem.IconMedium;
                _dataContext.IcoMediumStretch =
                    ICItem.GetStretchByPosition(_icItem.BAImagePosition);
            }
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        protected override void OkButton_Click(object sender, RoutedEventArgs e)
        {
            if (_icItem != null)
            {
                EngineLib.IImageInfo imageInfo = null;
                ObneVik.Utils.EngineHelper.DaemonEngine.GetImageInfo(_icItem.ImagePath, out imageInfo);
                if (imageInfo != null)
                {
                    var uploadInfo = imageInfo.GetNetImageInfo();
                    if (uploadInfo != null)
                    {
                        // Defaults for any source other than the two handled below: the default
                        // box art is used, with no title, genre or image, and the image is fitted.
                        int useDefaultBoxArt = 1;
                        string title = "";
                        string genre = "";

                        string boxArtImage = "";
                        var imagePosition = BoxArtImagePosition.posFit;

                        // With a custom source, the user's title, genre, icon (as Base64 text) and
                        // chosen position are sent.
                        if (_dataContext.CurrentImageSource.Value == BoxArtImageSource.typeCustom)
                        {
                            title = _dataContext.Title;
                            genre = _dataContext.Genre;
                            boxArtImage = ICItem.ImageToBase64(_dataContext.IconMedium);
                            imagePosition = _dataContext.CurrentImagePosition.Value;
                        }
                        else if (_dataContext.CurrentImageSource.Value == BoxArtImageSource.typeGameSpace)
                        {
                            // With the GameSpace source, default box art is turned off and stretch
                            // is forced, while the text and image stay empty.
                            useDefaultBoxArt = 0;
                            imagePosition = BoxArtImagePosition.posStretch;
                        }

                       uploadInfo.SetImageInfo(useDefaultBoxArt, title, "", genre, "", "", "", boxArtImage,
                            imagePosition, _dataContext.CurrentImageSource.Value);

                        
                        // The catalog changes are committed before the item refreshes its net
                        // info.
                        ObneVik.Utils.EngineHelper.DaemonEngine.GetImageCatalog().CommitChanges();
                        _icItem.RefreshNetInfo();
                    }
                }
            }
            // Reached on every path, so the window closes whether or not anything was saved.
            Close();
        }
    }
}
