// The host's part: BepInEx's loader starts the plugin, the game starts and runs, each line typed on
// standard input goes to the game console until "quit", and quitting destroys the plugin.
using System.Collections.Generic;
using BepInEx;
using BepInEx.Bootstrap;
using UnityEngine;

List<BaseUnityPlugin> plugins = Chainloader.LoadPlugins(typeof(FinalMod.PathOfTheFallenPlugin).Assembly);
GameHost.Boot();

string line;
while ((line = System.Console.ReadLine()) != null && line.Trim() != "quit")
{
    GameHost.RunConsoleLine(line);
    GameHost.RunFrames(1);
}

foreach (BaseUnityPlugin plugin in plugins)
{
    Object.Destroy(plugin.gameObject);
}
EngineLoop.Step();
