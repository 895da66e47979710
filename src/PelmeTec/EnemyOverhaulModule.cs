/*
 * Gates the enemy overhaul on a config toggle, runs its one-time setup (localization, injuries,
 * console commands) and later resets session flags so Init can run again.
 */
using BepInEx.Configuration;
using BepInEx.Logging;

namespace PelmeTec
{
    public static class EnemyOverhaulModule
    {
        private static bool s_initialized;

        public static bool IsActive
        {
            get
            {
                var cfg = FinalMod.FinalModulesConfig.EnableEnemyOverhaul;
                // Default = true when the setting is not bound.
                return cfg == null || cfg.Value;
            }
        }

        public static void BindConfigs(ConfigFile config)
        {
            EnemyOverhaulConfig.Bind(config);
        }

        public static void Init(ManualLogSource logger)
        {
            // Repeated calls do nothing until Shutdown clears the flag.
            if (s_initialized)
                return;
            PelmeTecPlugin.ModLogger = logger;
            EnemyLocalization.RegisterAll();
            EnemyInjuryManager.RegisterAll();
            EnemyHarmonyPatches.RegisterConsoleCommands();
            // Set only after every registration, so if one throws, the next Init retries all of
            // them.
            s_initialized = true;
            if (logger != null) logger.LogInfo("[PathOfTheFallen] EnemyOverhaul module initialized.");
        }

        public static void Shutdown()
        {
            CursedDungeonSystem.ResetSessionFlag();
            ChampionSystem.ResetSessionFlag();
            s_initialized = false;
        }
    }
}
