/*
 * One preference page in the wizard panel, as the main window's preference commands ask for it: the page of
 * PrefWindowModel with its view; Next applies the page.
 */
using System;
using System.Windows.Controls;
using DotNetCommon.ViewModel.Wizards.Base;
using ObneVik.Preferences.View;
using ObneVik.Preferences.ViewModel;
using ObneVik.Preferences.ViewModel.Base;
using ObneVik.ViewModel.Wizards.Base;

namespace ObneVik.ViewModel.Wizards
{
    internal class PreferencesWizard : DTWizardBase
    {
        // The types in the order of PrefWindowModel's pages.
        private static readonly ProjectType[] PageTypes = { ProjectType.PreferencesGeneral, ProjectType.PreferencesIntegration,
            ProjectType.PreferencesConfirms, ProjectType.PreferencesCusFolders, ProjectType.PreferencesProxy };

        public PreferencesWizard(DTWizardHostBase host, ProjectType type)
            : base(host, type)
        {
        }

        protected override void CreatePages()
        {
            base.CreatePages();
            int index = Array.IndexOf(PageTypes, WizardType);
            PreferencesBasePage page = new PrefWindowModel().Pages[index];
            WizardNameLocalizable = page.Name;
            pages.Add(new WizardPageViewAndModel(() => MakeView(index, page), new PreferencesPageVM(this, page)));
        }

        /// <summary>The page's view on the preference page, inside the panel's view (whose context is the wizard page).</summary>
        private static UserControl MakeView(int index, PreferencesBasePage page)
        {
            UserControl view = index switch
            {
                0 => new GeneralPageView(),
                1 => new IntegrationPageView(),
                2 => new ConfirmationPageView(),
                3 => new DefaultImageSavePathPageView(),
                _ => new ProxyPageView()
            };
            view.DataContext = page;
            return new UserControl { Content = view };
        }

        private class PreferencesPageVM : DTWizardPageBaseVM
        {
            private readonly PreferencesBasePage _page;

            public PreferencesPageVM(DTWizardBase wizard, PreferencesBasePage page)
                : base(wizard)
            {
                _page = page;
            }

            public override bool MoveNextPageCommandExecute()
            {
                // The page's own check (the default folders' paths) stops the apply; its error shows as this page's.
                if (!_page.CanApply())
                {
                    ErrorText.TranslationId = _page.ErrorText.TranslationId;
                    return false;
                }
                _page.Apply(true);
                return true;
            }
        }
    }
}
