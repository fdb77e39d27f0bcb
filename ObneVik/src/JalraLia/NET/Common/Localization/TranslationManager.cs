using System;
using System.Collections.Generic;

namespace JalraLia.NET.Common.Localization
{
    /// <summary>
    /// Tells the texts on screen that the UI language changed, so they read their ids again.
    /// </summary>
    public class TranslationManager
    {
        public static TranslationManager Instance { get; } = new TranslationManager();

        // Held weakly, so a text that is no longer shown is not kept alive here.
        private readonly List<WeakReference<Localizable>> _texts = new List<WeakReference<Localizable>>();
        private int _pruneAt = 64;

        public event EventHandler LanguageChanged;

        internal void Register(Localizable text)
        {
            lock (_texts)
            {
                if (_texts.Count >= _pruneAt)
                {
                    _texts.RemoveAll(w => !w.TryGetTarget(out _));
                    _pruneAt = Math.Max(64, _texts.Count * 2);
                }
                _texts.Add(new WeakReference<Localizable>(text));
            }
        }

        public void OnLanguageChanged()
        {
            var texts = new List<Localizable>();
            lock (_texts)
            {
                foreach (WeakReference<Localizable> reference in _texts)
                {
                    if (reference.TryGetTarget(out Localizable text))
                        texts.Add(text);
                }
            }
            foreach (Localizable text in texts)
                text.OnLanguageChanged();
            LanguageChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
