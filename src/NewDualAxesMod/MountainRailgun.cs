/*
 * These Harmony patches give three staves their rules. The Mountain staff measures its charge
 * against its own required time and drains Eitr while drawing. It aborts the charge when Eitr runs
 * out, fires a one-shot ready animation, and fizzles any release below full charge. The Plains
 * staff has fixed Eitr and health costs, and a Plains buff cuts other spends by 30%. Miasma strips
 * resistances both in GetDamageModifiers and, through a save-strip-restore around RPC_Damage, in
 * the stored modifiers. Miasma and the Plains slow both lower movement speed, and players and
 * skeletons get a float RPC for purification and healing.
 */
using System.Linq;
using System.Reflection;
using BepInEx;
using HarmonyLib;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Managers;
using Jotunn.Utils;
using UnityEngine;
using UnityEngine.UI;
using PelroNix;

namespace NewDualAxesMod
{
    // ------------------------------------------------------------------------
    // Staff of the Mountain (Railgun)
    // ------------------------------------------------------------------------
    [HarmonyPatch(typeof(Humanoid), "GetAttackDrawPercentage")]
    public static class Humanoid_GetAttackDrawPercentage_Mountain_Patch
    {
        /// <summary>
        /// For the Mountain staff, the draw percentage is the elapsed draw time divided by the
        /// staff's required charge seconds, clamped to 0..1. For example, 1.5 s into a 3 s charge
        /// gives 0.5, and 4 s gives 1. A draw time at or below 0 (idle, or the -1 set on abort)
        /// gives 0. Other weapons fall through to vanilla.
        /// </summary>
        private static bool Prefix(Humanoid __instance, float ___m_attackDrawTime, ref float __result)
        {
            if (__instance == null)
                return true;

            ItemDrop.ItemData weapon = __instance.GetCurrentWeapon();
            if (!MagicStavesModule.IsMountainRailgun(weapon))
                return true;

            if (___m_attackDrawTime <= 0f)
            {
                __result = 0f;
                return false;
            }

            float requiredTime = MagicStavesModule.GetMountainRequiredChargeSeconds(weapon);
            __result = Mathf.Clamp01(___m_attackDrawTime / requiredTime);
            return false;
        }
    }

    [HarmonyPatch(typeof(ItemDrop.ItemData), "GetDrawEitrDrain")]
    public static class ItemData_GetDrawEitrDrain_Mountain_Patch
    {
        /// <summary>
        /// This is the per-second Eitr drain that UpdateAttackBowDraw below reads while the
        /// Mountain staff is drawn. It returns 0 while the local player is a Sorcerer whose next
        /// cast is free, and otherwise the staff's own drain value.
        /// </summary>
        private static bool Prefix(ItemDrop.ItemData __instance, ref float __result)
        {
            if (!MagicStavesModule.IsMountainRailgun(__instance))
                return true;

            // Sorcerer's free cast: Mountain draw-phase Eitr drain is zero while free-cast armed.
            if (RPClassesModule.IsActive
                && Player.m_localPlayer != null
                && RPPlayerClassManager.GetPlayerClass(Player.m_localPlayer) == RPClassType.Sorcerer
                && RPHarmonyPatches.SorcererFreeCastTracker.IsNextCastFree)
            {
                __result = 0f;
                return false;
            }

            __result = MagicStavesModule.GetMountainDrawEitrPerSec(__instance);
            return false;
        }
    }

    [HarmonyPatch(
        typeof(ItemDrop.ItemData),
        "GetTooltip",
        new System.Type[] { typeof(ItemDrop.ItemData), typeof(int), typeof(bool), typeof(float), typeof(int), typeof(bool) })]
    public static class ItemData_GetTooltip_MountainStats_Patch
    {
        // For the Mountain staff, the tooltip gets an Eitr-hold-per-second line and a charge-time
        // line computed for the requested quality level. Russian uses Cyrillic unit suffixes. The
        // format {0:0.#} prints 12.0 as "12" and 12.5 as "12.5", while {1:0.0} prints 3 as "3.0".
        private static void Postfix(ItemDrop.ItemData item, int qualityLevel, ref string __result)
        {
            if (item == null || __result == null)
                return;
            if (!MagicStavesModule.IsMountainRailgun(item))
                return;

            float eitrHoldPerSec = MagicStavesModule.GetMountainDrawEitrPerSecForQuality(qualityLevel);
            float chargeSeconds = MagicStavesModule.GetMountainRequiredChargeSecondsForQuality(qualityLevel);

            bool isRussian = MagicStavesModule.IsRussianLanguageSelected();
            string block = isRussian
                ? string.Format(
                    "\n$item_staff_mountain_eitrhold: <color=orange>{0:0.#}</color>/с\n$item_staff_mountain_chargetime: <color=orange>{1:0.0}</color> с",
                    eitrHoldPerSec,
                    chargeSeconds)
                : string.Format(
                    "\n$item_staff_mountain_eitrhold: <color=orange>{0:0.#}</color>/s\n$item_staff_mountain_chargetime: <color=orange>{1:0.0}</color> s",
                    eitrHoldPerSec,
                    chargeSeconds);

            // The block is inserted in front of the first line found, tried in this order: block
            // power, block armor, knockback, then Eitr regen modifier. The index points at that
            // line's leading newline, and the block begins with its own newline, so line breaks
            // stay intact. If none of these lines is found, the block is appended at the end.
            int insertIndex = __result.IndexOf("\n$item_blockpower:", System.StringComparison.Ordinal);
            if (insertIndex < 0)
                insertIndex = __result.IndexOf("\n$item_blockarmor:", System.StringComparison.Ordinal);
            if (insertIndex < 0)
                insertIndex = __result.IndexOf("\n$item_knockback:", System.StringComparison.Ordinal);
            if (insertIndex < 0)
                insertIndex = __result.IndexOf("\n$item_eitrregen_modifier:", System.StringComparison.Ordinal);

            if (insertIndex >= 0)
                __result = __result.Insert(insertIndex, block);
            else
                __result = __result + block;
        }
    }

    [HarmonyPatch(typeof(Player), "InMinorAction")]
    public static class Player_InMinorAction_MountainRailgun_Patch
    {
        /// <summary>
        /// While the player holds the Mountain staff and the action queue is empty, a true result
        /// is turned to false. A false result is never raised to true.
        /// </summary>
        private static void Postfix(Player __instance, ref bool __result)
        {
            if (!__result || __instance == null)
                return;

            // Never block queued attacks.
            if (__instance.GetActionQueueCount() > 0)
                return;

            ItemDrop.ItemData weapon = __instance.GetCurrentWeapon();
            if (MagicStavesModule.IsMountainRailgun(weapon))
                __result = false;
        }
    }

    [HarmonyPatch(typeof(Player), "UpdateAttackBowDraw")]
    public static class Player_UpdateAttackBowDraw_MountainEitrGate_Patch
    {
        /// <summary>
        /// This flag is one static shared by every player the patch runs for. It is set when the
        /// ready trigger has fired in the current charge, and cleared whenever the draw time is 0
        /// or below.
        /// </summary>
        private static bool s_firedReadyAnim;

        private static bool Prefix(
            Player __instance,
            ItemDrop.ItemData weapon,
            ref float ___m_attackDrawTime,
            bool ___m_attackHold,
            ZSyncAnimation ___m_zanim)
        {
            if (__instance == null || !MagicStavesModule.IsMountainRailgun(weapon))
                return true;

            // A draw time at or below 0 means no charge is running, so the next charge may fire
            // the ready trigger again.
            if (___m_attackDrawTime <= 0f)
                s_firedReadyAnim = false;
            
            string drawState = weapon.m_shared != null && weapon.m_shared.m_attack != null
                ? weapon.m_shared.m_attack.m_drawAnimationState : null;

            // If the draw was released or canceled, always unlock the charge-hold animation state.
            if (!___m_attackHold && ___m_attackDrawTime > 0f)
            {
                if (___m_zanim != null && !string.IsNullOrEmpty(drawState))
                    ___m_zanim.SetBool(drawState, false);
                return true;
            }

            // The Eitr gate only applies when the draw drains Eitr and HaveEitr(0f) is false. A
            // free cast makes the drain 0, which skips the gate entirely.
            float drain = weapon.GetDrawEitrDrain();
            if (drain > 0f && !__instance.HaveEitr(0f))
            {
                // Out of Eitr mid-charge: abort the charge.
                if (___m_attackDrawTime > 0f)
                {
                    if (__instance == Player.m_localPlayer && Hud.instance != null)
                        Hud.instance.EitrBarEmptyFlash();

                    if (___m_zanim != null && !string.IsNullOrEmpty(drawState))
                        ___m_zanim.SetBool(drawState, false);

                    __instance.StartAttack(null, false);
                    // Setting -1 marks the draw as ended, and the draw-percentage patch above
                    // reports 0 for it. Returning false skips vanilla for this call.
                    ___m_attackDrawTime = -1f;
                    s_firedReadyAnim = false;
                    return false;
                }

                // Charge hasn't started yet — just block attack-hold input.
                if (___m_attackDrawTime == 0f && !__instance.InAttack())
                {
                    if (ZInput.GetButton("Attack") || ZInput.GetButton("JoyAttack"))
                    {
                        if (__instance == Player.m_localPlayer && Hud.instance != null)
                            Hud.instance.EitrBarEmptyFlash();

                        ___m_attackDrawTime = -1f;
                        return false;
                    }
                }
            }

            return true;
        }

        // Fires the "ready" animation exactly once per charge cycle, once the charge reaches 100%.
        private static void Postfix(
            Player __instance,
            ItemDrop.ItemData weapon,
            float ___m_attackDrawTime,
            ZSyncAnimation ___m_zanim)
        {
            if (__instance == null || ___m_zanim == null || !MagicStavesModule.IsMountainRailgun(weapon))
                return;
            if (weapon.m_shared == null || weapon.m_shared.m_attack == null)
                return;

            string state = weapon.m_shared.m_attack.m_drawAnimationState;
            if (string.IsNullOrEmpty(state))
                return;

            if (___m_attackDrawTime > 0f)
            {
                float percentage = __instance.GetAttackDrawPercentage();
                // The threshold is 0.999 rather than 1 to absorb float error in the clamped ratio.
                // At full charge the draw bool is cleared on every call, but the "<state>_done"
                // trigger fires only on the first call of the charge.
                if (percentage >= 0.999f)
                {
                    ___m_zanim.SetBool(state, false);
                    if (!s_firedReadyAnim)
                    {
                        s_firedReadyAnim = true;
                        ___m_zanim.SetTrigger(state + "_done");
                    }
                }
            }
            else
            {
                // Once the draw time drops to 0 or below, the next charge can fire the ready
                // trigger again.
                s_firedReadyAnim = false;
            }
        }
    }

    [HarmonyPatch(typeof(Attack), "Start")]
    public static class Attack_Start_MountainRailgun_Patch
    {
        private static bool Prefix(Humanoid character, ItemDrop.ItemData weapon, float attackDrawPercentage, ref bool __result)
        {
            if (!MagicStavesModule.IsMountainRailgun(weapon))
                return true;

            // Enforce full cast release only. Early/canceled charge attempts fizzle.
            if (attackDrawPercentage < 0.995f)
            {
                // Returning false with __result false skips vanilla Start, so no attack is made.
                // The 0.995 threshold works on the Mountain draw percentage, so 2.98 s of a 3 s
                // charge (0.993) fizzles. Only the local player sees the center message and a
                // light burst about 1.5 units up and 0.6 units ahead along the look direction.
                if (character is Player p && p == Player.m_localPlayer)
                {
                    p.Message(MessageHud.MessageType.Center, "$msg_mtn_fizzle", 0, null);
                    MagicStavesModule.SpawnImpactBurstLight(p.transform.position + Vector3.up * 1.5f + p.GetLookDir() * 0.6f, new Color(0.4f, 0.8f, 1f, 1f), 3.0f, 1.4f, 0.25f);
                }
                __result = false;
                return false;
            }
            return true;
        }
    }


    // ------------------------------------------------------------------------
    // Staff of the Fields (Plains) - fixed cast drain
    // ------------------------------------------------------------------------
    [HarmonyPatch(typeof(Attack), "GetAttackEitr", new System.Type[] { })]
    public static class Attack_GetAttackEitr_PlainsFixedCost_Patch
    {
        // This reflection handle reads Attack's m_weapon whether it is public or not, and it is
        // looked up once. If the field is not found, the prefix below leaves vanilla unchanged.
        private static readonly System.Reflection.FieldInfo s_atkWeaponField =
            typeof(Attack).GetField("m_weapon", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic);

        // For the Plains staff, the Eitr cost is fixed at the configured value, or 75 when the
        // entry is null, no matter what vanilla would compute. It is 0 while the local player's
        // Sorcerer free cast is armed.
        private static bool Prefix(Attack __instance, ref float __result)
        {
            if (__instance == null || s_atkWeaponField == null)
                return true;

            ItemDrop.ItemData weapon = s_atkWeaponField.GetValue(__instance) as ItemDrop.ItemData;
            if (!MagicStavesModule.IsPlainsTotemStaff(weapon))
                return true;

            if (RPClassesModule.IsActive
                && Player.m_localPlayer != null
                && RPPlayerClassManager.GetPlayerClass(Player.m_localPlayer) == RPClassType.Sorcerer
                && RPHarmonyPatches.SorcererFreeCastTracker.IsNextCastFree)
            {
                __result = 0f;
                return false;
            }

            __result = MagicStavesModule.PlainsEitrCost != null ? MagicStavesModule.PlainsEitrCost.Value : 75f;
            return false;
        }
    }

    [HarmonyPatch(typeof(Attack), "GetAttackEitr", new System.Type[] { typeof(Character), typeof(ItemDrop.ItemData) })]
    public static class Attack_GetAttackEitrWithWeapon_PlainsFixedCost_Patch
    {
        // The overload that takes a character and a weapon gets the same fixed cost. Here the free
        // cast applies only when that character is the local player.
        private static bool Prefix(Character character, ItemDrop.ItemData weapon, ref float __result)
        {
            if (!MagicStavesModule.IsPlainsTotemStaff(weapon))
                return true;

            // Sorcerer's free cast: bypass Eitr for the next cast of the local player.
            if (RPClassesModule.IsActive
                && character != null
                && character == Player.m_localPlayer
                && RPPlayerClassManager.GetPlayerClass(Player.m_localPlayer) == RPClassType.Sorcerer
                && RPHarmonyPatches.SorcererFreeCastTracker.IsNextCastFree)
            {
                __result = 0f;
                return false;
            }

            __result = MagicStavesModule.PlainsEitrCost != null ? MagicStavesModule.PlainsEitrCost.Value : 75f;
            return false;
        }
    }

    [HarmonyPatch(typeof(Attack), "GetAttackHealth", new System.Type[] { })]
    public static class Attack_GetAttackHealth_PlainsFixedCost_Patch
    {
        private static readonly System.Reflection.FieldInfo s_atkWeaponField =
            typeof(Attack).GetField("m_weapon", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic);

        // For the Plains staff, the health cost is fixed at the configured value, or 50 when the
        // entry is null. No free-cast exemption applies to health.
        private static bool Prefix(Attack __instance, ref float __result)
        {
            if (__instance == null || s_atkWeaponField == null)
                return true;

            ItemDrop.ItemData weapon = s_atkWeaponField.GetValue(__instance) as ItemDrop.ItemData;
            if (!MagicStavesModule.IsPlainsTotemStaff(weapon))
                return true;

            __result = MagicStavesModule.PlainsFlatHealthCost != null ? MagicStavesModule.PlainsFlatHealthCost.Value : 50f;
            return false;
        }
    }

    // Reduce Eitr/HP costs by 30% while Plains-buffed, except for the Plains staff itself.
    [HarmonyPatch(typeof(Character), "UseEitr")]
    public static class Character_UseEitr_PlainsFieldDiscount_Patch
    {
        /// <summary>
        /// The amount is scaled before vanilla spends it, so a 40 Eitr spend while buffed becomes
        /// 28. Amounts of 0 or less are untouched, and so is any spend made while the Plains staff
        /// is the current weapon, which keeps its fixed cost undiscounted.
        /// </summary>
        private static void Prefix(Character __instance, ref float eitr)
        {
            if (eitr > 0f && __instance != null && MagicStavesModule.IsPlayerPlainsBuffed(__instance))
            {
                Humanoid humanoid = __instance as Humanoid;
                if (humanoid != null && MagicStavesModule.IsPlainsTotemStaff(humanoid.GetCurrentWeapon()))
                    return;

                eitr *= 0.7f;
            }
        }
    }

    [HarmonyPatch(typeof(Character), "TryUseEitr")]
    public static class Character_TryUseEitr_PlainsFieldDiscount_Patch
    {
        /// <summary>
        /// The same 0.7 factor applies on the check-and-spend path, so vanilla both checks and
        /// spends the discounted amount.
        /// </summary>
        private static void Prefix(Character __instance, ref float eitrUse)
        {
            if (eitrUse > 0f && __instance != null && MagicStavesModule.IsPlayerPlainsBuffed(__instance))
            {
                Humanoid humanoid = __instance as Humanoid;
                if (humanoid != null && MagicStavesModule.IsPlainsTotemStaff(humanoid.GetCurrentWeapon()))
                    return;

                eitrUse *= 0.7f;
            }
        }
    }

    [HarmonyPatch(typeof(Character), "UseHealth")]
    public static class Character_UseHealth_PlainsFieldDiscount_Patch
    {
        /// <summary>
        /// Health spends get the same factor, so 20 HP becomes 14. The Plains staff's own flat
        /// health cost is exempt through the weapon check.
        /// </summary>
        private static void Prefix(Character __instance, ref float hp)
        {
            if (hp > 0f && __instance != null && MagicStavesModule.IsPlayerPlainsBuffed(__instance))
            {
                Humanoid humanoid = __instance as Humanoid;
                if (humanoid != null && MagicStavesModule.IsPlainsTotemStaff(humanoid.GetCurrentWeapon()))
                    return;

                hp *= 0.7f;
            }
        }
    }

    // ------------------------------------------------------------------------
    // Staff of the Swamps (Miasma)
    // ------------------------------------------------------------------------

    // GetDamageModifiers is used by most ApplyDamage/GetDamageMod paths.
    [HarmonyPatch(typeof(Character), "GetDamageModifiers")]
    public static class Character_GetDamageModifiers_SwampMiasma_Patch
    {
        /// <summary>
        /// While the target is Miasma-afflicted, each of the eight damage types in the returned
        /// modifiers goes through StripResistModifier. Only the returned value is changed here.
        /// </summary>
        private static void Postfix(Character __instance, ref HitData.DamageModifiers __result)
        {
            if (__instance == null || !MagicStavesModule.IsCharacterMiasmaAfflicted(__instance))
                return;

            __result.m_blunt     = MagicStavesModule.StripResistModifier(__result.m_blunt);
            __result.m_slash     = MagicStavesModule.StripResistModifier(__result.m_slash);
            __result.m_pierce    = MagicStavesModule.StripResistModifier(__result.m_pierce);
            __result.m_fire      = MagicStavesModule.StripResistModifier(__result.m_fire);
            __result.m_frost     = MagicStavesModule.StripResistModifier(__result.m_frost);
            __result.m_lightning = MagicStavesModule.StripResistModifier(__result.m_lightning);
            __result.m_poison    = MagicStavesModule.StripResistModifier(__result.m_poison);
            __result.m_spirit    = MagicStavesModule.StripResistModifier(__result.m_spirit);
        }
    }

    // RPC_Damage reads m_damageModifiers directly, so the character's own modifiers are stripped
    // while the vanilla RPC runs and restored immediately after.
    // A frost hit on a Miasma-afflicted target also refreshes the Frost status effect.
    [HarmonyPatch(typeof(Character), "RPC_Damage")]
    public static class Character_RPCDamage_SwampMiasmaImmunityBypass_Patch
    {
        /// <summary>
        /// This struct passes data from Prefix to Postfix through Harmony's __state. It holds the
        /// modifiers as they were before stripping and whether the hit carried frost.
        /// </summary>
        public struct MiasmaRpcState
        {
            public HitData.DamageModifiers SavedMods;
            public bool HadFrostHit;
        }

        private static void Prefix(Character __instance, HitData hit, out MiasmaRpcState __state)
        {
            __state = default;
            if (__instance == null)
                return;

            // The modifiers are saved for every non-null character, afflicted or not, because
            // Postfix assigns them back in every case.
            __state.SavedMods = __instance.m_damageModifiers;

            if (!MagicStavesModule.IsCharacterMiasmaAfflicted(__instance))
                return;

            // Frost counts only above 0.05 damage. Unafflicted targets return before this line, so
            // their HadFrostHit stays false.
            __state.HadFrostHit = hit != null && hit.m_damage.m_frost > 0.05f;
            __instance.m_damageModifiers.m_blunt     = MagicStavesModule.StripResistModifier(__instance.m_damageModifiers.m_blunt);
            __instance.m_damageModifiers.m_slash     = MagicStavesModule.StripResistModifier(__instance.m_damageModifiers.m_slash);
            __instance.m_damageModifiers.m_pierce    = MagicStavesModule.StripResistModifier(__instance.m_damageModifiers.m_pierce);
            __instance.m_damageModifiers.m_fire      = MagicStavesModule.StripResistModifier(__instance.m_damageModifiers.m_fire);
            __instance.m_damageModifiers.m_frost     = MagicStavesModule.StripResistModifier(__instance.m_damageModifiers.m_frost);
            __instance.m_damageModifiers.m_lightning = MagicStavesModule.StripResistModifier(__instance.m_damageModifiers.m_lightning);
            __instance.m_damageModifiers.m_poison    = MagicStavesModule.StripResistModifier(__instance.m_damageModifiers.m_poison);
            __instance.m_damageModifiers.m_spirit    = MagicStavesModule.StripResistModifier(__instance.m_damageModifiers.m_spirit);
        }

        private static void Postfix(Character __instance, MiasmaRpcState __state)
        {
            if (__instance == null)
                return;

            // Restoring the saved modifiers first means the stripped values last only for the
            // vanilla RPC call.
            __instance.m_damageModifiers = __state.SavedMods;

            if (__state.HadFrostHit)
                ReopenFrostDoTWindow(__instance);
        }

        /// <summary>
        /// This raises the Frost effect's ttl to at least 2.4 s and then calls ResetTime on it. A
        /// remaining 1.0 s becomes 2.4, and 5 s stays 5. If the target has no SEMan or no Frost
        /// effect, nothing happens.
        /// </summary>
        private static void ReopenFrostDoTWindow(Character target)
        {
            SEMan se = target.GetSEMan();
            if (se == null)
                return;

            StatusEffect frostSE = se.GetStatusEffect(SEMan.s_statusEffectFrost);
            if (frostSE == null)
                return;

            const float kReopenMinTtl = 2.4f;
            if (frostSE.m_ttl < kReopenMinTtl)
                frostSE.m_ttl = kReopenMinTtl;
            frostSE.ResetTime();
        }
    }

    // ------------------------------------------------------------------------
    // Staff of the Swamps - purification RPC
    //
    // Registers "CWP_RPC_PurifyPlayer" on players and skeletons; the handler applies
    // purification and healing to the character locally.
    // ------------------------------------------------------------------------
    [HarmonyPatch(typeof(Character), "Awake")]
    public static class Character_Awake_PurificationRpc_Patch
    {
        /// <summary>
        /// This runs on every character's Awake. Players skip the name check, and other characters
        /// go on only if their prefab name contains "skeleton" in any letter case. Registration
        /// needs a valid ZNetView, and the RPC's float argument is passed on as the heal amount.
        /// </summary>
        private static void Postfix(Character __instance)
        {
            if (__instance == null)
                return;

            bool isPlayer = __instance is Player;
            string prefabName;
            if (!isPlayer)
            {
                prefabName = Utils.GetPrefabName(__instance.gameObject);
                if (string.IsNullOrEmpty(prefabName) || prefabName.IndexOf("skeleton", System.StringComparison.OrdinalIgnoreCase) < 0)
                    return;
            }

            ZNetView zn = __instance.GetComponent<ZNetView>();
            if (zn == null || !zn.IsValid())
                return;

            // The handler captures this character, so each registration acts on its own instance
            // whoever sent the RPC.
            Character targetRef = __instance;
            zn.Register<float>("CWP_RPC_PurifyPlayer", (sender, healAmount) =>
            {
                MagicStavesModule.ApplyPurificationAndHealCharacterLocal(targetRef, healAmount);
            });
        }
    }

    // ------------------------------------------------------------------------
    // Movement slows from Miasma and the Plains staff.
    // ------------------------------------------------------------------------
    [HarmonyPatch(typeof(SEMan), "ApplyStatusEffectSpeedMods")]
    public static class SEMan_ApplyStatusEffectSpeedMods_PlainsFieldSlow_Patch
    {
        /// <summary>
        /// These factors multiply the speed after vanilla's status-effect mods and stack with each
        /// other. A 30% Miasma slow gives ×0.7, the Plains slow gives ×0.6, and both together give
        /// 0.7 × 0.6 = 0.42 of the speed.
        /// </summary>
        private static void Postfix(Character ___m_character, ref float speed)
        {
            if (___m_character == null)
                return;

            // Miasma applies a variable slow percentage.
            if (MagicStavesModule.IsCharacterMiasmaAfflicted(___m_character))
            {
                float miasmaSlowPct = MagicStavesModule.GetCharacterMiasmaSlowPercent(___m_character);
                speed *= (1.0f - miasmaSlowPct * 0.01f);
            }

            if (MagicStavesModule.IsEnemyPlainsSlowed(___m_character))
                speed *= 0.6f;
        }
    }
}
