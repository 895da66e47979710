/*
 * Declares one admin-only on/off switch per feature module, all saved in a single config section
 * and all defaulting to enabled. Bind must run once before any entry's Value is read, since every
 * field stays null until then. The plugin reads these switches to decide which modules to
 * initialize and patch.
 */
using BepInEx.Configuration;

namespace FinalMod
{
    public static class FinalModulesConfig
    {
        /// <summary>
        /// All six entries are saved under this section. Renaming it leaves the values already in
        /// players' config files unread, so everyone falls back to the defaults.
        /// </summary>
        public const string SectionName = "00. Modules";

        public static ConfigEntry<bool> EnableRPClasses;
        public static ConfigEntry<bool> EnableWeaponAttributes;
        public static ConfigEntry<bool> EnableWeaponPack;
        public static ConfigEntry<bool> EnableEitrArmor;
        public static ConfigEntry<bool> EnableEnemyOverhaul;
        public static ConfigEntry<bool> EnableNoVegvisir;

        public static void Bind(ConfigFile config)
        {
            // One attributes instance is shared by all six entries, so each gets the same
            // admin-only flag and the same Order.
            var adminAttr = new ConfigurationManagerAttributes { IsAdminOnly = true, Order = 100 };

            EnableRPClasses = config.Bind(SectionName, "EnableRPClasses", true, new ConfigDescription("Включить модуль ролевой системы классов (RP Classes: 6 классов, пассивки, Свиток Перерождения у Хильдир).", null, adminAttr));
            EnableWeaponAttributes = config.Bind(SectionName, "EnableWeaponAttributes", true, new ConfigDescription("Включить модуль зачарования оружия душами боссов (WeaponAttributes: Стол Зачарования, 4 улучшения станции и 5 тиров чар).", null, adminAttr));
            EnableWeaponPack = config.Bind(SectionName, "EnableWeaponPack", true, new ConfigDescription("Включить модуль нового снаряжения и кулинарии (WeaponPack: 2 вида парных топоров, 5 магических посохов включая Посох Очищения и 6 блюд на Эйтр).", null, adminAttr));
            EnableEitrArmor = config.Bind(SectionName, "EnableEitrArmor", true, new ConfigDescription("Включить модуль ранней и средней магической брони на Эйтр (EitrArmor: сеты Чёрного Леса и Гор).", null, adminAttr));
            EnableEnemyOverhaul = config.Bind(SectionName, "EnableEnemyOverhaul", true, new ConfigDescription("Включить модуль усиления врагов и данжей (EnemyOverhaul: Именные Чемпионы Охоты, 6 Боевых Травм и Проклятые Запечатанные Подземелья).", null, adminAttr));
            EnableNoVegvisir = config.Bind(SectionName, "EnableNoVegvisir", true, new ConfigDescription("Включить модуль удаления рунных камней-вегвизиров боссов в мире и подземельях (NoVegvisir).", null, adminAttr));
        }
    }
}
