// Starts the plugin as its host does (BepInEx's loader, then the game) in a fresh working folder,
// with what it prints kept for the test to read.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using BepInEx;
using BepInEx.Bootstrap;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PathOfTheFallen.Tests
{
    internal sealed class PluginHost : IDisposable
    {
        public const string Guid = "com.ixdatix.pathofthefallen";

        private readonly StringWriter m_output = new StringWriter();
        private readonly TextWriter m_stdout = System.Console.Out;
        private readonly List<BaseUnityPlugin> m_plugins;

        public string Folder { get; } = Directory.CreateTempSubdirectory("potf").FullName;

        public string ConfigPath => Path.Combine(Folder, "BepInEx", "config", Guid + ".cfg");

        public string Output => m_output.ToString();

        public Player Player => Player.m_localPlayer;

        /// <param name="config">Lines of a config file to lay down before the start, if any.</param>
        public PluginHost(string config = null)
        {
            // A new game in the same process: a fresh scene, cheats off.
            EngineLoop.Reset();
            Terminal.m_cheat = false;
            Directory.SetCurrentDirectory(Folder);
            if (config != null)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(ConfigPath));
                File.WriteAllText(ConfigPath, config);
            }

            System.Console.SetOut(m_output);
            m_plugins = Chainloader.LoadPlugins(typeof(FinalMod.PathOfTheFallenPlugin).Assembly);
            GameHost.Boot();
        }

        /// <summary>Types a line into the game console; returns what it printed.</summary>
        public string Run(string line)
        {
            int start = m_output.GetStringBuilder().Length;
            GameHost.RunConsoleLine(line);
            GameHost.RunFrames(1);
            return m_output.ToString().Substring(start);
        }

        /// <summary>Adds items of a prefab to the local player's inventory; returns the added item.</summary>
        public ItemDrop.ItemData Give(string prefab, int amount = 1, int quality = 1)
        {
            return Player.GetInventory().AddItem(prefab, amount, quality, 0, 0L, "");
        }

        /// <summary>How many items of a prefab the local player carries, stacks summed.</summary>
        public int Count(string prefab)
        {
            return Player.GetInventory().GetAllItems()
                .Where(i => i.m_dropPrefab != null && i.m_dropPrefab.name == prefab)
                .Sum(i => i.m_stack);
        }

        /// <summary>Places a vanilla prefab at a position as the game does, with its own network object.</summary>
        public static GameObject Spawn(string prefab, Vector3 position)
        {
            return ZNetScene.instance.SpawnObject(position, Quaternion.identity, ZNetScene.instance.GetPrefab(prefab));
        }

        /// <summary>Places a station next to the player, with each extension built beside it, and uses it, as pressing E on it does.</summary>
        public CraftingStation UseStation(string prefab, params string[] extensions)
        {
            CraftingStation station = Spawn(prefab, Player.transform.position + Vector3.forward).GetComponent<CraftingStation>();
            for (int i = 0; i < extensions.Length; i++)
            {
                Spawn(extensions[i], station.transform.position + Vector3.right * (i + 1) * 0.5f);
            }
            GameHost.RunFrames(1);
            station.Interact(Player, false, false);
            return station;
        }

        /// <summary>Selects the listed recipe for the prefab (for an upgrade, the listed item) and crafts it.</summary>
        public static bool Craft(string prefab, ItemDrop.ItemData upgrade = null)
        {
            InventoryGui gui = InventoryGui.instance;
            if (upgrade != null)
            {
                gui.OnTabUpgradePressed();
            }
            var pair = gui.GetAvailableRecipes().FirstOrDefault(p => p.Recipe.m_item.name == prefab && p.ItemData == upgrade);
            if (pair == null)
            {
                return false;
            }
            gui.SelectRecipe(pair.Recipe, upgrade);
            gui.OnCraftPressed();
            GameHost.RunFrames(150);
            return true;
        }

        /// <summary>Presses a mouse button, lets it go, and gives what it fired time to land.</summary>
        public static void Click(KeyCode button, int holdFrames = 1)
        {
            Input.SetKey(button, true);
            GameHost.RunFrames(holdFrames);
            Input.SetKey(button, false);
            GameHost.RunFrames(30);
        }

        /// <summary>Destroys the plugin as quitting the game does, so its OnDestroy runs.</summary>
        public void Stop()
        {
            foreach (BaseUnityPlugin plugin in m_plugins)
            {
                if (plugin != null)
                {
                    UnityEngine.Object.Destroy(plugin.gameObject);
                }
            }
            EngineLoop.Step();
        }

        public void Dispose()
        {
            Stop();
            EngineLoop.Reset();
            System.Console.SetOut(m_stdout);
            Directory.SetCurrentDirectory(Path.GetTempPath());
            Directory.Delete(Folder, true);
        }
    }

    /// <summary>
    /// A new start of the game: a new process that runs a public static method of a test class,
    /// so what the plugin keeps for the life of a process starts over.
    /// </summary>
    internal static class FreshStart
    {
        /// <summary>Runs the method with the argument in a new process; returns the lines it returned.</summary>
        public static string[] Run(Type type, string method, string argument)
        {
            var start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true };
            foreach (string arg in new[] { type.Assembly.Location, type.FullName, method, argument })
            {
                start.ArgumentList.Add(arg);
            }
            using Process process = Process.Start(start);
            string output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            Assert.Equal(0, process.ExitCode);
            return output.Split('\n', StringSplitOptions.RemoveEmptyEntries);
        }

        public static void Main(string[] args)
        {
            var lines = (string[])typeof(FreshStart).Assembly.GetType(args[0]).GetMethod(args[1]).Invoke(null, new object[] { args[2] });
            System.Console.Write(string.Join("\n", lines));
        }
    }
}
