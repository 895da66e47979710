/*
 * Removes or disables vegvisir guide stones in the world, sparing any that can be tied to Hildir.
 * Harmony postfixes on ZNetScene.CreateObject and Room.Awake pass new objects to CleanVegvisir.
 * For CreateObject this happens only after a name and component pre-filter. CleanVegvisir then
 * either destroys each vegvisir's whole GameObject or strips just its Vegvisir component, as
 * DestroyEntireStructure says. Prefixes on Vegvisir.Interact and GetHoverText skip the game's own
 * code for non-Hildir stones that still exist. Each path checks IsActive and uses
 * IsHildirVegvisir, so the same exemption holds everywhere.
 */
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using System;
using UnityEngine;

namespace NoVegvisir
{
    public static class NoVegvisirPlugin
    {
        public static ConfigEntry<bool> DestroyEntireStructure;

        /// <summary>
        /// A null entry, before FinalModulesConfig binds it, still counts as on; only a bound entry
        /// set to false turns the module off.
        /// </summary>
        public static bool IsActive =>
            FinalMod.FinalModulesConfig.EnableNoVegvisir == null ||
            FinalMod.FinalModulesConfig.EnableNoVegvisir.Value;

        public static void BindConfigs(ConfigFile config)
        {
            // The ConfigurationManagerAttributes object, passed as the description's tag, marks
            // the entry as admin-only.
            var adminOnly = new ConfigurationManagerAttributes { IsAdminOnly = true };

            // Defaults to true, so whole vegvisir objects are removed unless the setting is
            // changed. CleanVegvisir reads Value on every call, so a change applies to objects
            // handled afterward.
            DestroyEntireStructure = config.Bind(
                "06. No Vegvisir",
                "DestroyEntireGameObject",
                true,
                new ConfigDescription(
                    "Если true, полностью удаляет 3D-модель и объект вегвизира из мира. Если false, оставляет камень, но блокирует взаимодействие с ним.",
                    null,
                    adminOnly));
        }

        public static void Init(ManualLogSource logger)
        {
            if (logger != null)
            {
                logger.LogInfo("[PathOfTheFallen] NoVegvisir module initialized.");
            }
        }

        /// <summary>
        /// Treats a vegvisir as Hildir's if "hildir" appears, case-insensitively, in its name,
        /// hover name, use text, any listed location's name or pin name, or the name of its
        /// GameObject or any ancestor. A transform named "HildirCamp" would match. The first hit
        /// returns true, and a null vegvisir returns false, so it is not exempt.
        /// </summary>
        public static bool IsHildirVegvisir(Vegvisir veg)
        {
            if (veg == null) return false;

            // Проверяем имя и информационные поля напрямую
            if (!string.IsNullOrEmpty(veg.m_name) && veg.m_name.IndexOf("hildir", StringComparison.OrdinalIgnoreCase) >= 0)
                return true;
            if (!string.IsNullOrEmpty(veg.m_hoverName) && veg.m_hoverName.IndexOf("hildir", StringComparison.OrdinalIgnoreCase) >= 0)
                return true;
            if (!string.IsNullOrEmpty(veg.m_useText) && veg.m_useText.IndexOf("hildir", StringComparison.OrdinalIgnoreCase) >= 0)
                return true;

            // Проверяем список местоположений вегвизира
            if (veg.m_locations != null)
            {
                for (int i = 0; i < veg.m_locations.Count; i++)
                {
                    var vloc = veg.m_locations[i];
                    if (vloc != null)
                    {
                        if (!string.IsNullOrEmpty(vloc.m_locationName) && vloc.m_locationName.IndexOf("hildir", StringComparison.OrdinalIgnoreCase) >= 0)
                            return true;
                        if (!string.IsNullOrEmpty(vloc.m_pinName) && vloc.m_pinName.IndexOf("hildir", StringComparison.OrdinalIgnoreCase) >= 0)
                            return true;
                    }
                }
            }

            // Проверяем имена игровых объектов (перемещение по иерархии объектов Unity)
            Transform t = veg.transform;
            // Walks from the vegvisir's own transform up through every parent, so a stone inside a
            // Hildir-named hierarchy is exempt even when its own fields never mention Hildir.
            while (t != null)
            {
                if (!string.IsNullOrEmpty(t.name) && t.name.IndexOf("hildir", StringComparison.OrdinalIgnoreCase) >= 0)
                    return true;
                t = t.parent;
            }

            return false;
        }

        public static void CleanVegvisir(GameObject go)
        {
            if (go == null || !IsActive) return;

            // The true argument includes inactive children, so disabled vegvisirs are removed as
            // well.
            var vegs = go.GetComponentsInChildren<Vegvisir>(true);
            if (vegs == null || vegs.Length == 0) return;

            for (int i = 0; i < vegs.Length; i++)
            {
                var veg = vegs[i];
                if (veg == null) continue;
                if (IsHildirVegvisir(veg)) continue;

                // If the entry has not been bound yet it is null, so the else branch runs and only
                // the component is removed.
                if (DestroyEntireStructure != null && DestroyEntireStructure.Value)
                {
                    // Objects with a ZNetView go through ZNetScene.Destroy while a scene exists,
                    // keeping removal within the game's network object handling. Anything else, or
                    // anything seen before ZNetScene exists, falls back to a plain Unity destroy.
                    if (ZNetScene.instance != null &&
                        veg.gameObject.GetComponent<ZNetView>() != null)
                    {
                        ZNetScene.instance.Destroy(veg.gameObject);
                    }
                    else
                    {
                        UnityEngine.Object.Destroy(veg.gameObject);
                    }
                }
                else
                {
                    // Removing only the component keeps the stone's GameObject and model in place
                    // but leaves no Vegvisir to interact with.
                    UnityEngine.Object.Destroy(veg);
                }
            }
        }

        /// <summary>
        /// Cheap pre-filter for CreateObject results: a case-insensitive match on any listed name
        /// fragment, or a Location or Vegvisir component on the object itself, lets CleanVegvisir
        /// search it. GetComponent checks only the root, so an object holding a vegvisir only in a
        /// child passes only by its name.
        /// </summary>
        private static bool MightContainVegvisir(GameObject go)
        {
            if (go == null) return false;

            var name = go.name;
            if (string.IsNullOrEmpty(name)) return false;

            if (name.IndexOf("vegvisir", StringComparison.OrdinalIgnoreCase) >= 0 ||
                name.IndexOf("runestone", StringComparison.OrdinalIgnoreCase) >= 0 ||
                name.IndexOf("location", StringComparison.OrdinalIgnoreCase) >= 0 ||
                name.IndexOf("crypt", StringComparison.OrdinalIgnoreCase) >= 0 ||
                name.IndexOf("cave", StringComparison.OrdinalIgnoreCase) >= 0 ||
                name.IndexOf("tomb", StringComparison.OrdinalIgnoreCase) >= 0 ||
                name.IndexOf("dvergr", StringComparison.OrdinalIgnoreCase) >= 0 ||
                name.IndexOf("altar", StringComparison.OrdinalIgnoreCase) >= 0 ||
                name.IndexOf("stonecircle", StringComparison.OrdinalIgnoreCase) >= 0 ||
                name.IndexOf("ruin", StringComparison.OrdinalIgnoreCase) >= 0 ||
                name.IndexOf("tower", StringComparison.OrdinalIgnoreCase) >= 0 ||
                name.IndexOf("fortress", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                return true;
            }

            return go.GetComponent<Location>() != null || go.GetComponent<Vegvisir>() != null;
        }

        [HarmonyPatch(typeof(ZNetScene), "CreateObject")]
        public static class ZNetScene_CreateObject_Patch
        {
            [HarmonyPostfix]
            public static void Postfix(ref GameObject __result)
            {
                // __result is the instance the game just created; the filter keeps CleanVegvisir's
                // child search off most objects.
                if (__result != null && IsActive &&
                    MightContainVegvisir(__result))
                {
                    CleanVegvisir(__result);
                }
            }
        }

        [HarmonyPatch(typeof(Room), "Awake")]
        public static class Room_Awake_Patch
        {
            [HarmonyPostfix]
            public static void Postfix(Room __instance)
            {
                // Rooms skip the name filter, so every room's hierarchy is searched when it wakes.
                if (__instance != null && IsActive)
                {
                    CleanVegvisir(__instance.gameObject);
                }
            }
        }

        [HarmonyPatch(typeof(Vegvisir), "Interact")]
        public static class Vegvisir_Interact_Patch
        {
            [HarmonyPrefix]
            public static bool Prefix(Vegvisir __instance)
            {
                // Returning false makes Harmony skip the original Interact for any non-Hildir
                // vegvisir still present, such as one in an object the creation filter passed
                // over.
                if (IsActive && !IsHildirVegvisir(__instance))
                {
                    return false; // Блокирует взаимодействие с вегвизиром
                }
                return true; // Выполняется оригинал
            }
        }

        [HarmonyPatch(typeof(Vegvisir), "GetHoverText")]
        public static class Vegvisir_HoverText_Patch
        {
            [HarmonyPrefix]
            public static bool Prefix(Vegvisir __instance, ref string __result)
            {
                if (IsActive && !IsHildirVegvisir(__instance))
                {
                    // Setting __result and returning false skips the original method, so
                    // non-Hildir stones show no prompt while Hildir ones keep the normal text.
                    __result = string.Empty;
                    return false; // Возвращает пустую строку и полностью блокирует всплывающую подсказку
                }
                return true; // Отображает стандартную подсказку
            }
        }
    }
}
