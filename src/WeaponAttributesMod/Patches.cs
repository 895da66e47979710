/*
 * Hooks game methods with Harmony so that weapon enchant attributes add damage to weapon hits,
 * summon projectiles, AoE and minions, extend item tooltips, and relabel inventory slots. Most
 * hooks are postfixes that read the enchant string from the item, split it on commas, clamp the
 * level to 1..5 and pass a per-attribute value to the plugin's damage helper. Summons take a chain
 * of calls: SetupProjectile copies the staff onto the projectile, and the SpawnOnHit prefix puts
 * it in a shared static. Character.Awake reads that static, and the SpawnOnHit postfix clears it.
 * Minion hits use values stored on the attacker's ZDO under the wa_minion_* keys.
 */
using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace WeaponAttributesMod
{
    // =========================================================================
    // HARMONY PATCHES
    // =========================================================================

    [HarmonyPatch(typeof(ItemDrop.ItemData), "GetDamage", new System.Type[] { typeof(int), typeof(float) })]
    public static class Patch_ItemData_GetDamage
    {
        // Runs after the game computes damage and edits the returned struct by ref, so every
        // caller of GetDamage sees the enchant damage added.
        public static void Postfix(ItemDrop.ItemData __instance, int quality, ref HitData.DamageTypes __result)
        {
            WeaponAttributesPlugin.ApplyEnchantDamage(__instance, quality, ref __result);
        }
    }

    [HarmonyPatch(typeof(ItemDrop.ItemData), "GetTooltip",
        new System.Type[] { typeof(ItemDrop.ItemData), typeof(int), typeof(bool), typeof(float), typeof(int), typeof(bool) })]
    public static class Patch_ItemData_GetTooltip
    {
        public static void Postfix(ItemDrop.ItemData item, int qualityLevel, ref string __result)
        {
            // A null item or an inactive plugin leaves the game's tooltip text unchanged.
            if (item == null || !WeaponAttributesPlugin.IsActive) return;
            // Filled soul crystals get their own appendix and return early, so a crystal never
            // also shows an enchant block.
            if (SoulExtractionSystem.IsFilledSoulCrystal(item))
            {
                __result += SoulExtractionSystem.BuildFilledCrystalTooltipAppendix(item);
                return;
            }

            string enchant = WeaponAttributesPlugin.GetAttributeEnchantString(item);
            if (string.IsNullOrEmpty(enchant)) return;

            // Empty entries are dropped, so "A,,B," yields two attributes and a string of only
            // commas yields none.
            string[] attrs = enchant.Split(new char[] { ',' }, System.StringSplitOptions.RemoveEmptyEntries);
            if (attrs.Length == 0) return;

            // Stored levels outside 1..5 are pinned, for example 0 shows as 1 and 7 as 5.
            int level = Mathf.Clamp(WeaponAttributesPlugin.GetEnchantLevel(item), 1, 5);
            // Uses the tooltip's qualityLevel rather than item.m_quality, so a tooltip shown for
            // another quality level shows that level's bonus.
            float perAttr = WeaponAttributesPlugin.GetEnchantDamagePerAttribute(item, attrs, level, qualityLevel);
            // A non-positive bonus hides the whole block, header included.
            if (perAttr <= 0f) return;

            string sourceSuffix = "";
            // Pure summon is tested first, so a staff that passes both checks gets the summon
            // suffix.
            if (WeaponAttributesPlugin.IsPureSummonStaff(item))
                sourceSuffix = WeaponAttributesLocalization.Loc("$wa_summon_suffix");
            else if (WeaponAttributesPlugin.IsHybridSummonStaff(item))
                sourceSuffix = WeaponAttributesLocalization.Loc("$wa_roots_suffix");

            var sb = new System.Text.StringBuilder();
            sb.Append("\n<color=#A020F0>");
            sb.Append(string.Format(WeaponAttributesLocalization.Loc("$wa_tooltip_header"), level));
            sb.Append("</color>");

            // Formatted once outside the loop because every attribute line shows the same value.
            string perAttrStr = WeaponAttributesPlugin.FormatEnchantValue(perAttr);
            for (int i = 0; i < attrs.Length; i++)
            {
                string attr = WeaponAttributesPlugin.GetAttributeNameLocalized(attrs[i]);
                // With two attributes and a bonus that formats as "12", this appends two indented
                // lines, each ending in a cyan "+12".
                sb.Append(string.Format("\n  {0}{1}: <color=#00FFFF>+{2}</color>", attr, sourceSuffix, perAttrStr));
            }

            __result += sb.ToString();
        }
    }

    [HarmonyPatch(typeof(SpawnAbility), "SetupAoe", new System.Type[] { typeof(Character), typeof(Vector3) })]
    public static class Patch_SpawnAbility_SetupAoe
    {
        // Looked up once by reflection; if the field is missing this stays null and the postfix
        // does nothing.
        static readonly System.Reflection.FieldInfo s_weaponField =
            typeof(SpawnAbility).GetField("m_weapon",
                System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic);

        public static void Postfix(SpawnAbility __instance, Character owner)
        {
            if (__instance == null || owner == null || s_weaponField == null || !WeaponAttributesPlugin.IsActive) return;
            // The as-cast yields null when the field is unset or holds something other than an
            // ItemData, and then nothing is imbued.
            var weapon = s_weaponField.GetValue(__instance) as ItemDrop.ItemData;
            if (weapon != null)
                WeaponAttributesPlugin.TryImbueSummonedCharacter(owner, weapon);
        }
    }

    [HarmonyPatch(typeof(SpawnAbility), "SetupProjectile", new System.Type[] { typeof(Projectile), typeof(Vector3) })]
    public static class Patch_SpawnAbility_SetupProjectile
    {
        static readonly System.Reflection.FieldInfo s_spawnWeaponField =
            typeof(SpawnAbility).GetField("m_weapon",
                System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic);
        static readonly System.Reflection.FieldInfo s_projWeaponField =
            typeof(Projectile).GetField("m_weapon",
                System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic);

        public static void Postfix(SpawnAbility __instance, Projectile projectile)
        {
            if (__instance == null || projectile == null || s_spawnWeaponField == null || !WeaponAttributesPlugin.IsActive) return;
            var weapon = s_spawnWeaponField.GetValue(__instance) as ItemDrop.ItemData;
            if (weapon == null) return;

            // Copying the staff onto the projectile lets the SpawnOnHit prefix recover it later;
            // this runs even for unenchanted staffs.
            if (s_projWeaponField != null) s_projWeaponField.SetValue(projectile, weapon);

            string enchant = WeaponAttributesPlugin.GetAttributeEnchantString(weapon);
            if (!string.IsNullOrEmpty(enchant))
            {
                string[] attrs = enchant.Split(new char[] { ',' }, System.StringSplitOptions.RemoveEmptyEntries);
                int level = Mathf.Clamp(WeaponAttributesPlugin.GetEnchantLevel(weapon), 1, 5);
                // No tooltip quality exists here, so the weapon's own m_quality sets the bonus.
                float perAttr = WeaponAttributesPlugin.GetEnchantDamagePerAttribute(weapon, attrs, level, weapon.m_quality);
                // Adds the bonus for each attribute directly into the projectile's damage struct.
                WeaponAttributesPlugin.AddEnchantAttributesToDamageTypes(attrs, perAttr, ref projectile.m_damage);
            }
        }
    }

    [HarmonyPatch(typeof(Aoe), "Setup",
        new System.Type[] { typeof(Character), typeof(Vector3), typeof(float), typeof(HitData), typeof(ItemDrop.ItemData), typeof(ItemDrop.ItemData) })]
    public static class Patch_Aoe_Setup_SummonMeteor
    {
        public static void Postfix(Aoe __instance, HitData hitData, ItemDrop.ItemData item)
        {
            // Only Setup calls with a null hitData get the bonus; calls that pass a HitData are
            // left alone.
            if (__instance == null || hitData != null || item == null || !WeaponAttributesPlugin.IsActive) return;
            if (!WeaponAttributesPlugin.IsPureSummonStaff(item)) return;

            string enchant = WeaponAttributesPlugin.GetAttributeEnchantString(item);
            if (string.IsNullOrEmpty(enchant)) return;

            string[] attrs = enchant.Split(new char[] { ',' }, System.StringSplitOptions.RemoveEmptyEntries);
            int level = Mathf.Clamp(WeaponAttributesPlugin.GetEnchantLevel(item), 1, 5);
            float perAttr = WeaponAttributesPlugin.GetEnchantDamagePerAttribute(item, attrs, level, item.m_quality);
            // Adds into the AoE's own m_damage field rather than into any HitData.
            WeaponAttributesPlugin.AddEnchantAttributesToDamageTypes(attrs, perAttr, ref __instance.m_damage);
        }
    }

    [HarmonyPatch(typeof(Projectile), "SpawnOnHit", new System.Type[] { typeof(GameObject), typeof(Collider), typeof(Vector3) })]
    public static class Patch_Projectile_SpawnOnHit_SummonContext
    {
        static readonly System.Reflection.FieldInfo s_projWeaponField =
            typeof(Projectile).GetField("m_weapon",
                System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic);

        // Publishes the projectile's weapon for the length of SpawnOnHit, so any Character whose
        // Awake runs during the spawn can be imbued from it.
        public static void Prefix(Projectile __instance)
        {
            if (__instance != null && s_projWeaponField != null && WeaponAttributesPlugin.IsActive)
                WeaponAttributesPlugin.s_activeProjectileSpawnWeapon = s_projWeaponField.GetValue(__instance) as ItemDrop.ItemData;
        }
        // Clearing the static afterwards stops characters created later, outside a projectile
        // spawn, from being imbued.
        public static void Postfix() { WeaponAttributesPlugin.s_activeProjectileSpawnWeapon = null; }
    }

    [HarmonyPatch(typeof(Character), "Awake", new System.Type[] { })]
    public static class Patch_Character_Awake_SummonImbue
    {
        public static void Postfix(Character __instance)
        {
            // The static is non-null only inside SpawnOnHit, so ordinary character creation passes
            // through untouched.
            if (__instance != null && WeaponAttributesPlugin.s_activeProjectileSpawnWeapon != null && WeaponAttributesPlugin.IsActive)
                WeaponAttributesPlugin.TryImbueSummonedCharacter(__instance, WeaponAttributesPlugin.s_activeProjectileSpawnWeapon);
        }
    }

    [HarmonyPatch(typeof(Character), "Damage", new System.Type[] { typeof(HitData) })]
    public static class Patch_Character_Damage_SummonMinionEnchant
    {
        // As a prefix it changes the hit before the original Damage applies it.
        public static void Prefix(Character __instance, HitData hit)
        {
            if (!WeaponAttributesPlugin.IsActive || __instance == null || hit == null) return;
            var attacker = hit.GetAttacker();
            // Only non-player attackers are considered, since minion data lives on the summoned
            // character.
            if (attacker == null || attacker.IsPlayer()) return;

            var nview = WeaponAttributesPlugin.GetCharacterNetView(attacker);
            if (nview == null || !nview.IsValid()) return;

            var zdo = nview.GetZDO();
            if (zdo == null) return;

            // A missing key reads as 0, so characters never marked as minions stop here.
            float minionDmg = zdo.GetFloat("wa_minion_dmg", 0f);
            if (minionDmg <= 0f) return;

            bool noPvp = zdo.GetBool("wa_minion_nopvp", false);
            // With the no-PvP flag set, hits on players get no bonus, while hits on creatures
            // still do.
            if (noPvp && __instance.IsPlayer()) return;

            string minionAttrs = zdo.GetString("wa_minion_attrs", "");
            if (string.IsNullOrEmpty(minionAttrs)) return;

            var summonAttrs = minionAttrs.Split(new char[] { ',' }, System.StringSplitOptions.RemoveEmptyEntries);
            // Adds minionDmg once per stored attribute into the hit's damage.
            WeaponAttributesPlugin.AddEnchantAttributesToDamageTypes(summonAttrs, minionDmg, ref hit.m_damage);
        }
    }

    [HarmonyPatch(typeof(InventoryGrid), "UpdateGui")]
    public static class Patch_InventoryGrid_UpdateGui
    {
        /// <summary>
        /// Any child with this name under a slot icon is destroyed on every refresh.
        /// </summary>
        private const string OLD_BADGE_NAME = "WeaponAttributes_BossBadge";

        private static System.Reflection.FieldInfo m_elementsField = typeof(InventoryGrid).GetField("m_elements",
            System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
        private static System.Reflection.FieldInfo m_qualityField = typeof(InventoryElement).GetField("m_quality",
            System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic);
        private static System.Reflection.FieldInfo m_iconField = typeof(InventoryElement).GetField("m_icon",
            System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic);

        public static void Postfix(InventoryGrid __instance, Player player, ItemDrop.ItemData dragItem)
        {
            // The icon field is optional; only the element list and quality label are required.
            if (__instance == null || m_elementsField == null || m_qualityField == null) return;

            var inv = __instance.GetInventory();
            if (inv == null) return;
            var elements = m_elementsField.GetValue(__instance) as System.Collections.IList;
            if (elements == null) return;

            int width = inv.GetWidth();
            // A width of zero would make the modulo and division below invalid, so the pass stops.
            if (width <= 0) return;

            for (int i = 0; i < elements.Count; i++)
            {
                var element = elements[i];
                if (element == null) continue;

                var quality = m_qualityField.GetValue(element) as TMP_Text;

                if (m_iconField != null)
                {
                    var icon = m_iconField.GetValue(element) as Image;
                    if (icon != null)
                    {
                        var oldBadge = icon.transform.Find(OLD_BADGE_NAME);
                        if (oldBadge != null) Object.Destroy(oldBadge.gameObject);
                    }
                }

                // Treats the element list as row-major, for example width 8 and i = 19 give x = 3,
                // y = 2.
                int x = i % width;
                int y = i / width;
                var item = inv.GetItemAt(x, y);

                // Crystals are handled first and skip the weapon branch by continuing.
                if (item != null && SoulExtractionSystem.IsFilledSoulCrystal(item) && quality != null)
                {
                    string bossKey = SoulExtractionSystem.GetFilledCrystalBossKey(item);
                    int level = SoulExtractionSystem.GetFilledCrystalLevel(item);
                    string colorHex = SoulExtractionSystem.GetReadableBossColorHex(bossKey);
                    // Forces the label visible with no wrapping or clipping so the text is not cut
                    // off.
                    quality.gameObject.SetActive(true);
                    quality.enabled = true;
                    quality.textWrappingMode = TextWrappingModes.NoWrap;
                    quality.overflowMode = TextOverflowModes.Overflow;
                    // Shows the crystal level as a Roman numeral in the boss colour.
                    quality.text = string.Format("<color={0}>{1}</color>", colorHex, SoulExtractionSystem.ToRoman(level));
                    continue;
                }

                if (item != null && WeaponAttributesPlugin.IsWeapon(item))
                {
                    string attrs = WeaponAttributesPlugin.GetAttributeEnchantString(item);
                    if (!string.IsNullOrEmpty(attrs) && quality != null)
                    {
                        string bossKey = WeaponAttributesPlugin.GetEnchantBossKey(item);
                        string bossColorHex = WeaponAttributesPlugin.GetBossEnchantColor(bossKey, attrs);
                        // With no boss colour the label is left as the game set it.
                        if (!string.IsNullOrEmpty(bossColorHex))
                        {
                            int wQuality = item.m_quality;
                            int level = WeaponAttributesPlugin.GetEnchantLevel(item);
                            quality.gameObject.SetActive(true);
                            quality.enabled = true;
                            quality.textWrappingMode = TextWrappingModes.NoWrap;
                            quality.overflowMode = TextOverflowModes.Overflow;
                            // For quality 3 and enchant level 2 this shows "3" then "+2" in the
                            // boss colour.
                            quality.text = string.Format("{0}<color={1}>+{2}</color>", wQuality, bossColorHex, level);
                        }
                    }
                }
            }
        }
    }
}
