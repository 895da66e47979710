/*
 * Wires the RP class system into the game through Jotunn. Init shares the logger, registers
 * localization, status effects and console commands, then subscribes to the vanilla-prefab and
 * config-sync events. Shutdown removes those handlers, destroys the class selection and tree UIs
 * and clears the flag, so Init can run again. The handlers check IsActive on each call, so turning
 * the module off mutes them without unsubscribing.
 */
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using Jotunn.Managers;
using Jotunn.Utils;
using System;
using UnityEngine;

namespace PelroNix
{
    public static class RPClassesModule
    {
        private static bool s_initialized;

        public static bool IsActive =>
            FinalMod.FinalModulesConfig.EnableRPClasses == null ||
            FinalMod.FinalModulesConfig.EnableRPClasses.Value;

        public static void BindConfigs(ConfigFile config)
        {
            RPClassConfig.Bind(config);
        }

        public static void Init(ManualLogSource logger)
        {
            // Repeated calls return here until Shutdown resets s_initialized. The flag is set only
            // after every registration and subscription below has run.
            if (s_initialized) return;

            // Assign the plugin's logger reference so that existing systems log correctly
            PelroNixPlugin.ModLogger = logger;

            // Register languages and localization keys
            RPLocalization.RegisterAll();

            // Register custom status effects
            RPStatusEffectRegistry.RegisterAll();

            // Register console commands
            RPPlayerClassManager.RegisterConsoleCommands();

            // Register dynamic Prefabs (e.g. custom Rebirth Scroll item prefab)
            PrefabManager.OnVanillaPrefabsAvailable += OnVanillaPrefabsAvailable;

            // Register configuration server synchronization
            SynchronizationManager.OnConfigurationSynchronized += OnConfigSynced;

            s_initialized = true;

            if (logger != null)
            {
                logger.LogInfo("[PathOfTheFallen] RPClasses module initialized.");
            }
        }

        public static void Shutdown()
        {
            PrefabManager.OnVanillaPrefabsAvailable -= OnVanillaPrefabsAvailable;
            SynchronizationManager.OnConfigurationSynchronized -= OnConfigSynced;

            RPClassSelectionUI.DestroyUI();
            RPClassTreeUI.DestroyUI();

            s_initialized = false;
        }

        private static void OnVanillaPrefabsAvailable()
        {
            if (!IsActive) return;

            // Any exception from registering the Rebirth Scroll prefab is logged and swallowed so
            // it does not escape the event handler. Nothing is logged while ModLogger is null.
            try
            {
                RPPlayerClassManager.RegisterRebirthScrollPrefab();
            }
            catch (Exception ex)
            {
                if (PelroNixPlugin.ModLogger != null)
                {
                    PelroNixPlugin.ModLogger.LogError("Failed registering Rebirth Scroll prefab: " + ex);
                }
            }
        }

        private static void OnConfigSynced(object sender, ConfigurationSynchronizationEventArgs e)
        {
            if (!IsActive) return;

            // Vitals are refreshed only when a local player exists at sync time. Before a player
            // spawns, m_localPlayer is null and the sync does nothing here.
            var player = Player.m_localPlayer;
            if (player != null)
            {
                RPPlayerClassManager.RefreshMaxVitals(player, false);
            }
        }
    }
}
