// Replacement of BepInEx's plugin loader: finds each [BepInPlugin] class in an assembly and adds
// it to a new GameObject, so that its Awake runs.
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace BepInEx.Bootstrap
{
    public static partial class Chainloader
    {
        public static List<BaseUnityPlugin> LoadPlugins(Assembly assembly)
        {
            var plugins = new List<BaseUnityPlugin>();
            foreach (System.Type type in assembly.GetTypes())
            {
                if (!type.IsAbstract && typeof(BaseUnityPlugin).IsAssignableFrom(type) && type.GetCustomAttribute<BepInPlugin>() != null)
                {
                    var holder = new GameObject(type.Name);
                    Object.DontDestroyOnLoad(holder);
                    plugins.Add((BaseUnityPlugin)holder.AddComponent(type));
                }
            }
            return plugins;
        }
    }
}
