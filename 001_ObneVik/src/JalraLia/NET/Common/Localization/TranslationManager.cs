using System;

namespace JalraLia.NET.Common.Localization
{
    /// <summary>
    /// Tells the texts on screen that the UI language changed, so they read their ids again.
    /// </summary>
    public class TranslationManager
    {
        public static TranslationManager Instance { get; } = new TranslationManager();

        public event EventHandler LanguageChanged;

        public void OnLanguageChanged()
        {
            LanguageChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
