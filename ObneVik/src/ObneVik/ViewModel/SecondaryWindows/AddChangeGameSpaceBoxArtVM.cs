/*
 * A view model for a dialog that chooses where box art comes from and how it is positioned, and
 * that previews a user-picked image. CreateAvailableImageSources and CreateAvailableImagePositions
 * fill two option lists and subscribe to each item's PropertyChanged. When an item reports itself
 * selected, a handler makes it the current source or position. Picking a position sets
 * IcoMediumStretch, which reads as Stretch.None while there is no preview. BrowseSourceCommand
 * lets the user pick a file, refuses files over 1 MB, and re-encodes the file into an in-memory
 * BitmapImage stored as IconMedium.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Microsoft.Win32;
using JalraLia.NET.Common.Localization;
using JalraLia.NET.Common.Utils.Clases;
using JalraLia.NET.Common.View.SecondaryWindows.DTMessageBox;
using DotNetCommon.ViewModel.Base;
using EngineLib;
using ObneVik.ViewModel.ImageCatalog.Items;

namespace ObneVik.ViewModel.SecondaryWindows
{
	public class AddChangeGameSpaceBoxArtVM : NotifyPropertyChangedObject
	{
		/// <summary>
		/// Gets the available box art image sources.
		/// </summary>
		public ObservableCollection<ViewModelItemWithDescription<BoxArtImageSource>> AvailableImageSources { get { return _availableImageSources; } }

		private RelayCommand _browseSource;
		private string _imagePath;
		private ObservableCollection<ViewModelItemWithDescription<BoxArtImageSource>> _availableImageSources = new ObservableCollection<ViewModelItemWithDescription<BoxArtImageSource>>();
		private bool _isRenameMode;
		private string _title;
		private string _genre;
		/// <summary>
		/// Holds the last stretch set from a position, even while the getter reports Stretch.None
		/// for lack of an image.
		/// </summary>
		private Stretch _icoMediumStretch;
		private ImageSource _iconMedium;
		private ViewModelItemWithDescription<BoxArtImageSource> _currentImageSource;

		/// <summary>
		/// Gets the command that browses for a custom image.
		/// </summary>
		public ICommand BrowseSourceCommand
		{
			get
			{
				// Created on first read and cached, so every binding gets the same command
				// instance.
				return _browseSource ?? (_browseSource = new RelayCommand(BrowsSource, BrowseSourceCanExecute));
			}
		}

		private void BrowsSource()
		{
			OpenFileDialog ofd = new OpenFileDialog();
			ofd.Filter = "*.png, *.jpg |*.png;*.jpg";
			ofd.CheckFileExists = true;

			try
			{
				// On the first browse ImagePath can be null or empty, and the FileInfo constructor
				// throws for those. The catch swallows that, and the dialog opens at its default
				// folder.
				FileInfo currentInfo = new FileInfo(ImagePath);
				if (currentInfo.Directory != null && currentInfo.Directory.Exists)
				{
					ofd.InitialDirectory = currentInfo.Directory.FullName;
				}
			}
			catch (Exception)
			{
				//ignore
			}

			// ShowDialog returns a nullable bool, so only an explicit true continues. Cancel skips
			// everything below.
			if (ofd.ShowDialog() == true)
			{
				try
				{
					FileInfo fi = new FileInfo(ofd.FileName);
					// 1048576 is 1024 × 1024 bytes. A file of 1048577 bytes shows the message and
					// returns, leaving ImagePath and the preview as they were.
					if (fi.Length > 1048576) // 1 MB
					{
						DTMessageBox.Show(DTLocalization.GetString(9235), MessageBoxButton.OK, MessageBoxImage.Hand);
						return;
					}

					// The path is stored before decoding. If the Bitmap constructor throws below,
					// ImagePath keeps the new file while IconMedium keeps the previous preview.
					ImagePath = ofd.FileName;

					Bitmap newImage = new Bitmap(ImagePath);

					// The encoding follows the extension, compared ignoring case, so ".JPG" also
					// gives JPEG. Any other extension is saved as PNG.
					ImageFormat format = System.Drawing.Imaging.ImageFormat.Png;
					if (string.Equals(fi.Extension, ".jpg", StringComparison.OrdinalIgnoreCase))
					{
						format = System.Drawing.Imaging.ImageFormat.Jpeg;
					}

					MemoryStream memoStream = new MemoryStream();
					newImage.Save(memoStream, format);

					// Save leaves the stream positioned at its end. Rewinding lets BitmapImage
					// read the image from the first byte.
					memoStream.Position = 0;

					BitmapImage bmp = new BitmapImage();
					bmp.BeginInit();
					bmp.StreamSource = memoStream;
					bmp.EndInit();
					IconMedium = bmp;
				}
				catch (Exception)
				{
					//ignore
				}
			}
		}

		private bool BrowseSourceCanExecute()
		{
			return true;
		}

		public string ImagePath
		{
			get { return _imagePath; }
			set
			{
				if (_imagePath == value)
				{
					return;
				}
				_imagePath = value;
				OnPropertyChanged();
			}
		}

		public bool IsRenameMode
		{
			get { return _isRenameMode; }
			set
			{
				if (_isRenameMode == value)
				{
					return;
				}
				_isRenameMode = value;
				OnPropertyChanged();
			}
		}

		public string Title
		{
			get { return _title; }
			set
			{
				if (_title == value)
				{
					return;
				}
				_title = value;
				OnPropertyChanged();
			}
		}

		public string Genre
		{
			get { return _genre; }
			set
			{
				if (_genre == value)
				{
					return;
				}
				_genre = value;
				OnPropertyChanged();
			}
		}

		public Stretch IcoMediumStretch
		{
			get
			{
				// Without an image the view gets Stretch.None, whatever position was chosen.
				if (!IsIconPresent)
				{
					return Stretch.None;
				}

				return _icoMediumStretch;
			}
			set
			{
				if (value == _icoMediumStretch)
				{
					return;
				}
				_icoMediumStretch = value;
				OnPropertyChanged();
			}
		}

		public ImageSource IconMedium
		{
			get { return _iconMedium; }
			set
			{
				// The static object.Equals handles null on either side, so clearing an
				// already-empty preview raises nothing.
				if (Equals(_iconMedium, value))
				{
					return;
				}
				_iconMedium = value;
				OnPropertyChanged();
				// IsIconPresent and the IcoMediumStretch getter both depend on IconMedium, so
				// their bindings are told to re-read here.
				OnPropertyChanged("IsIconPresent");
				OnPropertyChanged("IcoMediumStretch");
			}
		}

		public bool IsIconPresent
		{
			get { return IconMedium != null; }
		}

		public bool IsCustomBoxArt
		{
			get { return CurrentImageSource != null && CurrentImageSource.Value == EngineLib.BoxArtImageSource.typeCustom; }
		}

		public ViewModelItemWithDescription<BoxArtImageSource> CurrentImageSource
		{
			get { return _currentImageSource; }

			set
			{
				if (_currentImageSource == value) return;
				_currentImageSource = value;
				OnPropertyChanged();
				OnPropertyChanged("IsCustomBoxArt");
				OnPropertyChanged("IcoMediumStretch");
			}
		}

		#region Available Images

		/// <summary>
		/// Creates the items in <see cref="AvailableImageSources"/>.
		/// </summary>
		/// <param name="source">The image source to select.</param>
		public void CreateAvailableImageSources(BoxArtImageSource source)
		{
			// If the field is null, a new collection is created. The notification raised after the
			// items are added lets bindings pick up the new instance.
			if (_availableImageSources == null) _availableImageSources = new ObservableCollection<ViewModelItemWithDescription<BoxArtImageSource>>();

			_availableImageSources.Clear();
			_availableImageSources.Add(new ViewModelItemWithDescription<BoxArtImageSource>(4174, 0, EngineLib.BoxArtImageSource.typeDefault));
			_availableImageSources.Add(new ViewModelItemWithDescription<BoxArtImageSource>(9149, 0, EngineLib.BoxArtImageSource.typeGameSpace));
			_availableImageSources.Add(new ViewModelItemWithDescription<BoxArtImageSource>(10520, 0, EngineLib.BoxArtImageSource.typeCustom));

			foreach (var item in _availableImageSources)
			{
				// Subscriptions are made before any item is selected, so the selection made at the
				// end of this method can reach OnImageSourceOptionPropertyChanged.
				item.PropertyChanged += OnImageSourceOptionPropertyChanged;
			}

			// Next, the item whose Value equals source is selected, falling back to the first item
			// (typeDefault) when none matches.
			OnPropertyChanged("AvailableImageSources");

			//set default image
			(_availableImageSources.FirstOrDefault(baType => baType.Value == source) ?? _availableImageSources.ElementAt(0)).IsSelected = true;
		}

		private ObservableCollection<ViewModelItemWithDescription<BoxArtImagePosition>> _availableImagePositons = new ObservableCollection<ViewModelItemWithDescription<BoxArtImagePosition>>();

		/// <summary>
		/// Gets the available box art image positions.
		/// </summary>
		public ObservableCollection<ViewModelItemWithDescription<BoxArtImagePosition>> AvailableImagePositons
		{
			get
			{
				return _availableImagePositons;
			}
		}

		private ViewModelItemWithDescription<BoxArtImagePosition> _currentImagePosition;

		public ViewModelItemWithDescription<BoxArtImagePosition> CurrentImagePosition
		{
			get
			{
				return _currentImagePosition;
			}

			set
			{
				if (_currentImagePosition == value) return;
				_currentImagePosition = value;
				// The stretch comes from the new item's Value, so assigning null here throws a
				// NullReferenceException.
				IcoMediumStretch = ICItem.GetStretchByPosition(_currentImagePosition.Value);
				OnPropertyChanged();
			}
		}

		/// <summary>
		/// Creates the items in <see cref="AvailableImagePositons"/>.
		/// </summary>
		/// <param name="pos">The image position to select.</param>
		public void CreateAvailableImagePositions(BoxArtImagePosition pos)
		{
			if (_availableImagePositons == null) _availableImagePositons = new ObservableCollection<ViewModelItemWithDescription<BoxArtImagePosition>>();

			_availableImagePositons.Clear();
			_availableImagePositons.Add(new ViewModelItemWithDescription<BoxArtImagePosition>(9232, 0, BoxArtImagePosition.posFit));
			_availableImagePositons.Add(new ViewModelItemWithDescription<BoxArtImagePosition>(9233, 0, BoxArtImagePosition.posStretch));

			foreach (var item in _availableImagePositons)
			{
				item.PropertyChanged += OnImagePositionOptionPropertyChanged;
			}

			// As with sources, the item matching pos is then selected, with posFit, the first
			// item, as the fallback.
			OnPropertyChanged("AvailableImagePositons");

			//set default image
			(_availableImagePositons.FirstOrDefault(baType => baType.Value == pos) ?? _availableImagePositons.ElementAt(0)).IsSelected = true;
		}

		/// <summary>
		/// Called when an image source option in the <see cref="AvailableImageSources"/> list has changed.
		/// </summary>
		/// <param name="sender">The image source option sender.</param>
		/// <param name="e">The event args.</param>
		private void OnImageSourceOptionPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			ViewModelItemWithDescription<BoxArtImageSource> disp = sender as ViewModelItemWithDescription<BoxArtImageSource>;

			// e.PropertyName is not checked, so any change on a selected item reassigns
			// CurrentImageSource, and the setter's equality check makes repeats do nothing. A
			// deselected item never clears the current source.
			if (disp != null && disp.IsSelected)
			{
				CurrentImageSource = disp;
			}
		}

		private void OnImagePositionOptionPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			ViewModelItemWithDescription<BoxArtImagePosition> disp = sender as ViewModelItemWithDescription<BoxArtImagePosition>;

			if (disp != null && disp.IsSelected)
			{
				// Routing through the CurrentImagePosition setter also updates IcoMediumStretch
				// for the chosen position.
				CurrentImagePosition = disp;
			}
		}

		#endregion
	}
}
