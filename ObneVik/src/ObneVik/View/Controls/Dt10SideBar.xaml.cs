/*
 * Builds a fixed list of side bar entries, binds it to the templated list box and keeps the
 * selection in step with the application's wizard. Choosing an entry, by keyboard or by mouse,
 * runs that entry's command and marks it active. Wizard change events move the selection to the
 * matching entry, or clear it for the desktop. Operation start and finish events show or hide a
 * transparent border over the list and toggle item focus. SideListBox and BlockerBorder are looked
 * up in OnApplyTemplate, so every handler that touches them needs the template to have been
 * applied first.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;
using DotNetCommon.ViewModel.Wizards.Base;
using System.Windows;
using DotNetCommon.Structs;
using System.ComponentModel;
using DotNetCommon;
using DotNetCommon.Utils;
using ObneVik.DT10SideBar;
using ObneVik.Utils;
using ObneVik.ViewModel.Wizards.Base;


namespace ObneVik.View.Controls
{
    public partial class DT10SideBar : UserControl
    {
        /// <summary>
        /// Set by Deselect just before it clears the selection. The next SelectionChanged then only
        /// clears the old item's active flag, then resets this to false and returns, so it neither
        /// reselects the old item nor runs a command.
        /// </summary>
        private bool forceDeselect;
        /// <summary>
        /// Built once by FillDT10SideBarItems. Later template applications only rebind this same
        /// collection, so the items and their active flags carry over.
        /// </summary>
        private ObservableCollection<DT10SideBarItem> _dt10SideBarItems;
        /// <summary>
        /// Null until OnApplyTemplate finds the template part.
        /// </summary>
        private ListBox SideListBox;
        private Border BlockerBorder;
        /// <summary>
        /// Loaded can fire again when the control re-enters the visual tree. This flag limits the
        /// default selection and the command line handling to the first time.
        /// </summary>
        private bool _isInitialized;
        /// <summary>
        /// Static, so one lock is shared by every instance of the side bar.
        /// </summary>
        private static readonly object fillSideBarLock = new object();

        /// <summary>
        /// Always the main window view model singleton, not this control's DataContext.
        /// </summary>
        private MainWindow.DTLiteUltraMainWindowVM _dataContext => MainWindow.DTLiteUltraMainWindowVM.Instance;

        #region DT10SideBar ctor

        public DT10SideBar()
        {
            InitializeComponent();

            this.Loaded += (s, e) =>
            {
                if (!_isInitialized)
                {
                    if (SideListBox.SelectedItem == null)
                    {
                        // Selecting the first entry raises SelectionChanged, which runs its
                        // command and marks it active.
                        SideListBox.SelectedItem = _dt10SideBarItems.FirstOrDefault();
                    }

                    _isInitialized = true;
                    // Runs once, after the default entry has been selected.
                    DTLiteUltraBaseApp.m_MainWnd.ExecuteCommandLineParameters();
                }
            };

            EventAggregator.OnWizardOperationStarted += OnWizardOperationStarted;
            EventAggregator.OnWizardOperationFinished += OnWizardOperationFinished;
            EventAggregator.OnWizardChanged += EventAggregatorOnOnWizardChanged;
            EventAggregator.OnNetworkDevicePageChanged += delegate (NetworkDevice d)
            {
                //Because we could change the panel by clicking page navigation arrows
                var selectedItem = SideListBox.SelectedItem as DT10SideBarItem;
                if (selectedItem != null)
                {
                    selectedItem.IsCurrentActiveItem = false;
                }
            };

            // When license state is saved, the active-child restore pass below runs again.
            EventAggregator.OnLicenseStateSavedAndReady += RefreshDT10SideBarItems;
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // FindName returns null when the template has no part of that name, so later code
            // checks these fields before use.
            SideListBox = this.Template.FindName("SideListBox", this) as ListBox;
            BlockerBorder = this.Template.FindName("BlockerBorder", this) as Border;

            // Called on every template application; only the first call builds the items.
            FillDT10SideBarItems();
        }

        private void FillDT10SideBarItems()
        {
            // The items already exist, so only the ItemsSource binding is renewed.
            if (_dt10SideBarItems != null)
            {
                if (SideListBox != null)
                {
                    SideListBox.ItemsSource = _dt10SideBarItems;
                }
                return;

            }
            // Each entry takes a number, a command, an icon key, the string that
            // EventAggregatorOnOnWizardChanged compares with AssocatedTypeString, null and a
            // second number. Entries appear in the order they are added.
            _dt10SideBarItems = new ObservableCollection<DT10SideBarItem>();
            _dt10SideBarItems.Add(new DT10SideBarItem(
                8654,
                 _dataContext.MainPageCatalogCommand,
                "IcoSideBarMainPage", WizardCatalogType.MainPage.ToString(),
                      null, 0));

            // Its type string "IC" is not an enum name. The wizard change handler matches it
            // literally, and selecting this entry runs HideWizardCommand.
            _dt10SideBarItems.Add(new DT10SideBarItem(
                 4783,
                 _dataContext.HideWizardCommand,
                "IcoSideBarImages", "IC",
                      null, 1));
            _dt10SideBarItems.Add(new DT10SideBarItem(
                   6318,
                    _dataContext.DrivesCatalogCommand,
                   "IcoSideBarDrives", WizardCatalogType.Drives.ToString(),
                         null, 2));

            _dt10SideBarItems.Add(new DT10SideBarItem(
                8380,
                 _dataContext.ImageEditorCatalogCommand,
                "IcoSideBarImageEditor",
                WizardCatalogType.ImageEditor.ToString(),
                      null, 3));
            _dt10SideBarItems.Add(new DT10SideBarItem(
                8154,
                 _dataContext.BurnCatalogCommand,
                "IcoSideBarBurn",
                WizardCatalogType.Burn.ToString(),
                      null, 4));
            _dt10SideBarItems.Add(new DT10SideBarItem(
                9184,
                 _dataContext.VHDCatalogCommand,
                "IcoSideBarVhd",
                WizardCatalogType.VHD.ToString(),
                      null, 5));
            _dt10SideBarItems.Add(new DT10SideBarItem(
                8903,
                 _dataContext.USBCatalogCommand,
                "IcoSideBarUsb",
                WizardCatalogType.USB.ToString(),
                      null, 6));

            // This entry matches only the exact string "License", or a project type whose mapped
            // catalog type prints as "License".
            _dt10SideBarItems.Add(new DT10SideBarItem(
                8366,
                _dataContext.ShowLicenseCommand,
                "IcoSideBarLicense",
                "License",
                null, 8));

            _dt10SideBarItems.Add(new DT10SideBarItem(
                4218,
                 _dataContext.SettingsCatalogCommand,
                "IcoSideBarSettings",
                WizardCatalogType.Settings.ToString(),
                      null, 9));

            if (SideListBox != null)
            {
                SideListBox.ItemsSource = _dt10SideBarItems;
            }
            // The collection is never empty here, so this always marks the main page entry active,
            // even if SideListBox does not exist yet.
            _dt10SideBarItems.FirstOrDefault().IsCurrentActiveItem = true;
        }

        #endregion

        #region EventAggregatorHandler

        /// <summary>
        /// Records the TranslationId of the first child that is marked active, then marks active
        /// the first child with that id. For example, if a child with id 500 is active, the second
        /// pass sets IsCurrentActiveItem on the first child whose id is 500.
        /// </summary>
        private void RefreshDT10SideBarItems()
        {
            lock (fillSideBarLock)
            {
                if (_dt10SideBarItems == null)
                {
                    FillDT10SideBarItems();
                }

#region Determine Current Selected Child Item
                // -1 means no active child was found, which treats every real id as non-negative.
                int currentActiveChildKey = -1;
                foreach (var sideBarItem in _dt10SideBarItems)
                {
                    if (sideBarItem.Children != null)
                    {
                        foreach (var sideBarItemChild in sideBarItem.Children)
                        {
                            if (sideBarItemChild.IsCurrentActiveItem)
                            {
                                currentActiveChildKey = sideBarItemChild.Name.TranslationId;
                                break;
                            }
                        }

                        // Stops scanning the remaining parents once a match has been found.
                        if (currentActiveChildKey >= 0)
                        {
                            break;
                        }
                    }
                }
                #endregion
#region Restore Current Selected Child Item
                if (currentActiveChildKey >= 0)
                {
                    foreach (var sideBarItem in _dt10SideBarItems)
                    {
                        if (sideBarItem.Children != null)
                        {
                            foreach (var sideBarItemChild in sideBarItem.Children)
                            {
                                if (sideBarItemChild.Name.TranslationId == currentActiveChildKey)
                                {
                                    sideBarItemChild.IsCurrentActiveItem = true;
                                    // Setting the key back to -1 tells the outer loop to stop as
                                    // well.
                                    currentActiveChildKey = -1;
                                    break;
                                }
                            }

                            if (currentActiveChildKey < 0)
                            {
                                break;
                            }
                        }
                    }
                }
#endregion
            }
        }

        /// <summary>
        /// The border shares the list's grid cell and is declared after it, so it sits on top and
        /// catches mouse input. Making every container unfocusable also keeps the keyboard away
        /// from the list.
        /// </summary>
        private void OnWizardOperationStarted()
        {
            if (BlockerBorder != null)
            {
                BlockerBorder.Visibility = Visibility.Visible;
                for (int i = 0; i < SideListBox.ItemContainerGenerator.Items.Count; i++)
                {
                    // Containers of items not realised yet are null.
                    if (SideListBox.ItemContainerGenerator.ContainerFromIndex(i) is ListBoxItem listItem)
                        listItem.Focusable = false;
                }
            }

        }
        
        private void OnWizardOperationFinished(ProjectType projectType, bool isCanceling, int result)
        {
            if (BlockerBorder != null)
            {
                // Reverses OnWizardOperationStarted, making the list clickable and focusable
                // again.
                BlockerBorder.Visibility = Visibility.Collapsed;
                for (int i = 0; i < SideListBox.ItemContainerGenerator.Items.Count; i++)
                {
                    if (SideListBox.ItemContainerGenerator.ContainerFromIndex(i) is ListBoxItem listItem)
                        listItem.Focusable = true;
                }
            }

        }

        private void EventAggregatorOnOnWizardChanged(string wizardProjectType)
        {
            ProjectType wizardTypeParseResult;

            BaseApp.TraceWrite("EventAggregatorOnOnWizardChanged: " + wizardProjectType);
            // A null or Desktop wizard clears the selection through Deselect, so no entry's
            // command runs.
            if (wizardProjectType == null || wizardProjectType == ProjectType.Desktop.ToString())
            {

                Deselect();
                return;
            }
            else if (wizardProjectType == "IC")
            {
                // Moving the selection to the "IC" entry raises SelectionChanged, which runs that
                // entry's command.
                if (SideListBox != null)
                {
                    SideListBox.SelectedItem = _dt10SideBarItems
                                .FirstOrDefault(item => item.AssocatedTypeString == "IC");
                }
                return;
            }
            // The parsed value is used below only when parsing succeeded.
            bool projectTypeParsed = Enum.TryParse(wizardProjectType, out wizardTypeParseResult);

            // re sync side bar items
            if (_dt10SideBarItems == null)
            {
                FillDT10SideBarItems();
                RefreshDT10SideBarItems();
            }

            // An entry matches if its string equals the raw wizard name, or if it equals the
            // catalog type that the parsed ProjectType maps to. For example, "Burn" matches the
            // Burn entry directly, while another project type name reaches an entry through
            // GetWizardCatalogTypeFromProjectType.
            var wizardSideBar = _dt10SideBarItems.FirstOrDefault(item => item.AssocatedTypeString == wizardProjectType || (projectTypeParsed && item.AssocatedTypeString == DotNetCommon.BaseAppCore.GetWizardCatalogTypeFromProjectType(wizardTypeParseResult).ToString()));

            // With no matching entry, the current selection is left unchanged.
            if (wizardSideBar != null && SideListBox != null)
            {
                // WPF raises SelectionChanged only when the selection actually changes. Choosing a
                // different entry therefore runs its command, while choosing the entry already
                // selected runs nothing.
                SideListBox.SelectedItem = wizardSideBar;
            }
        }
        #endregion


        private void Deselect()
        {
            // The flag is set only when there is a selection to clear. Otherwise no
            // SelectionChanged would fire to reset it, and the next real selection would be
            // ignored.
            if (SideListBox != null && SideListBox.SelectedItem != null)
            {
                //ignore the selectionchange because it could mess up the navigation
                forceDeselect = true;
                SideListBox.SelectedItem = null;
            }
        }

        private void Selector_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            //deselect the old item
            var oldItem = e.RemovedItems.OfType<DT10SideBarItem>().FirstOrDefault();
            // This runs before the forceDeselect check, so a forced deselect still clears the old
            // item's active flag.
            if (oldItem != null)
            {
                oldItem.IsCurrentActiveItem = false;
            }
            //ignore events if forcedeselect is true
            if (forceDeselect)
            {
                forceDeselect = false;
                return;
            }
            var listBox = (ListBox)sender;
            var item = listBox.SelectedItem as DT10SideBarItem;

            if (item == null)
            {
                // A deselection not made through Deselect puts the previous item back. That raises
                // SelectionChanged again, and the previous item's command runs again.
                if (e.RemovedItems.Count > 0)
                {
                    var deselectedItem = e.RemovedItems[0];
                    // Items that are no longer in the list are not restored.
                    if (listBox.Items.Contains(deselectedItem))
                    {
                        //reset to last item if we deselect the selection
                        listBox.SelectedItem = deselectedItem;
                    }
                }
            }
            else
            {

                if (item.Command != null)
                {
                    // Commands are always executed with a null parameter.
                    item.Command.Execute(null);
                }

                item.IsCurrentActiveItem = true;
            }
        }



        private void SideListBox_OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Clicking the entry that is already selected raises no SelectionChanged, so this
            // handler is what runs its command again.
            var item = ((ListBox)sender).SelectedItem as DT10SideBarItem;
            if (item != null)
            {
                if (item.Command != null)
                {
                    item.Command.Execute(null);
                }

                item.IsCurrentActiveItem = true;
            }
        }

    }
}
