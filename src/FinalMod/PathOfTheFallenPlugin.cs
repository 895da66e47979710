/*
 * Binds every module's settings, then initializes and Harmony-patches only the modules whose
 * switch is on. Patching works per namespace: a module's patch classes are found by scanning this
 * assembly for types in that module's namespace, so they apply only when its switch is true.
 * Update forwards a per-frame tick to the soul extraction UI while the weapon attributes module
 * reports active. OnDestroy shuts the modules down and removes every patch made under the plugin's
 * GUID.
 */
using BepInEx;
using HarmonyLib;
using Jotunn.Utils;
using System;
using System.Collections.Generic;
using System.Reflection;
using BepInEx.Logging;
using PelroNix;
using WeaponAttributesMod;
using NewDualAxesMod;
using TorreZa;
using PelmeTec;

namespace FinalMod
{
    [BepInPlugin(PluginGUID, PluginName, PluginVersion)]
    [BepInDependency("com.jotunn.jotunn")]
    [NetworkCompatibility(CompatibilityLevel.EveryoneMustHaveMod, VersionStrictness.Minor)]
    public class PathOfTheFallenPlugin : BaseUnityPlugin
    {
        public const string PluginGUID = "com.ixdatix.pathofthefallen";
        public const string PluginName = "Valheim - Path of the Fallen";
        public const string PluginVersion = "1.1.0";

        /// <summary>
        /// Static so that static code such as PatchModuleNamespace can log. It is null until Awake
        /// runs.
        /// </summary>
        internal static ManualLogSource ModLogger;
        private Harmony m_harmony;

        private void Awake()
        {
            ModLogger = Logger;
            // Module switches are bound first because the checks below read their values.
            // Submodule configs are bound even for disabled modules, so all of their settings
            // still exist in the config file.
            FinalModulesConfig.Bind(Config);

            // Bind configs from all submodules
            RPClassesModule.BindConfigs(Config);
            WeaponAttributesPlugin.BindConfigs(Config);
            NewDualAxesPlugin.BindConfigs(Config);
            QuabenixEitrArmorPlugin.BindConfigs(Config);
            EnemyOverhaulModule.BindConfigs(Config);
            NoVegvisir.NoVegvisirPlugin.BindConfigs(Config);

            // The Harmony id is the plugin GUID, which lets UnpatchSelf later remove exactly these
            // patches.
            m_harmony = new Harmony(PluginGUID);

            if (FinalModulesConfig.EnableRPClasses.Value)
            {
                RPClassesModule.Init(Logger);
                PatchModuleNamespace(m_harmony, typeof(RPClassesModule).Namespace);
            }

            if (FinalModulesConfig.EnableWeaponAttributes.Value)
            {
                WeaponAttributesPlugin.Init(Logger);
                PatchModuleNamespace(m_harmony, typeof(WeaponAttributesPlugin).Namespace);
            }

            if (FinalModulesConfig.EnableWeaponPack.Value)
            {
                NewDualAxesPlugin.Init(Logger);
                PatchModuleNamespace(m_harmony, typeof(NewDualAxesPlugin).Namespace);
            }

            if (FinalModulesConfig.EnableEitrArmor.Value)
            {
                QuabenixEitrArmorPlugin.Init(Logger);
                PatchModuleNamespace(m_harmony, typeof(QuabenixEitrArmorPlugin).Namespace);
            }

            if (FinalModulesConfig.EnableEnemyOverhaul.Value)
            {
                EnemyOverhaulModule.Init(Logger);
                PatchModuleNamespace(m_harmony, typeof(EnemyOverhaulModule).Namespace);
            }

            if (FinalModulesConfig.EnableNoVegvisir.Value)
            {
                NoVegvisir.NoVegvisirPlugin.Init(Logger);
                PatchModuleNamespace(m_harmony, typeof(NoVegvisir.NoVegvisirPlugin).Namespace);
            }

            Logger.LogInfo($"{PluginName} v{PluginVersion} loaded successfully!");
        }

        private void Update()
        {
            if (WeaponAttributesPlugin.IsActive)
            {
                SoulExtractionUI.UpdateTick();
            }
        }

        private void OnDestroy()
        {
            // Shutdown is called for these five modules whatever their switches say, so each must
            // cope with never having been initialized.
            RPClassesModule.Shutdown();
            WeaponAttributesPlugin.Shutdown();
            NewDualAxesPlugin.Shutdown();
            QuabenixEitrArmorPlugin.Shutdown();
            EnemyOverhaulModule.Shutdown();

            if (m_harmony != null)
            {
                m_harmony.UnpatchSelf();
            }
        }

        private static void PatchModuleNamespace(Harmony harmony, string targetNamespace)
        {
            if (harmony == null || string.IsNullOrEmpty(targetNamespace))
            {
                return;
            }

            // GetTypesFromAssembly can return null entries for types that failed to load, and the
            // null check below skips them.
            Type[] types = AccessTools.GetTypesFromAssembly(typeof(PathOfTheFallenPlugin).Assembly);
            int patchedClasses = 0;
            for (int i = 0; i < types.Length; i++)
            {
                Type type = types[i];
                // The namespace must match exactly, so types in a child namespace such as
                // X.Patches are not included.
                if (type == null || type.Namespace != targetNamespace)
                {
                    continue;
                }

                try
                {
                    // Only classes carrying Harmony attributes produce entries here. Helper
                    // classes in the namespace yield an empty list and are skipped.
                    List<HarmonyMethod> harmonyMethods = HarmonyMethodExtensions.GetFromType(type);
                    if (harmonyMethods != null && harmonyMethods.Count > 0)
                    {
                        new PatchClassProcessor(harmony, type).Patch();
                        patchedClasses++;
                    }
                }
                catch (Exception ex)
                {
                    // A failure in one class is logged and the loop goes on, so the remaining
                    // classes still get patched.
                    if (ModLogger != null)
                    {
                        ModLogger.LogError($"[PathOfTheFallen] Failed patching {type.FullName}: {ex}");
                    }
                }
            }

            if (ModLogger != null)
            {
                // The count covers only classes patched without an exception. For example, three
                // attributed classes where one throws logs 2.
                ModLogger.LogInfo($"[PathOfTheFallen] Patched {patchedClasses} Harmony class(es) in namespace '{targetNamespace}'.");
            }
        }
    }
}
