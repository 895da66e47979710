// Start-up of the Jotunn replacement: one Harmony instance that hooks the game's start so that custom content is added when the vanilla prefabs are loaded.
using System;
using HarmonyLib;

namespace Jotunn
{
    internal static partial class Main
    {
        internal const string HarmonyId = "com.jotunn.jotunn";

        private static readonly Harmony s_harmony;
        private static bool s_configSynced;

        /// <summary>True once the custom content is in the running game.</summary>
        internal static bool Registered { get; private set; }

        static Main()
        {
            s_harmony = new Harmony(HarmonyId);
            Postfix(typeof(ZNetScene), "Awake", nameof(ZNetSceneAwakePostfix));
            Postfix(typeof(ObjectDB), "Awake", nameof(ObjectDBAwakePostfix));
            Postfix(typeof(Localization), "SetLanguage", nameof(SetLanguagePostfix));
        }

        private static void Postfix(Type target, string methodName, string patchName)
        {
            System.Reflection.MethodInfo original = AccessTools.Method(target, methodName);
            if (original == null)
            {
                JotunnLog.Error("Cannot hook " + target.Name + "." + methodName + ": method not found");
                return;
            }
            HarmonyMethod patch = new HarmonyMethod(typeof(Main), patchName);
            patch.priority = Priority.VeryHigh;
            s_harmony.Patch(original, postfix: patch);
        }

        /// <summary>Touching this runs the static constructor once.</summary>
        internal static void EnsureStarted()
        {
        }

        private static void ZNetSceneAwakePostfix()
        {
            Managers.PrefabManager.Instance.RegisterAll();
            Managers.LocalizationManager.Instance.ApplyToGame();
            Managers.CommandManager.Instance.RegisterAll();
        }

        private static void SetLanguagePostfix()
        {
            Managers.LocalizationManager.Instance.ApplyToGame();
        }

        /// <summary>
        /// ObjectDB wakes after ZNetScene: all vanilla prefabs are known, so custom content is
        /// created, added to the game, and announced.
        /// </summary>
        private static void ObjectDBAwakePostfix(ObjectDB __instance)
        {
            if (ZNetScene.instance == null)
            {
                return;
            }
            Registered = false;
            // As in Jotunn, on every start of the game's object database, not once.
            Managers.PrefabManager.FireVanillaPrefabsAvailable();

            Managers.ItemManager.Instance.RegisterAll(__instance);
            Managers.PieceManager.Instance.RegisterAll();
            Managers.PrefabManager.Instance.RegisterAll();
            Managers.LocalizationManager.Instance.ApplyToGame();
            Managers.CommandManager.Instance.RegisterAll();
            Registered = true;

            Managers.ItemManager.FireItemsRegistered();
            Managers.PieceManager.FirePiecesRegistered();
            Managers.PrefabManager.FirePrefabsRegistered();

            if (!s_configSynced)
            {
                s_configSynced = true;
                Managers.SynchronizationManager.FireConfigurationSynchronized(true);
            }
        }

        /// <summary>
        /// Calls each handler of an event on its own, so one failing handler does not stop the rest.
        /// </summary>
        internal static void SafeInvoke(Action action, string eventName)
        {
            if (action == null)
            {
                return;
            }
            foreach (Delegate handler in action.GetInvocationList())
            {
                try
                {
                    ((Action)handler)();
                }
                catch (Exception ex)
                {
                    JotunnLog.Error("Exception in " + eventName + ": " + ex);
                }
            }
        }
    }
}
