// Replacement for Jotunn's CustomLocalization: translation tables per language, handed to the game's Localization.
using System;
using System.Collections.Generic;

namespace Jotunn.Entities
{
    public partial class CustomLocalization
    {
        private readonly Dictionary<string, Dictionary<string, string>> m_languages =
            new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);

        public void AddTranslation(string language, Dictionary<string, string> localization)
        {
            if (string.IsNullOrEmpty(language) || localization == null)
            {
                return;
            }
            Dictionary<string, string> table;
            if (!m_languages.TryGetValue(language, out table))
            {
                table = new Dictionary<string, string>();
                m_languages[language] = table;
            }
            foreach (KeyValuePair<string, string> pair in localization)
            {
                if (!string.IsNullOrEmpty(pair.Key))
                {
                    table[Managers.LocalizationManager.TrimToken(pair.Key)] = pair.Value;
                }
            }
            Managers.LocalizationManager.Instance.ApplyToGame();
        }

        public void AddTranslation(ref string language, Dictionary<string, string> localization)
        {
            AddTranslation(language, localization);
        }

        internal Dictionary<string, string> GetTable(string language)
        {
            Dictionary<string, string> table;
            m_languages.TryGetValue(language ?? string.Empty, out table);
            return table;
        }
    }
}
