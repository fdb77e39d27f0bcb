/*
 * Builds the preferences window's page list and combines the pages' change state. The constructor
 * creates five pages and subscribes to each one's OptionChanged so that IsOptionChanged and
 * ApplyButtonUacRequired are re-notified whenever any page reports an edit. Apply passes the apply
 * request to every page in list order.
 */
#region Using

using System.Collections.Generic;
using System.Windows;
using JalraLia.NET.Common.Localization;
using JalraLia.NET.Common.Utils.Clases;
using DotNetCommon;
using DotNetCommon.Utils;
using ObneVik.Preferences.View;
using ObneVik.Preferences.ViewModel.Base;

#endregion

namespace ObneVik.Preferences.ViewModel
{
    public class PrefWindowModel : NotifyPropertyChangedObject
    {

        #region Fields

        private List<PreferencesBasePage> _pages;

        #endregion

       
        #region Readonly Properties

        /// <summary>
        /// True as soon as one page reports a change; pages after it are not queried.
        /// </summary>
        public bool IsOptionChanged
        {
            get
            {
                // ReSharper disable once LoopCanBeConvertedToQuery
                foreach (var page in Pages)
                {
                    if (page.IsOptionChanged)
                    {
                        return true;
                    }
                }
                return false;
            }
          
        }
        #endregion

        public bool ApplyButtonUacRequired
        {
            get
            {
                // Index 1 is the IntegrationPage only because of the order of Add calls in the
                // constructor; reordering them makes this cast give null and the property false.
                var integrationPage = _pages[1] as IntegrationPage;
                return integrationPage != null && integrationPage.NeedUacToApply();
            }
        }

        #region Constructors

        public PrefWindowModel()
        {
            _pages = new List<PreferencesBasePage>();

            _pages.Add(new GeneralPage("PrefGeneral", new Localizable(5124)));
            _pages.Add(new IntegrationPage("PrefIntegration", new Localizable(4358)));
            _pages.Add(new ConfirmationPageVM("PrefConfirmation", new Localizable(4007)));
            _pages.Add(new DefaultImageSavePathPage("PrefDefaultFolders", new Localizable(9071)));
            _pages.Add(new ProxyPage("PrefProxy", new Localizable(5291)));
            foreach (var page in Pages)
            {
                // Pages raise OptionChanged on nearly every notification, so both aggregate
                // properties are re-read often.
                page.OptionChanged += () =>
                                           {
                                               OnPropertyChanged("IsOptionChanged");
                                               OnPropertyChanged("ApplyButtonUacRequired");
                                           };
            }
        }

        #endregion

        #region Properties
        public List<PreferencesBasePage> Pages
        {
            get
            {
                return _pages;
            }
        }
        #endregion

        /// <summary>
        /// Each page decides on its own whether to save; a page that returns early, such as
        /// ProxyPage with invalid input, does not stop the loop for the rest.
        /// </summary>
        public void Apply(bool throwErrorMessages = true)
        {
            foreach (var page in Pages)
            {
                page.Apply(throwErrorMessages);
                OnPropertyChanged("IsOptionChanged");
            }
            OnPropertyChanged("ApplyButtonUacRequired");
        }
    }
}
