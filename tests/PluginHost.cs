// Starts the plugin as its host does (BepInEx's loader, then the game) in a fresh working folder,
// with what it prints kept for the test to read.
using System;
using System.Collections.Generic;
using System.IO;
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
        }
    }
}
