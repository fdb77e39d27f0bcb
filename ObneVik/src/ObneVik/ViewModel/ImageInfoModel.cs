/*
 * A view model for an image's info panel that computes an MD5 or SHA256 hash of the image's data
 * file through the engine's hash manager. CalculateHash resolves the data file with
 * GetPathToDataImage and starts an asynchronous job that reports back to this object. The engine's
 * progress and finish callbacks are marshalled to the main dispatcher, where they update
 * CurrentProgressPos and FileHash. Each algorithm's last shown text is cached, so switching
 * CurrentHashAlg restores an earlier result. IsCalculating controls the algorithm picker, the
 * button caption and the cancel flag that the engine polls.
 */
using JalraLia.NET.Common.Localization;
using ObneVik.ViewModel.ImageCatalog.Items;
using DotNetCommon.Utils;
using DotNetCommon.ViewModel.Base;
using EngineLib;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using ObneVik.Utils;

namespace ObneVik.ViewModel
{
    /// <summary>
    /// The class implements the engine's log handler so that it can receive the callbacks for the
    /// hash jobs it starts itself.
    /// </summary>
    class ImageInfoModel : JalraLia.NET.Common.Utils.Clases.NotifyPropertyChangedObject, IMediaProcessLogHandler
    {
        #region Private
        ViewModelItem<HashEnum> _currentHashAlg;
        string _fileHash;
        ObservableCollection<ViewModelItem<HashEnum>> _hashAlg = null;
        /// <summary>
        /// Holds one entry per algorithm, written only through the FileHash setter. The entry can
        /// also hold the localized status messages that are assigned to FileHash, not just hashes.
        /// </summary>
        Dictionary<HashEnum, string> _cashedHashes;
        bool _algTypeIsEnabled = true;
        string _calculateContent;
        bool _calculateIsEnabled = true;
        int _currentProgressPos = 0;
        bool _isCalculating;
        #endregion
        #region Constructor
        /// <summary>
        /// The algorithm list is not built here; it is created on the first read of HashAlg.
        /// </summary>
        public ImageInfoModel(ICItem imageItem)
        {
            ImageItem = imageItem;

            _calculateContent = DTLocalization.GetString(8842);
            _cashedHashes = new Dictionary<HashEnum, string>();
        }
        #endregion
        #region Public properties
        public ObservableCollection<ViewModelItem<HashEnum>> HashAlg
        {
            get
            {
                // Building the list also sets CurrentHashAlg and possibly FileHash, so the first
                // binding read raises those notifications too.
                if (_hashAlg == null)
                    CreateHashAlg();

                return _hashAlg;
            }
        }
        public ViewModelItem<HashEnum> CurrentHashAlg
        {
            get { return _currentHashAlg; }
            set
            {
                if (_currentHashAlg == value)
                    return;

                _currentHashAlg = value;
                OnPropertyChanged("CurrentHashAlg");

                string hashValue;
                // A missing entry leaves hashValue null. For example, after computing MD5,
                // switching to SHA256 with no cached result gives FileHash null and progress 0.
                // Switching back to MD5 restores its hash and sets progress to 100.
                _cashedHashes.TryGetValue(_currentHashAlg.Value, out hashValue);                
                FileHash = hashValue;
                CurrentProgressPos = hashValue != null && hashValue.Length > 0 ? 100 : 0;
            }
        }
        public bool AlgTypeIsEnabled
        {
            get { return _algTypeIsEnabled; }
            set
            {
                if (value == _algTypeIsEnabled)
                    return;

                _algTypeIsEnabled = value;
                OnPropertyChanged("AlgTypeIsEnabled");
            }
        }
        public bool CalculateIsEnabled
        {
            get { return _calculateIsEnabled; }
            set
            {
                if (value == _calculateIsEnabled)
                    return;

                _calculateIsEnabled = value;
                OnPropertyChanged("CalculateIsEnabled");
            }
        }
        public string FileHash
        {
            get { return _fileHash; }
            set
            {
                if (value == _fileHash)
                    return;

                _fileHash = value;
                OnPropertyChanged("FileHash");

                // The calculate button is enabled only while the text is null or empty, so any
                // shown text disables it, including status messages.
                CalculateIsEnabled = !(_fileHash != null && _fileHash.Length > 0);

                // This needs _currentHashAlg to be set already. CreateHashAlg assigns
                // CurrentHashAlg before it ever assigns FileHash.
                UpdateCashedHash(_fileHash, _currentHashAlg.Value);
            }
        }
        public string CalculateContent
        {
            get { return _calculateContent; }
            set
            {
                if (value == _calculateContent)
                    return;

                _calculateContent = value;
                OnPropertyChanged("CalculateContent");
            }
        }        
        public Brush ProgressForeground
        {
            get
            {                
                // A new brush of a fixed green is created on every read.
                return new SolidColorBrush(Color.FromRgb(100, 182, 28));
            }
        }
        public int CurrentProgressPos
        {
            get { return _currentProgressPos; }
            set
            {
                if (_currentProgressPos == value)
                    return;

                _currentProgressPos = value;
                OnPropertyChanged("CurrentProgressPos");
            }
        }
        public bool IsCalculating
        {
            get { return _isCalculating; }
            set
            {
                if (value == _isCalculating)
                    return;

                _isCalculating = value;
                OnPropertyChanged("IsCalculating");
                // While a job runs, the algorithm cannot be changed and the button caption
                // switches between two localized strings.
                AlgTypeIsEnabled = !_isCalculating;
                CalculateContent = _isCalculating ? DTLocalization.GetString(5005) : DTLocalization.GetString(8842);                
            }
        }
        public ICItem ImageItem { get; set; }
        public Visibility ImageControlsVisibility
        {
            get
            {
                // A null ImageItem passes a null path to both checks.
                if (EngineHelper.IsHDD(ImageItem?.ImagePath) || EngineHelper.IsArchive(ImageItem?.ImagePath))
                    return Visibility.Collapsed;
                else return Visibility.Visible;                
            }
        }
        #endregion
        #region Private methods
        /// <summary>
        /// Selecting MD5 runs the CurrentHashAlg setter before _hashAlg is assigned. When no data
        /// file is found, the hash field shows one of two localized messages, chosen by whether the
        /// image file exists, and the picker is locked.
        /// </summary>
        void CreateHashAlg()
        {
            List<ViewModelItem<HashEnum>> data = new List<ViewModelItem<HashEnum>>();
            data.Add(new ViewModelItem<HashEnum>("MD5", HashEnum.md5));
            data.Add(new ViewModelItem<HashEnum>("SHA256", HashEnum.sha256));
            CurrentHashAlg = data[0];
            _hashAlg = new ObservableCollection<ViewModelItem<HashEnum>>(data);            

            var pathToDataImageNonISO = GetPathToDataImage();

            if(pathToDataImageNonISO == null)
            {
                var imageFileInfo = new FileInfo(ImageItem.ImagePath);
                FileHash = imageFileInfo.Exists ? DTLocalization.GetString(8845) : DTLocalization.GetString(8848);
                AlgTypeIsEnabled = false;
            }
        }
        /// <summary>
        /// The cache is filled from the _fileHash field, not from the fileHash parameter. The two
        /// are equal when called from the FileHash setter. A null value blanks an existing entry to
        /// an empty string but never adds a new one.
        /// </summary>
        void UpdateCashedHash(string fileHash, HashEnum hashType)
        {
            if (_fileHash != null)
            {
                if (_cashedHashes.ContainsKey(hashType))
                    _cashedHashes[hashType] = _fileHash;
                else _cashedHashes.Add(hashType, _fileHash);
            }
            else
            {
                if (_cashedHashes.ContainsKey(hashType))
                    _cashedHashes[hashType] = "";
            }
        }
        #endregion
        #region Public methods
        public void CalculateHash()
        {
            var dataImagePath = GetPathToDataImage();

            if (dataImagePath != null)
            {
                // Clearing the field first also stores an empty string in the cache for the
                // current algorithm, so a stale result is not restored mid-job.
                FileHash = "";
                IsCalculating = true;

                var hashManager = EngineHelper.DaemonEngine.GetHashManager();
                IHashParameters hashParameters;
                hashManager.CreateHashParameters(out hashParameters);
                // Asynchronous mode means the result arrives later through OnSetProgress and
                // OnFinish on this handler, not from the CalculateHash call.
                hashParameters.SetAsynchronous(1);

                hashParameters.SetLogHandler(this);
                hashParameters.SetFilePath(dataImagePath);
                // The conversion goes through int, so it relies on HashEnum and HashType sharing
                // numeric values.
                var hashType = (HashType)(int)_currentHashAlg.Value;
                hashParameters.SetHashType(hashType);
                hashManager.CalculateHash(hashParameters);
            } else FileHash = DTLocalization.GetString(8845);
        }
        /// <summary>
        /// Returns null for more than two parts. With one part, it returns ImagePath only if that
        /// part's file exists. With two parts, it returns the first part whose extension is not a
        /// descriptor type. Zero parts falls into the loop branch and yields null.
        /// </summary>
        public string GetPathToDataImage()
        {
            var imagePartFileNames = EngineHelper.GetImagePartsFileNames(ImageItem.ImagePath);
            var partsCount = imagePartFileNames.Count();

            //base security
            if (partsCount > 2)
                return null;

            if (partsCount == 1)
            {
                var imageFile = new FileInfo(imagePartFileNames.FirstOrDefault());
                if (imageFile.Exists)
                    return ImageItem.ImagePath;
                else return null;
            }
            else
            {
                foreach (var partFileName in imagePartFileNames)
                {
                    var partinfo = new FileInfo(partFileName);
                    // The extension is normalized before comparison. For example, a part named
                    // "disk.MDF" gives "mdf". With "disk.mds" and "disk.mdf", the mds file is
                    // skipped and the mdf file is returned.
                    var partExt = partinfo.Extension.Replace(".", string.Empty).ToLowerInvariant();

                    if (partExt != "mds" && partExt != "cue" && partExt != "b6t" && partExt != "b5t" && partExt != "ccd" && partExt != "bwt")
                        return partFileName;
                }
            }
            return null;
        }
        #endregion
        #region IMediaProcessLogHandler implementation
        public void OnBurnMessage(string Message, TMediaProcessLogMessageType MessageType)
        {
        }
        /// <summary>
        /// All state changes run on the main dispatcher, because the engine calls this from its own
        /// job.
        /// </summary>
        public void OnFinish(int hrResult)
        {            
            JalraLia.NET.Common.Utils.ThreadHelper.ExecuteInMainDispatcher(delegate
            {
                string hashString = null;

                //успешно
                if (hrResult == 0)
                {
                    // A zero result code means success, and the hash is fetched from the manager
                    // rather than passed in.
                    EngineHelper.DaemonEngine.GetHashManager().GetLastHash(out hashString);
                }
                //если операция была отменена, то отправлять никаких сообщений не нужно - оно уже отправлено в обработчике эвента
                else if(IsCalculating)
                {                   
                    ShowHashError();
                }
                // On failure hashString is still null. This re-enables calculation and blanks the
                // cache entry. FileHash is set before IsCalculating is cleared.
                FileHash = hashString;
                IsCalculating = false;
            }, true);
        }
        // Apart from the callback, so the callback also runs where there is no WPF.
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        static void ShowHashError()
        {
            // Shows a localized error text with only an OK button and a hand icon.
            JalraLia.NET.Common.View.SecondaryWindows.DTMessageBox.DTMessageBox.Show(DTLocalization.GetString(1001), MessageBoxButton.OK, MessageBoxImage.Hand, null, false, MessageBoxResult.None);
        }
        public void OnMessageBox(string Message, int MessageType)
        {
        }
        public void OnMessageEdit(string Caption, string Label, out string Text, int TextSize, string ImageFile, int IsPassword, out int bRet)
        {
            //в модели нет поддержки ввода логина и пароля
            Text = "";
            // Both out parameters must be assigned. An empty text and 0 are returned for every
            // request.
            bRet = 0;
        }
        public void OnSetBuferStatus(int nPercent)
        {
        }
        public void OnSetProgress(double nPercent)
        {
            JalraLia.NET.Common.Utils.ThreadHelper.ExecuteInMainDispatcher(delegate
            {
                // Fractional percentages are truncated, so 57.9 becomes 57.
                CurrentProgressPos = (int)nPercent;
            }, true);
        }
        public void SetCurrentStage(int nStage)
        {
        }
        public void SetMaxStages(int nMaxStages)
        {
        }
        /// <summary>
        /// Для понимания - нотификатор запрашивает, остановил ли пользователь процесс.
        /// Менеджер проверяет состояние свойства IsCanceled регулярно, и как только обнаруживает, что IsCanceled = true, прекращает дальнейшие операции
        /// </summary>
        /// <param name="pbIsCanceled"></param>
        public void GetIsCanceled(out int pbIsCanceled)
        {
            // Convert.ToInt32 maps true to 1. Setting IsCalculating to false from the UI therefore
            // makes the next poll report cancellation, and OnFinish then skips the error box.
            pbIsCanceled = Convert.ToInt32(!IsCalculating);
        }
        public void GetCurrentStage(out int pnStage)
        {
            // Each hash job is reported as a single stage.
            pnStage = 1;
        }
        public void GetMaxStages(out int pnMaxStages)
        {
            // The stage count matches the single stage reported by GetCurrentStage.
            pnMaxStages = 1;
        }
        #endregion
    }
}
