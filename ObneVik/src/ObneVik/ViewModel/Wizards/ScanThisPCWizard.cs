/*
 * Scans this PC for images: the scan page lists the folders, the progress page shows the engine's search, which adds
 * the images it finds to the image catalog. The count found is read back for the finish text.
 */
using System.IO;
using EngineLib;
using ObneVik.ViewModel.Wizards.Base;
using ObneVik.ViewModel.Wizards.Pages;

namespace ObneVik.ViewModel.Wizards
{
    internal class ScanThisPCWizard : DTWizardBase
    {
        private ScanThisPCVM _scanPage;
        private ProgressPageVM _progressPageVM;
        /// <summary>
        /// Kept after the search starts so that CntFoundImages can read the count; until the
        /// progress page has been reached through Next it is null and the count reads 0.
        /// </summary>
        private ISearchImagesParameters _searchParameters;

        public ScanThisPCWizard(DotNetCommon.ViewModel.Wizards.Base.DTWizardHostBase wizardModel)
            : base(wizardModel, ProjectType.ScanThisPC)
        {
        }

        /// <summary>The images the last search found.</summary>
        public int CntFoundImages
        {
            get
            {
                int count = 0;
                if (_searchParameters != null)
                {
                    _searchParameters.GetFindedCount(out count);
                }
                return count;
            }
        }

        public ScanThisPCVM ScanPage => _scanPage;

        protected override void CreatePages()
        {
            base.CreatePages();
            _scanPage = new ScanThisPCVM(this);
            // Pages are shown in the order they are added: first the folder list, then the
            // progress page that runs the search.
            pages.Add(new WizardPageViewAndModel(() => WizardViewFactory.CreateScanPCPage(), _scanPage));
            _progressPageVM = new ProgressPageVM(this);
            pages.Add(new WizardPageViewAndModel(() => WizardViewFactory.CreateProgressPage(), _progressPageVM));
        }

        public override void OnShowPage(WizardPageViewAndModel pageViewAndModelPair)
        {
            // The search starts only when the progress page appears after Next was pressed, so
            // reaching that page any other way starts no new search.
            if (_progressPageVM == pageViewAndModelPair.Model && BaseApp.NextPressed)
            {
                IImageCatalog catalog = BaseApp.daemonEngine.GetImageCatalog();
                _searchParameters = catalog.CreateSearchImagesParameters();
                // Each folder the scan page's list yields is added to the search parameters.
                foreach (string folder in _scanPage.ScanFoldersCollection.FormRealList(false, true))
                {
                    _searchParameters.AddFolder(folder);
                }
                ISupportedImages supportedImages = BaseApp.daemonEngine.GetSupportedImages();
                for (int i = 0; i < supportedImages.GetCount(); i++)
                {
                    // A mask is "*.ext" or several joined by ';'.
                    foreach (string mask in supportedImages.GetItem(i).GetMask().Split(';'))
                    {
                        // For a mask of "*.iso; *.mds" the split gives "*.iso" and " *.mds", which
                        // trim to iso and mds; a mask without an extension, such as "*", gives an
                        // empty string and is skipped.
                        string extension = Path.GetExtension(mask.Trim()).TrimStart('.');
                        if (extension.Length > 0)
                        {
                            _searchParameters.AddExtension(extension);
                        }
                    }
                }
                _searchParameters.SetSearchSubFolders(1);
                // The progress page is set as the log handler, so the search reports to it while
                // it runs.
                _searchParameters.SetLogHandler(_progressPageVM);
                catalog.FindImages(_searchParameters, 1);
            }
            // The search is already started by the time the base class shows the page.
            base.OnShowPage(pageViewAndModelPair);
        }
    }
}
