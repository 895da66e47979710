using System;
using HarmonyLib;
using UnityEngine;
using PelmeTec;

namespace WeaponAttributesMod
{
    [HarmonyPatch(typeof(ObjectDB), "Awake", new Type[] { })]
    public static class Patch_ObjectDB_Awake_SyncIdols
    {
        // Runs after Awake so the source items are loaded before the custom idols are refreshed
        // from them.
        public static void Postfix()
        {
            if (WeaponAttributesPlugin.IsActive)
                SacredIdolsSystem.SyncAllCustomIdolsWithDonors();
        }
    }

    // Generate drop on boss death
    [HarmonyPatch(typeof(Character), "OnDeath", new Type[] { })]
    public static class Patch_Character_OnDeath_BossDestructionIdol
    {
        public static void Prefix(Character __instance)
        {
            if (!WeaponAttributesPlugin.IsActive || __instance == null || __instance.IsPlayer())
                return;

            // Skip if the dying character is a champion
            if (ChampionSystem.IsChampion(__instance))
                return;

            ZNetView znv = __instance.GetComponent<ZNetView>();
            // Only the owner of the character (or a character without a valid network view) handles the drop
            bool isLocal = (znv == null || !znv.IsValid() || znv.IsOwner());
            // Owner-only handling keeps other peers seeing this death from spawning duplicate
            // idols.
            if (isLocal)
            {
                SacredIdolsSystem.TryDropBossDestructionIdol(__instance);
            }
        }
    }
}
