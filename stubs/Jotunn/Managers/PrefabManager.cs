// Replacement for Jotunn's PrefabManager: template clones, custom prefabs and prefab lookup through the game's ZNetScene.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Jotunn.Managers
{
    public partial class PrefabManager
    {
        private static PrefabManager s_instance;

        static PrefabManager()
        {
            Main.EnsureStarted();
        }

        public static PrefabManager Instance
        {
            get
            {
                Main.EnsureStarted();
                if (s_instance == null)
                {
                    s_instance = new PrefabManager();
                }
                return s_instance;
            }
        }

        /// <summary>
        /// Forgets everything after the engine has destroyed all objects.
        /// </summary>

        /// <summary>Fired once, when the game's vanilla prefabs are first loaded.</summary>
        public static event Action OnVanillaPrefabsAvailable;

        /// <summary>Fired each time the custom prefabs have been added to ZNetScene.</summary>
        public static event Action OnPrefabsRegistered;

        private readonly Dictionary<string, GameObject> m_prefabs = new Dictionary<string, GameObject>();
        private readonly Dictionary<string, GameObject> m_clones = new Dictionary<string, GameObject>();
        private GameObject m_container;

        /// <summary>
        /// Inactive holder of the template clones, so their behaviours never wake.
        /// </summary>
        internal GameObject Container
        {
            get
            {
                if (m_container == null)
                {
                    m_container = new GameObject("Prefabs");
                    m_container.SetActive(false);
                    UnityEngine.Object.DontDestroyOnLoad(m_container);
                }
                return m_container;
            }
        }

        public GameObject CreateClonedPrefab(string name, string baseName)
        {
            GameObject basePrefab = GetPrefab(baseName);
            if (basePrefab == null)
            {
                JotunnLog.Warning("Cannot clone " + name + ": base prefab " + baseName + " not found");
                return null;
            }
            return CreateClonedPrefab(name, basePrefab);
        }

        public GameObject CreateClonedPrefab(string name, GameObject baseObject)
        {
            if (string.IsNullOrEmpty(name) || baseObject == null)
            {
                return null;
            }
            GameObject clone = UnityEngine.Object.Instantiate(baseObject, Container.transform);
            clone.name = name;
            m_clones[name] = clone;
            return clone;
        }

        public void AddPrefab(GameObject prefab)
        {
            if (prefab == null)
            {
                return;
            }
            m_prefabs[prefab.name] = prefab;
            if (Main.Registered)
            {
                RegisterInZNetScene(prefab);
            }
        }

        /// <summary>
        /// Finds a prefab by name: custom ones first, then the clones made here, then the game's.
        /// </summary>
        public GameObject GetPrefab(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }
            GameObject found;
            if (m_prefabs.TryGetValue(name, out found) && found != null)
            {
                return found;
            }
            if (m_clones.TryGetValue(name, out found) && found != null)
            {
                return found;
            }
            if (ZNetScene.instance != null)
            {
                found = ZNetScene.instance.GetPrefab(name);
                if (found != null)
                {
                    return found;
                }
            }
            if (ObjectDB.instance != null)
            {
                found = ObjectDB.instance.GetItemPrefab(name);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        internal void RegisterAll()
        {
            foreach (GameObject prefab in new List<GameObject>(m_prefabs.Values))
            {
                RegisterInZNetScene(prefab);
            }
        }

        internal static void RegisterInZNetScene(GameObject prefab)
        {
            ZNetScene scene = ZNetScene.instance;
            if (scene == null || prefab == null)
            {
                return;
            }
            if (scene.GetPrefab(prefab.name) == prefab)
            {
                return;
            }
            scene.m_prefabs.RemoveAll(existing => existing == null || (existing != prefab && existing.name == prefab.name));
            if (!scene.m_prefabs.Contains(prefab))
            {
                scene.m_prefabs.Add(prefab);
            }
            scene.m_namedPrefabs[prefab.name.GetStableHashCode()] = prefab;
        }

        internal static void FireVanillaPrefabsAvailable()
        {
            Main.SafeInvoke(OnVanillaPrefabsAvailable, "OnVanillaPrefabsAvailable");
        }

        internal static void FirePrefabsRegistered()
        {
            Main.SafeInvoke(OnPrefabsRegistered, "OnPrefabsRegistered");
        }
    }
}
