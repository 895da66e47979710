// Replacement for Jotunn's LocalizationManager: collects custom translations and hands those of the selected language to the game's Localization.
using System.Collections.Generic;
using Jotunn.Entities;

namespace Jotunn.Managers
{
    public partial class LocalizationManager
    {
        private static LocalizationManager s_instance;

        static LocalizationManager()
        {
            Main.EnsureStarted();
        }

        public static LocalizationManager Instance
        {
            get
            {
                Main.EnsureStarted();
                if (s_instance == null)
                {
                    s_instance = new LocalizationManager();
                }
                return s_instance;
            }
        }

        /// <summary>
        /// Forgets everything after the engine has destroyed all objects.
        /// </summary>

        private readonly CustomLocalization m_localization = new CustomLocalization();

        /// <summary>
        /// The translation tables of the plugin; every module of the bundle shares it.
        /// </summary>
        public CustomLocalization GetLocalization()
        {
            return m_localization;
        }

        internal static string TrimToken(string token)
        {
            if (token == null)
            {
                return string.Empty;
            }
            return token.StartsWith("$") ? token.Substring(1) : token;
        }

        /// <summary>
        /// Writes the English words, then those of the selected language over them, into the
        /// game's Localization.
        /// </summary>
        internal void ApplyToGame()
        {
            Localization game = Localization.instance;
            if (game == null)
            {
                return;
            }
            string selected = game.GetSelectedLanguage();
            ApplyTable(game, m_localization.GetTable("English"));
            if (!string.Equals(selected, "English", System.StringComparison.OrdinalIgnoreCase))
            {
                ApplyTable(game, m_localization.GetTable(selected));
            }
        }

        private static void ApplyTable(Localization game, Dictionary<string, string> table)
        {
            if (table == null)
            {
                return;
            }
            foreach (KeyValuePair<string, string> pair in table)
            {
                game.AddWord(pair.Key, pair.Value);
            }
        }
    }
}
