/*
 * Supplies the English and Russian text for the enemy overhaul and picks biome-themed champion
 * titles. RegisterAll pushes two token dictionaries into Jotunn's localization, and a static flag
 * makes repeat calls do nothing. IsRussian and Loc read Valheim's active Localization instance and
 * return false or the raw token when it is null. GenerateChampionIdentity seeds a System.Random
 * and asks GetPool for the Russian and English arrays of the given biome. It then draws one title
 * from each array, so one seed yields both a Russian and an English name for the same champion.
 */
using HarmonyLib;
using Jotunn.Managers;
using System;
using System.Collections.Generic;

namespace PelmeTec
{
    public static class EnemyLocalization
    {
        /// <summary>
        /// Set only after both AddTranslation calls finish, so a second RegisterAll returns early.
        /// If either call throws, the flag stays false and the next call runs the whole
        /// registration again.
        /// </summary>
        private static bool s_registered = false;

        /// <summary>
        /// False whenever Localization.instance is null. The name comparison ignores case, so
        /// "russian" or "RUSSIAN" also count as Russian.
        /// </summary>
        public static bool IsRussian()
        {
            return Localization.instance != null && string.Equals(Localization.instance.GetSelectedLanguage(), "Russian", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Returns the token unchanged when Localization.instance is null, so callers always get a
        /// string back. Otherwise the lookup is left entirely to Localization.Localize, which
        /// receives the token exactly as passed.
        /// </summary>
        public static string Loc(string token)
        {
            return Localization.instance != null ? Localization.instance.Localize(token) : token;
        }

        /// <summary>
        /// Needs LocalizationManager.Instance to exist, since GetLocalization is called on it
        /// without a null check. The language name sits in a local variable because AddTranslation
        /// takes it by ref, and a string literal cannot be passed by ref.
        /// </summary>
        public static void RegisterAll()
        {
            if (s_registered) return;

            var loc = LocalizationManager.Instance.GetLocalization();

            // 1. Register ENGLISH
            string langEng = "English";
            // Each injury has three entries: a display name, a tooltip (_tip) and a start message
            // (_start). Tooltips hold Unity rich-text tags and {0}/{1} placeholders that must be
            // filled before display. Hamstrung and eitrburn take two values, armorsunder, winded
            // and rot take one, and bleeding takes none. ceo_minimap_champ_left also takes one
            // value.
            loc.AddTranslation(ref langEng, new Dictionary<string, string>
            {
                // Status Effects
                { "ceo_se_bleeding", "Laceration" },
                { "ceo_se_bleeding_tip", "<color=#D8C8A8><i>Deep open wound causing continuous blood loss.</i></color>\n\n• Periodic Health Loss: <color=#FF6E6E>Active</color>\n• Sprint & Dodge Bleed Damage: <color=#FF6E6E>x2</color>\n• <color=#FFD278>Recovery</color>: Standing or walking accelerates clotting" },
                { "ceo_se_bleeding_start", "Lacerated" },

                { "ceo_se_hamstrung", "Pierced Tendon" },
                { "ceo_se_hamstrung_tip", "<color=#D8C8A8><i>Severely damaged leg tendon hindering mobility.</i></color>\n\n• Movement Speed: <color=#FF6E6E>-{0}%</color>\n• Jump & Dodge Stamina Cost: <color=#FF6E6E>+{1}%</color>" },
                { "ceo_se_hamstrung_start", "Pierced Tendon" },

                { "ceo_se_armorsunder", "Sundered Armor" },
                { "ceo_se_armorsunder_tip", "<color=#D8C8A8><i>Crushing impact compromised your armor plates.</i></color>\n\n• Total Armor: <color=#FF6E6E>-{0}%</color>" },
                { "ceo_se_armorsunder_start", "Sundered Armor" },

                { "ceo_se_winded", "Winded" },
                { "ceo_se_winded_tip", "<color=#D8C8A8><i>Heavy blow knocked the breath from your lungs.</i></color>\n\n• Stamina Regeneration: <color=#FF6E6E>-{0}%</color>" },
                { "ceo_se_winded_start", "Winded" },

                { "ceo_se_eitrburn", "Eitr Burn" },
                { "ceo_se_eitrburn_tip", "<color=#D8C8A8><i>Unstable arcane feedback scorching your veins.</i></color>\n\n• Eitr Regeneration: <color=#FF6E6E>-{0}%</color>\n• <color=#FF6E6E>Backlash</color>: Spending Eitr burns <color=#FF6E6E>{1}%</color> of spent Eitr from Health" },
                { "ceo_se_eitrburn_start", "Eitr Burn" },

                { "ceo_se_rot", "Putrid Rot" },
                { "ceo_se_rot_tip", "<color=#D8C8A8><i>Festering necrosis suppressing natural recovery.</i></color>\n\n• Incoming Healing & Health Regeneration: <color=#FF6E6E>-{0}%</color>" },
                { "ceo_se_rot_start", "Putrid Rot" },

                // Champion Mechanics
                { "ceo_champ_dominion_immune", "A Champion's will cannot be dominated!" },
                { "ceo_champ_guard_shattered", "Guard shattered! Only a Knight can block a Champion!" },
                { "ceo_champ_tag", "CHAMPION" },
                { "ceo_dungeon_warden_tag", "CURSED WARDEN" },
                { "ceo_cursed_mob_tag", "Cursed" },
                { "ceo_minimap_champ_left", "Champion: {0}" },
                { "ceo_cursed_enter_banner", "<color=#D44CFF>CURSED DUNGEON!</color>\n<size=78%>The exit is sealed by dark mist until the Dungeon Champion falls!</size>" },
                { "ceo_cursed_exit_locked", "<color=#FF5268>The exit is sealed by a curse! Slay the Dungeon Champion to escape!</color>" },
                { "ceo_cursed_exit_hover", "[<color=#FF5268>SEALED BY CURSE</color>]\nSlay the Cursed Champion inside to break the seal" },
                { "ceo_cursed_cleansed_banner", "<color=#7CFF9B>THE CURSE IS SHATTERED!</color>\n<size=80%>The dark mist fades and the exit is unsealed!</size>" },
                { "ceo_raven_injuries_header", "Active Combat Injuries" }
            });

            // 2. Register RUSSIAN
            string langRus = "Russian";
            // Uses exactly the same key set as the English dictionary, with placeholders in the
            // same entries. A key or placeholder added on one side needs its counterpart here, or
            // the two languages will expect a different number of values.
            loc.AddTranslation(ref langRus, new Dictionary<string, string>
            {
                // Статус-эффекты
                { "ceo_se_bleeding", "Рваная рана" },
                { "ceo_se_bleeding_tip", "<color=#D8C8A8><i>Глубокое рассечение с непрерывной потерей крови.</i></color>\n\n• Периодическая потеря здоровья: <color=#FF6E6E>Активна</color>\n• Урон кровотечения при беге и перекате: <color=#FF6E6E>x2</color>\n• <color=#FFD278>Свёртывание</color>: шаг или остановка ускоряют заживление раны" },
                { "ceo_se_bleeding_start", "Рваная рана" },

                { "ceo_se_hamstrung", "Простреленное сухожилие" },
                { "ceo_se_hamstrung_tip", "<color=#D8C8A8><i>Тяжёлое повреждение сухожилия сковывает шаг.</i></color>\n\n• Скорость передвижения: <color=#FF6E6E>-{0}%</color>\n• Расход выносливости на прыжок и перекат: <color=#FF6E6E>+{1}%</color>" },
                { "ceo_se_hamstrung_start", "Простреленное сухожилие" },

                { "ceo_se_armorsunder", "Раскол брони" },
                { "ceo_se_armorsunder_tip", "<color=#D8C8A8><i>Сокрушительный удар ослабил защитные пластины.</i></color>\n\n• Общая броня: <color=#FF6E6E>-{0}%</color>" },
                { "ceo_se_armorsunder_start", "Раскол брони" },

                { "ceo_se_winded", "Выбитое дыхание" },
                { "ceo_se_winded_tip", "<color=#D8C8A8><i>Тяжёлая контузия мешает восстановить дыхание.</i></color>\n\n• Восстановление выносливости: <color=#FF6E6E>-{0}%</color>" },
                { "ceo_se_winded_start", "Выбитое дыхание" },

                { "ceo_se_eitrburn", "Ожог Эйтра" },
                { "ceo_se_eitrburn_tip", "<color=#D8C8A8><i>Нестабильное магическое выгорание поражает сосуды.</i></color>\n\n• Восстановление Эйтра: <color=#FF6E6E>-{0}%</color>\n• <color=#FF6E6E>Отдача</color>: трата Эйтра отнимает здоровье (<color=#FF6E6E>{1}%</color> от затрат Эйтра)" },
                { "ceo_se_eitrburn_start", "Ожог Эйтра" },

                { "ceo_se_rot", "Заражение" },
                { "ceo_se_rot_tip", "<color=#D8C8A8><i>Трупный яд подавляет естественное заживление ран.</i></color>\n\n• Эффективность исцеления и восстановления здоровья: <color=#FF6E6E>-{0}%</color>" },
                { "ceo_se_rot_start", "Заражение" },

                // Механика Чемпиона
                { "ceo_champ_dominion_immune", "Волю Чемпиона невозможно подчинить!" },
                { "ceo_champ_guard_shattered", "Блок пробит! Только Рыцарь способен удержать удар Чемпиона!" },
                { "ceo_champ_tag", "ЧЕМПИОН" },
                { "ceo_dungeon_warden_tag", "СТРАЖ ПРОКЛЯТИЯ" },
                { "ceo_cursed_mob_tag", "Проклятый" },
                { "ceo_minimap_champ_left", "До чемпиона: {0}" },
                { "ceo_cursed_enter_banner", "<color=#D44CFF>ПРОКЛЯТОЕ ПОДЗЕМЕЛЬЕ!</color>\n<size=78%>Выход запечатан мглой, пока жив Чемпион этого данжа!</size>" },
                { "ceo_cursed_exit_locked", "<color=#FF5268>Выход скован проклятием! Убейте Чемпиона данжа, чтобы выбраться!</color>" },
                { "ceo_cursed_exit_hover", "[<color=#FF5268>ЗАПЕЧАТАНО ПРОКЛЯТИЕМ</color>]\nУбейте Чемпиона подземелья, чтобы разрушить печать" },
                { "ceo_cursed_cleansed_banner", "<color=#7CFF9B>ПРОКЛЯТИЕ РАЗРУШЕНО!</color>\n<size=80%>Туман рассеивается, путь наружу открыт!</size>" },
                { "ceo_raven_injuries_header", "Боевые ранения" }
            });

            s_registered = true;
        }

        // --- HEIGHTMAP BIOME CHAMPION TITLE POOLS (RUSSIAN & ENGLISH) ---
        private static readonly string[] s_rusPrefixesMeadows = { "Старый Клык", "Кровавый Рог", "Дикий Коготь", "Лесной Вожак", "Шрам Чащи" };
        private static readonly string[] s_rusPrefixesForest = { "Мшистый Череп", "Корнелом", "Гнилой Корень", "Теневой Охотник", "Страж Чащобы", "Каменный Хребет" };
        private static readonly string[] s_rusPrefixesSwamp = { "Трупный Жнец", "Болотный Палач", "Топяной Ужас", "Ржавый Клинок", "Чумной Страж", "Костяной Гнев" };
        private static readonly string[] s_rusPrefixesMountain = { "Ледяной Клык", "Лавинный Крушитель", "Северный Потрошитель", "Морозный Вожак", "Коготь Бури" };
        private static readonly string[] s_rusPrefixesPlains = { "Кровавый Тотем", "Костолом Равнин", "Безумный Палач", "Чёрный Клык", "Ярость Яглута" };
        private static readonly string[] s_rusPrefixesMist = { "Панцирный Жнец", "Пожиратель Эйтра", "Туманный Потрошитель", "Вестник Улья" };
        private static readonly string[] s_rusPrefixesAsh = { "Пепельный Палач", "Обугленный Череп", "Пламенный Разрушитель", "Жнец Изумрудного Огня" };

        /// <summary>
        /// Each English pool has the same length as its Russian counterpart: 5, 6, 6, 5, 5, 4 and 4
        /// entries from Meadows to Ash. Entries are not paired by index, because the two titles are
        /// drawn separately.
        /// </summary>
        private static readonly string[] s_engPrefixesMeadows = { "Oldfang", "Gorehorn", "Wildclaw", "Stalker", "Scarhide" };
        private static readonly string[] s_engPrefixesForest = { "Mossskull", "Rootbreaker", "Blightbark", "Shadehunter", "Thicket Warden", "Stonespike" };
        private static readonly string[] s_engPrefixesSwamp = { "Grave-Reaper", "Bog Executioner", "Mire Horror", "Rustblade", "Plaguebound", "Bonewrath" };
        private static readonly string[] s_engPrefixesMountain = { "Frostfang", "Avalanche Crusher", "Rime Ripper", "Blizzard Alpha", "Stormclaw" };
        private static readonly string[] s_engPrefixesPlains = { "Bloodtotem", "Skullcrusher", "Frenzied Butcher", "Blackfang", "Wrath-Sworn" };
        private static readonly string[] s_engPrefixesMist = { "Carapace Reaper", "Eitr-Gorged", "Mist Ripper", "Hive Executioner" };
        private static readonly string[] s_engPrefixesAsh = { "Cinder Executioner", "Charred Skull", "Flame Ravager", "Emerald Reaper" };

        /// <summary>
        /// The same seed and biome always give the same pair of titles within one runtime. The
        /// Russian draw runs first and advances the generator, so the English pick depends on it,
        /// and swapping the two draws changes which titles a given seed produces. Example with the
        /// Meadows pools of 5: rng.Next(5) returns 0–4 each time, and draws of 1 then 4 give
        /// "Кровавый Рог" and "Scarhide", which are not translations of each other.
        /// </summary>
        public static void GenerateChampionIdentity(Heightmap.Biome biome, int seed, out string rusTitle, out string engTitle)
        {
            System.Random rng = new System.Random(seed);

            string[] rusPool = GetPool(biome, true);
            string[] engPool = GetPool(biome, false);

            rusTitle = rusPool[rng.Next(rusPool.Length)];
            engTitle = engPool[rng.Next(engPool.Length)];
        }

        /// <summary>
        /// Maps a biome to its title array, and russian selects the language. AshLands and
        /// DeepNorth share the Ash arrays. Any biome not listed, such as Ocean or None, falls back
        /// to the Black Forest arrays. Every array returned is non-empty, which keeps
        /// rng.Next(Length) a valid index; an empty pool would make index 0 out of bounds.
        /// </summary>
        private static string[] GetPool(Heightmap.Biome biome, bool russian)
        {
            switch (biome)
            {
                case Heightmap.Biome.Meadows: return russian ? s_rusPrefixesMeadows : s_engPrefixesMeadows;
                case Heightmap.Biome.BlackForest: return russian ? s_rusPrefixesForest : s_engPrefixesForest;
                case Heightmap.Biome.Swamp: return russian ? s_rusPrefixesSwamp : s_engPrefixesSwamp;
                case Heightmap.Biome.Mountain: return russian ? s_rusPrefixesMountain : s_engPrefixesMountain;
                case Heightmap.Biome.Plains: return russian ? s_rusPrefixesPlains : s_engPrefixesPlains;
                case Heightmap.Biome.Mistlands: return russian ? s_rusPrefixesMist : s_engPrefixesMist;
                case Heightmap.Biome.AshLands:
                case Heightmap.Biome.DeepNorth: return russian ? s_rusPrefixesAsh : s_engPrefixesAsh;
                default: return russian ? s_rusPrefixesForest : s_engPrefixesForest;
            }
        }
    }
}
