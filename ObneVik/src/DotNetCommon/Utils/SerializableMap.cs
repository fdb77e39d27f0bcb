using System.Collections.Generic;
using System.Text;

namespace DotNetCommon.Utils
{
    /// <summary>
    /// Ordered string pairs kept as one text, as the services exchange them: "key=value;" a pair,
    /// with '\', '=' and ';' inside keys and values escaped by '\', so a value may itself hold a map.
    /// </summary>
    public class SerializableMap
    {
        private readonly List<KeyValuePair<string, string>> _pairs = new List<KeyValuePair<string, string>>();

        /// <summary>
        /// A second pair with the same key replaces the value of the first.
        /// </summary>
        public void AddPair(string key, string value)
        {
            int index = _pairs.FindIndex(p => p.Key == key);
            var pair = new KeyValuePair<string, string>(key, value ?? string.Empty);
            if (index >= 0)
                _pairs[index] = pair;
            else
                _pairs.Add(pair);
        }

        public bool GetValue(string key, out string value)
        {
            int index = _pairs.FindIndex(p => p.Key == key);
            value = index >= 0 ? _pairs[index].Value : null;
            return index >= 0;
        }

        public IEnumerable<KeyValuePair<string, string>> GetMap()
        {
            return _pairs;
        }

        public void Clear()
        {
            _pairs.Clear();
        }

        public void SaveMap(out string text)
        {
            var result = new StringBuilder();
            foreach (KeyValuePair<string, string> pair in _pairs)
                result.Append(Escape(pair.Key)).Append('=').Append(Escape(pair.Value)).Append(';');
            text = result.ToString();
        }

        /// <summary>
        /// Replaces the pairs with those of the text; a pair without '=' or an unfinished last
        /// pair is skipped. Null or empty text gives an empty map.
        /// </summary>
        public void LoadMap(string text)
        {
            _pairs.Clear();
            if (string.IsNullOrEmpty(text))
                return;
            var part = new StringBuilder();
            string key = null;
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                if (c == '\\' && i + 1 < text.Length)
                    part.Append(text[++i]);
                else if (c == '=' && key == null)
                {
                    key = part.ToString();
                    part.Clear();
                }
                else if (c == ';')
                {
                    if (key != null)
                        AddPair(key, part.ToString());
                    key = null;
                    part.Clear();
                }
                else
                    part.Append(c);
            }
        }

        private static string Escape(string text)
        {
            return text.Replace("\\", "\\\\").Replace("=", "\\=").Replace(";", "\\;");
        }
    }
}
