/*
 * Runs the plugin's startup against a config file and checks, for each module in a fixed table,
 * that its switch and one of its sections are written, its startup line is logged and its Harmony
 * patches are applied. The other tests preload config text to switch a module off or to feed
 * values that fail to parse or fall outside their range, then read the file back to see what was
 * rewritten.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using HarmonyLib;
using Xunit;

namespace PathOfTheFallen.Tests
{
    public class StartTests
    {
        /// <summary>
        /// One row per module: its enable switch in the config, the namespace its patch classes
        /// live in, the line it logs once started, and one section heading it is expected to write.
        /// </summary>
        private static readonly (string Switch, string Namespace, string Initialized, string Section)[] Modules =
        {
            ("EnableRPClasses", "PelroNix", "RPClasses module initialized.", "[01. RP Classes - 0. General]"),
            ("EnableWeaponAttributes", "WeaponAttributesMod", "WeaponAttributes module initialized.", "[02. Weapon Attributes]"),
            ("EnableWeaponPack", "NewDualAxesMod", "WeaponPack module initialized.", "[03. Weapon Pack - 1. Swamp Dual Axes]"),
            ("EnableEitrArmor", "TorreZa", "EitrArmor module initialized.", "[04. Eitr Armor - 1. Black Forest Set]"),
            ("EnableEnemyOverhaul", "PelmeTec", "EnemyOverhaul module initialized.", "[05. Enemy Overhaul - 2. Combat Injuries]"),
            ("EnableNoVegvisir", "NoVegvisir", "NoVegvisir module initialized.", "[06. No Vegvisir]"),
        };

        /// <summary>Namespaces of the patch classes that the plugin's Harmony id has applied.</summary>
        private static string[] PatchedNamespaces()
        {
            return Harmony.GetAllPatchedMethods()
                .Select(Harmony.GetPatchInfo)
                .SelectMany(info => info.Prefixes.Concat(info.Postfixes).Concat(info.Transpilers).Concat(info.Finalizers))
                .Where(p => p.owner == PluginHost.Guid)
                .Select(p => p.PatchMethod.DeclaringType.Namespace)
                .Distinct()
                .ToArray();
        }

        [Fact]
        public void Start_WritesEveryModulesConfig_InitialisesAndPatchesEachModule_AndOnDestroyUnpatches()
        {
            // No preset text is passed, so the file read below holds the values the plugin writes
            // by default.
            using var host = new PluginHost();

            string config = File.ReadAllText(host.ConfigPath);
            Assert.Contains("[00. Modules]", config);
            string[] patched = PatchedNamespaces();
            foreach (var module in Modules)
            {
                Assert.Contains(module.Switch + " = true", config);
                Assert.Contains(module.Section, config);
                Assert.Contains(module.Initialized, host.Output);
                // The armour module holds no Harmony patches of its own.
                if (module.Namespace != "TorreZa")
                {
                    Assert.Contains(module.Namespace, patched);
                }
            }

            // Stopping must remove every patch owned by the plugin's id, so PatchedNamespaces is
            // empty even before the host is disposed.
            host.Stop();
            Assert.Empty(PatchedNamespaces());
        }

        [Fact]
        public void ModuleSwitchedOffInConfig_IsNeitherInitialisedNorPatched()
        {
            // The preset switches one module off; the file must keep false rather than reset it,
            // and the other modules must still start and patch.
            using var host = new PluginHost("[00. Modules]\nEnableEnemyOverhaul = false\n");

            Assert.Contains("EnableEnemyOverhaul = false", File.ReadAllText(host.ConfigPath));
            Assert.DoesNotContain("EnemyOverhaul module initialized.", host.Output);
            Assert.DoesNotContain("PelmeTec", PatchedNamespaces());
            Assert.Contains("RPClasses module initialized.", host.Output);
            Assert.Contains("PelroNix", PatchedNamespaces());
        }

        [Fact]
        public void ConfigValueThatDoesNotParse_FallsBackToTheDefault_AndOneOutsideItsRange_IsClampedToItsEnd()
        {
            // Two faulty values are preset: maybe is not a bool, and 50 lies above the
            // multiplier's range.
            using var host = new PluginHost(
                "[00. Modules]\nEnableRPClasses = maybe\n\n" +
                "[01. RP Classes - 0b. Class Evolution]\nClassXpMultiplier = 50\n");

            Assert.Contains("RPClasses module initialized.", host.Output);
            Assert.Contains("EnableRPClasses = true", File.ReadAllText(host.ConfigPath));
            // 50 is clamped to 10, the top of the range, both in the live entry and in the
            // rewritten file, while maybe is replaced by the default true so the module still
            // starts.
            Assert.Equal(10f, PelroNix.RPClassConfig.ClassXpMultiplier.Value);
            Assert.Contains("ClassXpMultiplier = 10", File.ReadAllText(host.ConfigPath));
        }
    }
}
