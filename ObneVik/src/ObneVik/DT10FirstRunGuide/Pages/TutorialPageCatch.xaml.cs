namespace ObneVik.DT10FirstRunGuide.Pages
{
    /// <summary>
    /// Логика взаимодействия для TutorialPageCatch.xaml
    /// </summary>
    public partial class TutorialPageCatch
    {
        #region Constructors
        /// <summary>
        /// Loads the XAML layout for this tutorial page.
        /// </summary>
        public TutorialPageCatch()
        {
            InitializeComponent();
        }
        #endregion
    }
}
