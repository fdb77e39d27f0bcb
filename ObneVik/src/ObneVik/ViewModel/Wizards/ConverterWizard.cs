/*
 * Runs a two-page image conversion wizard: a parameters page, then a progress page. Arriving at
 * the progress page through Next builds a convert collection with one parameter object per source
 * file. Each item gets a free destination file name and catalog options. The wizard then saves the
 * chosen folder and split settings and starts the conversion, with the progress page receiving the
 * log. The collection is kept in a field, and the OnConvertFinished handler reads it afterwards.
 * That handler deletes the outputs of items a cancel left unfinished and adds the finished outputs
 * to the image catalog.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using ObneVik.Utils;
using ObneVik.View.SecondaryWindows;
using ObneVik.ViewModel.Wizards.Base;
using ObneVik.ViewModel.Wizards.Pages;
using System.IO;
using ElriNex;
using DotNetCommon.Utils;
using EngineLib;
using Localization = ObneVik.Localization;

namespace ObneVik.ViewModel.Wizards
{
    internal class ConverterWizard: DTWizardBase
    {
        private ConverterParamsVM converterParamsPage;
        private ProgressPageVM _progressPageVM;
        /// <summary>
        /// Stays null until the progress page has been reached through Next; the finish handler
        /// checks for null so it does nothing before a conversion has been set up.
        /// </summary>
        private IConvertCollection convertCollection;

        public override string FeatureGUID
        {
            get { return "new-image"; }
        }

        public ConverterWizard(DotNetCommon.ViewModel.Wizards.Base.DTWizardHostBase wizardModel) : base(wizardModel, ProjectType.ConvertImage)
        {
            // The subscription lasts until Destroy removes it, so a destroyed wizard no longer
            // reacts to finished conversions.
            EventAggregator.OnConvertFinished += EventAggregatorOnConvertFinished;
        }

        public override void Destroy()
        {
            EventAggregator.OnConvertFinished -= EventAggregatorOnConvertFinished;
            base.Destroy();
        }

        protected override void CreatePages()
        {
            // The base pages come first, and the order of the two adds below sets the order of the
            // pages: parameters, then progress.
            base.CreatePages();
            converterParamsPage = new ConverterParamsVM(this);
            pages.Add(new WizardPageViewAndModel(() => WizardViewFactory.CreateConverterPage(), converterParamsPage));
            _progressPageVM = new ProgressPageVM(this);
            pages.Add(new WizardPageViewAndModel(() => WizardViewFactory.CreateProgressPage(), _progressPageVM));
        }

        public override void OnShowPage(WizardPageViewAndModel pageViewAndModelPair)
        {
            //Prepare for mass conversion - immidiately convert images
            if (ReferenceEquals(_progressPageVM, pageViewAndModelPair.Model) && BaseApp.NextPressed)
            {
                IMediaManager media = BaseApp.daemonEngine.GetMediaManager();
                media.CreateConvertCollection(out convertCollection);
                convertCollection.SetLogHandler(_progressPageVM);
                // Passing 1 asks for asynchronous conversion; the log goes to the progress page
                // set just above.
                convertCollection.SetAsynchronous(1);
                IConvertParameters convertParams;
                
                // These defaults are what each item gets when its option is off: split size 0,
                // clear range 0 to 0 and an empty password.
                uint splitSize = 0;
                uint startPos = 0;
                uint endPos = 0;
                string password = "";
                
                //Will split resulting file?
                if (converterParamsPage.IsSplitFileChecked)
                {
                    splitSize = converterParamsPage.SplitSize;
                }
                
                //Will encrypt?
                if (converterParamsPage.IsSetPasswordChecked && converterParamsPage.IsSetPasswordEnabled)
                {
                    password = converterParamsPage.Password;
                }
                //Will clear sectors?
                if (converterParamsPage.IsClearSectorsChecked)
                {
                    startPos = converterParamsPage.StartSector;
                    endPos = converterParamsPage.EndSector;
                }

                for (int nItem = 0; nItem < converterParamsPage.SourceItemsCollection.Count; nItem++)
                {
                    // One parameter object per source: the collection keeps each item it is given.
                    media.CreateConvertParameters(out convertParams);
                    convertParams.SetCompress(converterParamsPage.IsCompressDataEnabled);
                    convertParams.SetClearRange(startPos, endPos);
                    convertParams.SetSplitSize(splitSize);
                    convertParams.SetDestPassword(password);
                    string sourceFile = converterParamsPage.SourceItemsCollection.ElementAt(nItem).Path;
					
                    //Validate destination path(because of previous conversion)
                    string path="";
                    // The destination folder is validated again on every pass and written back to
                    // the page, so the page always shows the path that was actually used.
                    Validators.ValidateImagePath(converterParamsPage.DestinationImagePath, out path);
                    converterParamsPage.DestinationImagePath = path;

                    // Ensures the folder ends in a backslash before a file name is appended, for
                    // example "C:\Images" becomes "C:\Images\".
                    if (converterParamsPage.DestinationImagePath.ElementAt(converterParamsPage.DestinationImagePath.Length - 1) != '\\')
                    {
                        converterParamsPage.DestinationImagePath += "\\";
                    }
                    // Destination is the folder plus the source name without its extension plus
                    // the page's extension, for example "D:\src\disk.iso" with ".img" gives
                    // "C:\Images\disk.img".
                    string destFile = converterParamsPage.DestinationImagePath + System.IO.Path.GetFileNameWithoutExtension(sourceFile) + converterParamsPage.DestExtension;
                    

                    // If that file exists, "(1)", "(2)" and so on are tried in turn until a name
                    // is free. For example, if disk.img and disk(1).img both exist, the loop stops
                    // at disk(2).img.
                    if (File.Exists(destFile))
                    {
                        int n = 1;
                        while (true)
                        {
                            destFile = converterParamsPage.DestinationImagePath + System.IO.Path.GetFileNameWithoutExtension(sourceFile) + "(" + n.ToString() + ")" + converterParamsPage.DestExtension;
                            if (!File.Exists(destFile))
                            {
                                break;
                            }
                            n++;
                        }
                    }
                    

                    convertParams.SetDestImagePath(destFile);
                    convertParams.SetSourceImage(sourceFile);


                    ITreeItems parent;
                    // The catalog name is the destination name with the numbering in braces
                    // removed and the extension dropped, then made unique inside the catalog's
                    // root folder.
                    BaseApp.daemonEngine.GetImageCatalog().GetRootFolder(out parent);
                    string destinationName;
                    parent.GetUniqueName(System.IO.Path.GetFileNameWithoutExtension(EngineHelper.GetFileNameWithoutNumerationInBraces(destFile))
                                                                   , out destinationName);
                    // Convert.ToInt32 turns the add-to-catalog flag into 1 or 0; the finish
                    // handler tests for 1. Every item gets the same flag and parent folder.
                    convertParams.SetICOptions(Convert.ToInt32(converterParamsPage.IsAddToICEnabled), parent
                                               , destinationName);


                    convertCollection.AddItem(convertParams);
                }

                // Unless custom folders are set, the destination folder used here becomes the
                // stored folder for images.
                if (!Settings.IsCustomFoldersChecked)
                {
                    Settings.SetString("Config\\CustomFolders", "Images", converterParamsPage.DestinationImagePath);
                }

                // The split choice is stored as 0 or 1, and the split size is stored even when
                // splitting is off.
                Settings.SetValue("GuiNamespace", "ConvertSplit", Convert.ToInt32(converterParamsPage.IsSplitFileChecked));
                Settings.SetValue("GuiNamespace", "ConvertSplitSize", 
                        Convert.ToInt32(converterParamsPage.SplitSize));

                //Causing the WaitDialog to have the Cancel button
                converterParamsPage.CurrentPlannedOperationFinished = true;
                
                // Starts the conversion only after every item has been added to the collection.
                media.ConvertImages(convertCollection);
            }
        
            // Runs on every page change, whether or not a conversion was started above.
            base.OnShowPage(pageViewAndModelPair);
        }


        /// <summary>
        /// Cleans up after a conversion. Items at index nStage-1 and above are deleted on cancel,
        /// and items below the adjusted nStage go to the catalog. For example, with 4 items and a
        /// cancel reported at stage 3, nStage becomes 2: items 2 and 3 are deleted, and items 0 and
        /// 1 are added if catalog adding was chosen.
        /// </summary>
        private void EventAggregatorOnConvertFinished(bool bCancelled, int nStage)
        {
            if (convertCollection != null)
            {
                int ncount = convertCollection.GetCount();

                if(ncount == 0)
                    return;

                // Catalog options are read from the first item only; OnShowPage gave every item
                // the same flag and parent, and the name is used only when there is a single item.
                IConvertParameters convertParams = convertCollection.GetItem(0);

                int bAddToIC;
                ITreeItems parent = null;
                string destinationName = "";
                convertParams.GetICOptions(out bAddToIC, out parent, out destinationName);

                string dest;
                if (bCancelled)
                {
                    nStage--;
                    for (int nItem = nStage; nItem < ncount; nItem++)
                    {
                        convertCollection.GetItem(nItem).GetDestImagePath(out dest);
                        EngineHelper.DeleteImageFile(dest);
                    }
                }
               
                // Without a cancel, nStage is used as passed, so the items with index below it are
                // added.
                if (bAddToIC == 1)
                {
                    IImageCatalog imageCatalog = BaseApp.daemonEngine.GetImageCatalog();
                    for (int nItem = 0; nItem < nStage; nItem++)
                    {
                        convertCollection.GetItem(nItem).GetDestImagePath(out dest);
                        ITreeItem item = null;
                        // AddItem creates the entry under the root folder and hands it back
                        // through the ref argument.
                        imageCatalog.AddItem(parent, ref item);
                        

                        IImageInfo info;
                        item.GetImageInfo(out info);
                        info.Path = dest;

                        //force fields in Image Information to update
                        info.Validate();

                        //if only one image was converted, use name specified from the user
                        if (ncount == 1)
                        {
                            item.Name = destinationName;
                        }
                        else
                        {
                            // With several items, each entry is named after its own output file,
                            // which may carry an "(n)" suffix, made unique within the parent
                            // folder.
                            string uniqueName="";
                            string imageFileName = System.IO.Path.GetFileNameWithoutExtension(dest);
                            parent.GetUniqueName(imageFileName, out uniqueName);

                            item.Name = uniqueName;
                        }
                    }
                }
            }
        }
    }
}
