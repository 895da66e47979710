/*
 * Adds two families of custom upgrade idols, Blessed and Destruction, for each of the 8 tiers in a
 * weapon and an armor form, as clones of the vanilla UpgraderNWeapon/UpgraderNArmor prefabs. It
 * drops them from Hunt Champions and main bosses, adds upgrade rows that use them to the upgrader
 * station's list, and carries out the upgrade itself. Init builds the name maps and defers cloning
 * to Jotunn's vanilla-prefab event, where each clone gets an outlined icon and stats copied from
 * its vanilla donor. At GUI time, rows are found and extended through reflection on InventoryGui,
 * using custom recipes cached per base recipe and idol. ExecuteCustomIdolCrafting then uses up one
 * idol and compares chances: success raises quality, while a failed Destruction upgrade keeps the
 * level and a failed Blessed upgrade resets it to 1.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using BepInEx.Configuration;
using UnityEngine;
using Jotunn.Managers;
using Jotunn.Entities;
using Jotunn.Configs;

namespace WeaponAttributesMod
{
    /// <summary>
    /// All state is static and shared by every caller; Shutdown resets only the registration flag
    /// and the recipe cache, leaving the name maps and generated icons in place.
    /// </summary>
    public static class SacredIdolsSystem
    {
        /// <summary>
        /// Tiers run from 0 to TierCount - 1; every loop that builds or syncs idol names uses this
        /// bound, giving 16 vanilla names and 32 custom prefabs.
        /// </summary>
        public const int TierCount = 8;
        /// <summary>
        /// Prepended to a vanilla idol name to form a custom prefab name, e.g. "Blessed" +
        /// "Upgrader3Weapon" gives "BlessedUpgrader3Weapon".
        /// </summary>
        public const string BlessedPrefix = "Blessed";
        public const string DestructionPrefix = "Destruction";

        /// <summary>
        /// Custom recipes are recognised only by these name prefixes, so every recipe built by
        /// GetOrCreateCustomUpgraderRecipe must start with one of them.
        /// </summary>
        public const string CustomRecipeBlessedPrefix = "Recipe_PotF_IdolBlessed__";
        public const string CustomRecipeDestrPrefix = "Recipe_PotF_IdolDestr__";

        /// <summary>
        /// Percentages from 0 to 100, clamped when read; before BindConfigs runs they are null and
        /// the drop methods fall back to 10 and 25.
        /// </summary>
        public static ConfigEntry<float> ChampionBlessedIdolDropChance;
        public static ConfigEntry<float> BossDestructionIdolDropChance;

        /// <summary>
        /// Set after a full registration pass; together with a lookup of BlessedUpgrader0Weapon it
        /// lets later prefab events skip cloning and only resync.
        /// </summary>
        private static bool s_prefabsRegistered = false;
        /// <summary>
        /// Case-insensitive maps from a vanilla idol name to its custom counterpart; membership in
        /// the Blessed map is also the test for whether a recipe's upgrader resource is a vanilla
        /// idol.
        /// </summary>
        private static readonly Dictionary<string, string> s_vanillaToBlessedPrefab = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private static readonly Dictionary<string, string> s_vanillaToDestrPrefab = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Generated outlined icons keyed by custom prefab name, so each icon is built once and
        /// reused by registration and by every later sync.
        /// </summary>
        private static readonly Dictionary<string, Sprite> s_generatedIcons = new Dictionary<string, Sprite>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Custom recipes keyed by their full recipe name, so each GUI refresh reuses the same
        /// Recipe instance for a given base recipe and idol.
        /// </summary>
        private static readonly Dictionary<string, Recipe> s_customUpgraderRecipes = new Dictionary<string, Recipe>(StringComparer.Ordinal);

        /// <summary>
        /// Reflection handles to InventoryGui members, looked up once; any of them is null when the
        /// member is absent, and every use checks for that.
        /// </summary>
        private static FieldInfo s_availableRecipesField = typeof(InventoryGui).GetField("m_availableRecipes", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
        private static FieldInfo s_recipeListBaseSizeField = typeof(InventoryGui).GetField("m_recipeListBaseSize", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
        /// <summary>
        /// Resolved lazily on the first PopulateForgeOfPotentialIdolRows call and kept afterwards.
        /// </summary>
        private static MethodInfo s_addRecipeToListMethod = null;

        /// <summary>
        /// These fields hold the GUI's pending-craft state; ResetGuiCraftState clears them before
        /// and after a custom idol upgrade.
        /// </summary>
        private static FieldInfo s_craftTimerField = typeof(InventoryGui).GetField("m_craftTimer", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
        private static FieldInfo s_craftRecipeField = typeof(InventoryGui).GetField("m_craftRecipe", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
        private static FieldInfo s_craftUpgradeItemField = typeof(InventoryGui).GetField("m_craftUpgradeItem", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
        private static FieldInfo s_multiCraftingField = typeof(InventoryGui).GetField("m_multiCrafting", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
        private static FieldInfo s_touchMultiCraftingField = typeof(InventoryGui).GetField("m_touchMultiCrafting", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
        /// <summary>
        /// Invoked through NotifyInventoryChangedSafe, which fills in default arguments for
        /// whatever parameters this method turns out to take.
        /// </summary>
        private static MethodInfo s_invChangedMethod = typeof(Inventory).GetMethod("Changed", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);

        /// <summary>
        /// One vanilla upgrade row found in the list: its recipe, the item being upgraded, that
        /// recipe's upgrader requirement, and the vanilla idol name used to look up both custom
        /// counterparts.
        /// </summary>
        private class VanillaUpgradeEntry
        {
            public Recipe BaseRecipe;
            public ItemDrop.ItemData TargetItem;
            public Piece.Requirement UpgraderReq;
            public string VanillaIdolPrefabName;
        }

        /// <summary>
        /// Must run before any drop roll reads the entries; both settings share the "02. Weapon
        /// Attributes" section.
        /// </summary>
        public static void BindConfigs(ConfigFile config)
        {
            // Marks both entries as admin-only for the configuration manager.
            var adminOnly = new ConfigurationManagerAttributes { IsAdminOnly = true };
            ChampionBlessedIdolDropChance = config.Bind("02. Weapon Attributes", "ChampionBlessedIdolDropChance", 10f,
                new ConfigDescription("Percentage chance (0-100%) for a slain Hunt Champion to drop a Blessed Idol (Battle or Protection) matching its biome tier (default 10%).", null, adminOnly));
            BossDestructionIdolDropChance = config.Bind("02. Weapon Attributes", "BossDestructionIdolDropChance", 25f,
                new ConfigDescription("Percentage chance (0-100%) for a slain Main Biome Boss to drop an Idol of Destruction (Battle or Protection) matching its biome tier (default 25%).", null, adminOnly));
        }

        /// <summary>
        /// The maps are built at once so recipe detection works early, while cloning waits for the
        /// event because it needs the vanilla idol prefabs to exist.
        /// </summary>
        public static void Init()
        {
            BuildPrefabLookupMaps();
            PrefabManager.OnVanillaPrefabsAvailable += RegisterAllIdolPrefabs;
        }

        /// <summary>
        /// Clearing the flag makes the next registration pass run in full, though
        /// RegisterSingleCustomIdol still skips any prefab name that already exists.
        /// </summary>
        public static void Shutdown()
        {
            PrefabManager.OnVanillaPrefabsAvailable -= RegisterAllIdolPrefabs;
            s_prefabsRegistered = false;
            s_customUpgraderRecipes.Clear();
        }

        /// <summary>
        /// For i = 3 this adds Upgrader3Weapon → BlessedUpgrader3Weapon and
        /// DestructionUpgrader3Weapon, and likewise for Armor, so each map ends with 16 entries.
        /// </summary>
        private static void BuildPrefabLookupMaps()
        {
            s_vanillaToBlessedPrefab.Clear();
            s_vanillaToDestrPrefab.Clear();
            for (int i = 0; i < TierCount; i++)
            {
                string wepVanilla = $"Upgrader{i}Weapon";
                string armVanilla = $"Upgrader{i}Armor";
                s_vanillaToBlessedPrefab[wepVanilla] = BlessedPrefix + wepVanilla;
                s_vanillaToBlessedPrefab[armVanilla] = BlessedPrefix + armVanilla;
                s_vanillaToDestrPrefab[wepVanilla] = DestructionPrefix + wepVanilla;
                s_vanillaToDestrPrefab[armVanilla] = DestructionPrefix + armVanilla;
            }
        }

        /// <summary>
        /// Matching is ordinal on the name prefix; a null recipe or a null name gives false.
        /// </summary>
        public static bool IsBlessedIdolRecipe(Recipe recipe) { return recipe != null && recipe.name != null && recipe.name.StartsWith(CustomRecipeBlessedPrefix, StringComparison.Ordinal); }
        public static bool IsDestructionIdolRecipe(Recipe recipe) { return recipe != null && recipe.name != null && recipe.name.StartsWith(CustomRecipeDestrPrefix, StringComparison.Ordinal); }
        public static bool IsCustomIdolRecipe(Recipe recipe) { return IsBlessedIdolRecipe(recipe) || IsDestructionIdolRecipe(recipe); }

        /// <summary>
        /// Plains and Ocean share tier 4; any biome not listed, such as None or a combined flag
        /// value, falls back to tier 1.
        /// </summary>
        public static int GetTierForBiome(Heightmap.Biome biome)
        {
            switch (biome)
            {
                case Heightmap.Biome.Meadows: return 0;
                case Heightmap.Biome.BlackForest: return 1;
                case Heightmap.Biome.Swamp: return 2;
                case Heightmap.Biome.Mountain: return 3;
                case Heightmap.Biome.Plains: case Heightmap.Biome.Ocean: return 4;
                case Heightmap.Biome.Mistlands: return 5;
                case Heightmap.Biome.AshLands: return 6;
                case Heightmap.Biome.DeepNorth: return 7;
                default: return 1;
            }
        }

        /// <summary>
        /// Returns a boss tier from 0 to 7, or -1 when the character is not a main boss. It matches
        /// the trimmed, lower-cased prefab name exactly, so a prefab named "Eikthyr" gives 0.
        /// </summary>
        public static int GetMainBossTier(Character boss)
        {
            if (boss == null || boss.IsPlayer()) return -1;
            string prefabName = Utils.GetPrefabName(boss.gameObject);
            if (string.IsNullOrEmpty(prefabName)) return -1;
            string lower = prefabName.Trim().ToLowerInvariant();

            // Names containing these substrings are rejected before the exact matches, so they
            // never earn a Destruction idol.
            if (lower.Contains("hildir") || lower.Contains("goblinbrutebros")) return -1;

            if (lower == "eikthyr") return 0;
            if (lower == "gd_king") return 1;
            if (lower == "bonemass") return 2;
            if (lower == "dragon") return 3;
            if (lower == "goblinking") return 4;
            if (lower == "seekerqueen") return 5;
            if (lower == "fader") return 6;
            // Tier 7 is considered for any name starting with "frozenking", or for any boss
            // standing in the DeepNorth biome when world generation is available.
            if (lower.StartsWith("frozenking", StringComparison.Ordinal) ||
                (boss.IsBoss() && WorldGenerator.instance != null && WorldGenerator.instance.GetBiome(boss.transform.position) == Heightmap.Biome.DeepNorth))
            {
                CharacterDrop dropComp = boss.GetComponent<CharacterDrop>();
                // Among those candidates, only "frozenking_p3" or a character with a non-empty
                // drop table yields tier 7; the rest return -1.
                if (lower == "frozenking_p3" || (dropComp != null && dropComp.m_drops != null && dropComp.m_drops.Count > 0)) { return 7; }
                else return -1;
            }
            return -1;
        }

        public static GameObject ResolveIdolPrefab(bool isDestruction, int tier, bool isWeapon)
        {
            // Out-of-range tiers are clamped, so tier 9 with isDestruction and armor resolves
            // "DestructionUpgrader7Armor".
            int clampedTier = Mathf.Clamp(tier, 0, 7);
            string wepArmStr = isWeapon ? "Weapon" : "Armor";
            string prefabKey = $"{(isDestruction ? DestructionPrefix : BlessedPrefix)}Upgrader{clampedTier}{wepArmStr}";

            GameObject obj = null;
            // The lookups are tried in order: network scene, then ObjectDB, then Jotunn's
            // PrefabManager. The first hit wins, and null means no registry has the prefab.
            if (ZNetScene.instance != null) obj = ZNetScene.instance.GetPrefab(prefabKey);
            if (obj == null && ObjectDB.instance != null) obj = ObjectDB.instance.GetItemPrefab(prefabKey);
            if (obj == null && PrefabManager.Instance != null) obj = PrefabManager.Instance.GetPrefab(prefabKey);
            return obj;
        }

        /// <summary>
        /// Rolls the Blessed idol drop for a slain champion at a caller-supplied point, picking the
        /// tier from the biome rather than from the champion.
        /// </summary>
        public static void TryDropChampionBlessedIdol(Character champion, Heightmap.Biome biome, Vector3 dropCenter)
        {
            if (!WeaponAttributesPlugin.IsActive || champion == null) return;

            float chance = ChampionBlessedIdolDropChance != null ? Mathf.Clamp(ChampionBlessedIdolDropChance.Value, 0f, 100f) : 10f;
            // When HasNearbyBeggarWithNode reports node "b2" within 35 units, the chance rises by
            // 35% with a cap at 100, e.g. 10% becomes 13.5%.
            if (PelroNix.RPBeggarEvolutionCombat.HasNearbyBeggarWithNode(champion.transform.position, 35f, "b2"))
                chance = Mathf.Min(100f, chance * 1.35f);
            // A roll from 0 to 100 that is strictly below the chance drops the idol; with a chance
            // of 13.5, a roll of 13.4 drops and 13.5 does not.
            if (chance <= 0f || UnityEngine.Random.Range(0f, 100f) >= chance) return;

            int tier = GetTierForBiome(biome);
            // Weapon and armor idols are equally likely.
            bool isWeapon = UnityEngine.Random.value < 0.5f;
            GameObject idolPrefab = ResolveIdolPrefab(false, tier, isWeapon);

            if (idolPrefab != null)
            {
                SpawnWorldIdolDrop(idolPrefab, dropCenter);
            }
        }

        /// <summary>
        /// Unlike the champion path, this applies no beggar bonus, takes the tier from the boss
        /// identity, and drops slightly above the boss's centre point.
        /// </summary>
        public static void TryDropBossDestructionIdol(Character boss)
        {
            if (!WeaponAttributesPlugin.IsActive || boss == null) return;

            // Non-boss characters return -1 here before any random roll is spent.
            int tier = GetMainBossTier(boss);
            if (tier < 0) return;

            float chance = BossDestructionIdolDropChance != null ? Mathf.Clamp(BossDestructionIdolDropChance.Value, 0f, 100f) : 25f;
            if (chance <= 0f || UnityEngine.Random.Range(0f, 100f) >= chance) return;

            bool isWeapon = UnityEngine.Random.value < 0.5f;
            GameObject idolPrefab = ResolveIdolPrefab(true, tier, isWeapon);

            if (idolPrefab != null)
            {
                Vector3 dropCenter = boss.GetCenterPoint() + Vector3.up * 0.5f;
                SpawnWorldIdolDrop(idolPrefab, dropCenter);
            }
        }

        /// <summary>
        /// Spawns one idol within 0.65 units horizontally of the centre and 0.3 units above it,
        /// with a random yaw.
        /// </summary>
        private static void SpawnWorldIdolDrop(GameObject itemPrefab, Vector3 center)
        {
            if (itemPrefab == null) return;
            Vector2 randomCircle = UnityEngine.Random.insideUnitCircle * 0.65f;
            Vector3 spawnPos = center + new Vector3(randomCircle.x, 0.3f, randomCircle.y);
            Quaternion spawnRot = Quaternion.Euler(0f, UnityEngine.Random.Range(0f, 360f), 0f);

            GameObject spawnedItemObj = UnityEngine.Object.Instantiate(itemPrefab, spawnPos, spawnRot);
            ItemDrop itemDrop = spawnedItemObj.GetComponent<ItemDrop>();
            // The prefab may carry any stack size, so the spawned copy is forced to exactly one
            // idol.
            if (itemDrop != null) itemDrop.SetStack(1);

            Rigidbody rb = spawnedItemObj.GetComponent<Rigidbody>();
            if (rb != null)
            {
                // An upward pop of 4.2 with outward speed of 2.2 times the offset; at the 0.65
                // edge, horizontal speed is about 1.43.
                rb.linearVelocity = new Vector3(randomCircle.x * 2.2f, 4.2f, randomCircle.y * 2.2f);
            }
        }

        // ------------------------------------------------------------------
        // Custom Idol Prefab Registration (Blessed & Destruction)
        // ------------------------------------------------------------------
        private static void RegisterAllIdolPrefabs()
        {
            // Runs on each vanilla-prefab event; does nothing while the plugin is inactive, and
            // logs rather than throws on any failure.
            if (!WeaponAttributesPlugin.IsActive) return;
            try
            {
                // When a pass already finished and the prefabs still exist, only stats and icons
                // are refreshed from the vanilla donors.
                if (s_prefabsRegistered && PrefabManager.Instance.GetPrefab("BlessedUpgrader0Weapon") != null)
                {
                    SyncAllCustomIdolsWithDonors();
                    return;
                }
                // The maps are rebuilt, then each tier registers a weapon and an armor pair, each
                // pair holding a Blessed and a Destruction clone.
                BuildPrefabLookupMaps();
                for (int tier = 0; tier < TierCount; tier++)
                {
                    RegisterIdolPairForVanilla(tier, true);
                    RegisterIdolPairForVanilla(tier, false);
                }
                s_prefabsRegistered = true;
                // The sync runs after registration as well, so stats are copied from ObjectDB's
                // copies of the vanilla idols when ObjectDB is up.
                SyncAllCustomIdolsWithDonors();
            }
            catch (Exception ex) { Debug.LogError($"[WeaponAttributes] Failed registering Blessed & Destruction Idols: {ex}"); }
        }

        /// <summary>
        /// Both custom idols of a pair are cloned from the same donor; if the vanilla idol is
        /// missing, "Ruby" is used, and if that is also missing the pair is skipped.
        /// </summary>
        private static void RegisterIdolPairForVanilla(int tier, bool isWeapon)
        {
            string wepArmStr = isWeapon ? "Weapon" : "Armor";
            string vanillaIdolName = $"Upgrader{tier}{wepArmStr}";

            string donorToClone = vanillaIdolName;
            if (PrefabManager.Instance.GetPrefab(donorToClone) == null)
            {
                donorToClone = "Ruby";
                if (PrefabManager.Instance.GetPrefab(donorToClone) == null) return;
            }

            RegisterSingleCustomIdol($"{BlessedPrefix}Upgrader{tier}{wepArmStr}", donorToClone, vanillaIdolName, tier, isWeapon, false);
            RegisterSingleCustomIdol($"{DestructionPrefix}Upgrader{tier}{wepArmStr}", donorToClone, vanillaIdolName, tier, isWeapon, true);
        }

        /// <summary>
        /// Creates one custom idol from the donor unless a prefab with that name already exists, so
        /// repeated passes do not duplicate it.
        /// </summary>
        private static void RegisterSingleCustomIdol(string newPrefabName, string donorToClone, string vanillaIdolName, int tier, bool isWeapon, bool isDestruction)
        {
            if (PrefabManager.Instance.GetPrefab(newPrefabName) != null) return;
            GameObject newIdolPrefab = PrefabManager.Instance.CreateClonedPrefab(newPrefabName, donorToClone);
            if (newIdolPrefab == null) return;

            string wepArmStr = isWeapon ? "weapon" : "armor";
            // Localization tokens are built from tier and kind, e.g. tier 2 armor Destruction
            // gives "$wa_idol_destr_t2_armor".
            string idolNameLoc = isDestruction 
                ? $"$wa_idol_destr_t{tier}_{wepArmStr}" 
                : $"$wa_idol_blessed_t{tier}_{wepArmStr}";
            string idolDescLoc = isDestruction
                ? "$wa_idol_destr_desc"
                : "$wa_idol_blessed_desc";

            // The aura light is added only when absent, so a donor that already carries one does
            // not get a second.
            Transform existingLight = newIdolPrefab.transform.Find("CustomIdolAuraLight");
            if (existingLight == null)
            {
                GameObject lightObj = new GameObject("CustomIdolAuraLight");
                lightObj.transform.SetParent(newIdolPrefab.transform, false);
                lightObj.transform.localPosition = new Vector3(0f, 0.22f, 0f);
                Light auraLight = lightObj.AddComponent<Light>();
                auraLight.type = LightType.Point;
                // Red for Destruction and gold for Blessed, with a short range and no shadows.
                auraLight.color = isDestruction ? new Color(1f, 0.2f, 0.22f, 1f) : new Color(1f, 0.84f, 0.32f, 1f);
                auraLight.range = 1.8f;
                auraLight.intensity = 0.85f;
                auraLight.shadows = LightShadows.None;
            }

            Sprite coolIdolIconSprite = null;
            // Stats and icon come from the vanilla idol even when the clone was made from the Ruby
            // fallback; if it is absent, the clone keeps the donor's values for those fields.
            GameObject vanillaPrefab = PrefabManager.Instance.GetPrefab(vanillaIdolName);
            ItemDrop vanillaDrop = (vanillaPrefab != null) ? vanillaPrefab.GetComponent<ItemDrop>() : null;
            if (vanillaDrop != null && vanillaDrop.m_itemData != null && vanillaDrop.m_itemData.m_shared != null)
            {
                Sprite baseVanillaIcon = vanillaDrop.m_itemData.GetIcon();
                if (baseVanillaIcon != null)
                {
                    coolIdolIconSprite = GetOrCreateOutlinedSprite(newPrefabName, baseVanillaIcon, isDestruction);
                }
            }

            ItemDrop newItemDrop = newIdolPrefab.GetComponent<ItemDrop>();
            if (newItemDrop != null && newItemDrop.m_itemData != null && newItemDrop.m_itemData.m_shared != null)
            {
                // Pointing the drop prefab at the clone makes item data created from it resolve
                // back to the custom prefab instead of the donor.
                newItemDrop.m_itemData.m_dropPrefab = newIdolPrefab;
                var shared = newItemDrop.m_itemData.m_shared;
                shared.m_name = idolNameLoc;
                shared.m_description = idolDescLoc;
                shared.m_itemType = ItemDrop.ItemData.ItemType.Material;
                // Idols stack to 20 and can never break, whatever the donor defined.
                shared.m_maxStackSize = 20;
                shared.m_teleportable = true;
                shared.m_breakChance = 0f;

                if (vanillaDrop != null && vanillaDrop.m_itemData != null && vanillaDrop.m_itemData.m_shared != null)
                {
                    // These three values drive the upgrade: ExecuteCustomIdolCrafting compares
                    // m_upgradeChance and uses m_successUpgradeSteps as the quality jump.
                    shared.m_upgradeChance = vanillaDrop.m_itemData.m_shared.m_upgradeChance;
                    shared.m_successUpgradeSteps = vanillaDrop.m_itemData.m_shared.m_successUpgradeSteps;
                    shared.m_weight = vanillaDrop.m_itemData.m_shared.m_weight;
                }

                if (coolIdolIconSprite != null)
                {
                    // Replaces all donor icons with the single outlined icon, so inventory and the
                    // upgrade list show the coloured variant.
                    shared.m_icons = new Sprite[] { coolIdolIconSprite };
                }
            }

            // The Jotunn config repeats the name, description and icon set on the prefab.
            var config = new ItemConfig();
            config.Name = idolNameLoc;
            config.Description = idolDescLoc;
            config.Enabled = false;
            if (coolIdolIconSprite != null) config.Icons = new[] { coolIdolIconSprite };

            ItemManager.Instance.AddItem(new CustomItem(newIdolPrefab, false, config));
        }

        /// <summary>
        /// For every tier and kind, copies upgrade chance, success steps and weight from the
        /// vanilla idol again and reapplies the cached icon; needs ObjectDB and does nothing
        /// without it.
        /// </summary>
        public static void SyncAllCustomIdolsWithDonors()
        {
            if (ObjectDB.instance == null) return;
            for (int tier = 0; tier < TierCount; tier++)
            {
                SyncSinglePair(tier, true);
                SyncSinglePair(tier, false);
            }
        }

        private static void SyncSinglePair(int tier, bool isWeapon)
        {
            string wepArmStr = isWeapon ? "Weapon" : "Armor";
            string vanillaIdolName = $"Upgrader{tier}{wepArmStr}";
            // ObjectDB's registered copy is preferred, with PrefabManager as fallback; a missing
            // vanilla idol skips both custom idols for that tier and kind.
            GameObject vanillaPrefab = ObjectDB.instance.GetItemPrefab(vanillaIdolName);
            if (vanillaPrefab == null && PrefabManager.Instance != null) vanillaPrefab = PrefabManager.Instance.GetPrefab(vanillaIdolName);
            if (vanillaPrefab == null) return;

            ItemDrop vanillaDrop = vanillaPrefab.GetComponent<ItemDrop>();
            if (vanillaDrop == null || vanillaDrop.m_itemData == null || vanillaDrop.m_itemData.m_shared == null) return;
            var donorShared = vanillaDrop.m_itemData.m_shared;
            Sprite donorIcon = vanillaDrop.m_itemData.GetIcon();

            SyncCustomIdolFromDonor($"{BlessedPrefix}{vanillaIdolName}", donorShared, donorIcon, false);
            SyncCustomIdolFromDonor($"{DestructionPrefix}{vanillaIdolName}", donorShared, donorIcon, true);
        }

        /// <summary>
        /// Each custom idol is found the same way; a missing prefab or incomplete item data leaves
        /// it untouched.
        /// </summary>
        private static void SyncCustomIdolFromDonor(string customPrefabName, ItemDrop.ItemData.SharedData donorShared, Sprite donorIcon, bool isDestruction)
        {
            GameObject customPrefab = ObjectDB.instance.GetItemPrefab(customPrefabName);
            if (customPrefab == null && PrefabManager.Instance != null) customPrefab = PrefabManager.Instance.GetPrefab(customPrefabName);
            if (customPrefab == null) return;

            ItemDrop customDrop = customPrefab.GetComponent<ItemDrop>();
            if (customDrop == null || customDrop.m_itemData == null || customDrop.m_itemData.m_shared == null) return;
            var shared = customDrop.m_itemData.m_shared;

            shared.m_upgradeChance = donorShared.m_upgradeChance;
            shared.m_successUpgradeSteps = donorShared.m_successUpgradeSteps;
            shared.m_weight = donorShared.m_weight;
            // Break chance is set to zero again in case anything changed it after registration.
            shared.m_breakChance = 0f;

            if (donorIcon != null)
            {
                // Because icons are cached by custom prefab name, this returns the icon built at
                // registration rather than a new one.
                Sprite cachedOutlinedSprite = GetOrCreateOutlinedSprite(customPrefabName, donorIcon, isDestruction);
                if (cachedOutlinedSprite != null) shared.m_icons = new Sprite[] { cachedOutlinedSprite };
            }
        }

        // ------------------------------------------------------------------
        // Distinctive, Readable Textures for Forge of Potential Upgrade List
        // ------------------------------------------------------------------
        private static Sprite GetOrCreateOutlinedSprite(string cacheKey, Sprite baseSprite, bool isDestruction)
        {
            // Returns the cached sprite when present. Otherwise it reads the source pixels, pads
            // them by 6 on each side, and paints a gold glow for Blessed or a spiky red glow with
            // runic spikes for Destruction around the opaque art, then caches the result.
            if (s_generatedIcons.TryGetValue(cacheKey, out Sprite existingSprite) && existingSprite != null)
                return existingSprite;

            // Without a texture the input is returned unchanged and nothing is cached, so a later
            // call with a real sprite still generates one.
            if (baseSprite == null || baseSprite.texture == null)
                return baseSprite;

            // With no graphics device, as on a headless server, blitting and reading pixels cannot
            // work, so the plain icon is used.
            if (SystemInfo.graphicsDeviceType == UnityEngine.Rendering.GraphicsDeviceType.Null)
                return baseSprite;

            try
            {
                Texture2D baseTex = baseSprite.texture;
                Rect srcRect = baseSprite.textureRect;
                // Rounds the sprite rect into the texture bounds, e.g. a rect at x 128.4 with
                // width 64 in a 256-wide texture gives x 128, w 64; w shrinks if the rect would
                // run past the edge.
                int x = Mathf.Clamp(Mathf.RoundToInt(srcRect.x), 0, baseTex.width - 1);
                int y = Mathf.Clamp(Mathf.RoundToInt(srcRect.y), 0, baseTex.height - 1);
                int w = Mathf.Clamp(Mathf.RoundToInt(srcRect.width), 1, baseTex.width - x);
                int h = Mathf.Clamp(Mathf.RoundToInt(srcRect.height), 1, baseTex.height - y);

                // The texture is copied through a temporary render target and read back with
                // ReadPixels, which also works for textures whose pixels are not CPU-readable.
                RenderTexture tempRt = RenderTexture.GetTemporary(baseTex.width, baseTex.height, 0, RenderTextureFormat.ARGB32);
                RenderTexture previousRt = RenderTexture.active;
                Graphics.Blit(baseTex, tempRt);
                RenderTexture.active = tempRt;

                Texture2D dummyTex = new Texture2D(w, h, TextureFormat.RGBA32, false);
                Texture2D fullSrcTex = new Texture2D(baseTex.width, baseTex.height, TextureFormat.RGBA32, false);
                fullSrcTex.ReadPixels(new Rect(0, 0, baseTex.width, baseTex.height), 0, 0);
                fullSrcTex.Apply();

                // The previously active render target is restored and the temporary one released
                // before any pixel work starts.
                RenderTexture.active = previousRt;
                RenderTexture.ReleaseTemporary(tempRt);
                UnityEngine.Object.Destroy(dummyTex);

                // Only the sprite's own rectangle is taken from the full readback, which matters
                // for sprites packed in an atlas.
                Color[] orig = fullSrcTex.GetPixels(x, y, w, h);
                UnityEngine.Object.Destroy(fullSrcTex);

                // Padding gives the glow room outside the art, e.g. a 64×64 icon becomes 76×76.
                int pad = 6;
                int newW = w + pad * 2;
                int newH = h + pad * 2;
                Color[] origPad = new Color[newW * newH];
                bool[] mask = new bool[newW * newH];

                // Keep original sprite crisp and untouched inside its valid art boundary!
                for (int yy = 0; yy < h; yy++)
                {
                    for (int xx = 0; xx < w; xx++)
                    {
                        Color c = orig[yy * w + xx];
                        int targetIndex = (yy + pad) * newW + (xx + pad);
                        origPad[targetIndex] = c;
                        // Only pixels above 0.35 alpha count as solid art for distance tests, so
                        // faint anti-aliased edges do not pull the glow outward.
                        if (c.a > 0.35f) mask[targetIndex] = true;
                    }
                }

                Color[] outlined = new Color[newW * newH];
                float cx = newW * 0.5f;
                float cy = newH * 0.5f;
                // Search window radius in pixels; a pixel with no solid neighbour inside the 19×19
                // window keeps minDist at 99 and gets no glow.
                int maxR = 9;

                for (int yy = 0; yy < newH; yy++)
                {
                    for (int xx = 0; xx < newW; xx++)
                    {
                        int index = yy * newW + xx;
                        Color origPix = origPad[index];
                        // Any pixel above 0.12 alpha is copied unchanged, so glow is painted only
                        // into transparent or nearly transparent space.
                        if (origPix.a > 0.12f)
                        {
                            outlined[index] = origPix;
                            continue;
                        }

                        // Finds the Euclidean distance to the nearest solid pixel inside a square
                        // window clamped to the padded image.
                        float minDist = 99f;
                        int sy = Mathf.Max(0, yy - maxR);
                        int ey = Mathf.Min(newH - 1, yy + maxR);
                        int sx = Mathf.Max(0, xx - maxR);
                        int ex = Mathf.Min(newW - 1, xx + maxR);

                        for (int ny = sy; ny <= ey; ny++)
                        {
                            int nIdxBase = ny * newW;
                            int dyOrig = ny - yy;
                            int dyOrigSq = dyOrig * dyOrig;
                            for (int nx = sx; nx <= ex; nx++)
                            {
                                if (!mask[nIdxBase + nx]) continue;
                                int dx = nx - xx;
                                float d = Mathf.Sqrt(dx * dx + dyOrigSq);
                                if (d < minDist) minDist = d;
                            }
                        }

                        if (!isDestruction)
                        {
                            // Vivid royal yellow aura starting right at the 1-pixel mask boundary!
                            if (minDist <= 7.5f)
                            {
                                // coreGlow is 1 up to 0.9 pixels and 0 from 2.9. At minDist 1
                                // alpha is 0.95×0.95 ≈ 0.90; at minDist 5 only the soft falloff
                                // remains, about 0.333^1.65×0.75 ≈ 0.12.
                                float coreGlow = Mathf.Clamp01((2.9f - minDist) / 2.0f);
                                float glow = Mathf.Pow(Mathf.Clamp01((7.5f - minDist) / 7.5f), 1.65f) * 0.75f;
                                float outAlpha = Mathf.Clamp01(Mathf.Max(coreGlow * 0.95f, glow));

                                // The glow shifts from deep gold at the outer edge to pale yellow
                                // near the art as coreGlow rises.
                                Color gGlow = Color.Lerp(new Color(0.94f, 0.71f, 0.15f, 1f), new Color(1f, 0.93f, 0.46f, 1f), coreGlow);
                                gGlow.a = outAlpha;
                                outlined[index] = BlendUnderOriginal(origPix, gGlow);
                            }
                            else
                            {
                                outlined[index] = origPix;
                            }
                        }
                        else
                        {
                            // Spiky red glow for Destruction Idol
                            float angle = Mathf.Atan2(yy - cy, xx - cx);
                            // The angle is measured from the padded image centre, so the reach
                            // varies around the whole icon: spikeMod ranges from 0.40 to 1.12,
                            // giving a maxRadius from about 3.4 to 9.6 pixels.
                            float spikeMod = 0.76f + 0.36f * Mathf.Sin(angle * 11.0f + Mathf.Sin(angle * 5.0f) * 1.7f);
                            float maxRadius = 8.6f * spikeMod;

                            if (minDist <= maxRadius)
                            {
                                // Same shape as the Blessed glow but with a slightly wider core (1
                                // up to 1.0, 0 from 3.1) and a stronger falloff peak of 0.84.
                                float coreGlow = Mathf.Clamp01((3.1f - minDist) / 2.1f);
                                float glow = Mathf.Pow(Mathf.Clamp01((maxRadius - minDist) / maxRadius), 1.55f) * 0.84f;
                                float outAlpha = Mathf.Clamp01(Mathf.Max(coreGlow * 0.97f, glow));

                                Color dGlow = Color.Lerp(new Color(0.68f, 0.05f, 0.08f, 1f), new Color(1f, 0.22f, 0.18f, 1f), coreGlow);
                                dGlow.a = outAlpha;
                                outlined[index] = BlendUnderOriginal(origPix, dGlow);
                            }
                            else
                            {
                                outlined[index] = origPix;
                            }
                        }
                    }
                }

                if (isDestruction)
                {
                    // Dark radiating runic spikes extending outwards from the center
                    int seed = cacheKey.GetHashCode();
                    for (int s = 0; s < 10; s++)
                    {
                        // Ten spikes spaced 0.6283 radians apart (about 36°), all rotated by (seed
                        // & 15)×0.08, an offset from 0 to 1.2 radians that depends on the cache
                        // key.
                        float spikeTheta = s * 0.6283f + ((seed & 15) * 0.08f);
                        int startR = 0;
                        // For a 76×76 image the ray starts 34 pixels from the centre and walks
                        // inward to find the outermost solid pixel along that angle.
                        int maxCheckR = Mathf.Min(newW, newH) / 2 - 4;
                        for (int rad = maxCheckR; rad >= 4; rad--)
                        {
                            int ex = Mathf.RoundToInt(cx + Mathf.Cos(spikeTheta) * rad);
                            int ey = Mathf.RoundToInt(cy + Mathf.Sin(spikeTheta) * rad);
                            if (ex >= 0 && ex < newW && ey >= 0 && ey < newH && mask[ey * newW + ex])
                            {
                                startR = rad;
                                break;
                            }
                        }

                        // A startR of 0 means the ray met no solid pixel between radius 4 and the
                        // start, and that spike is skipped.
                        if (startR > 0)
                        {
                            // The spike blob sits 5.5, 6.9 or 8.3 pixels beyond the art edge,
                            // cycling with s; e.g. startR 30 and s = 2 give 38.3. Parts outside
                            // the image are clipped by the bounds checks below.
                            float spikeR = startR + 5.5f + (s % 3) * 1.4f;
                            float jx = cx + Mathf.Cos(spikeTheta) * spikeR;
                            float jy = cy + Mathf.Sin(spikeTheta) * spikeR;
                            float spikeWidth = (s % 2 == 0) ? 2.2f : 1.7f;

                            for (int dy = Mathf.FloorToInt(jy - 4.0f); dy <= Mathf.CeilToInt(jy + 4.0f); dy++)
                            {
                                if (dy < 0 || dy >= newH) continue;
                                for (int dx = Mathf.FloorToInt(jx - 4.0f); dx <= Mathf.CeilToInt(jx + 4.0f); dx++)
                                {
                                    if (dx < 0 || dx >= newW) continue;
                                    int idx = dy * newW + dx;
                                    if (origPad[idx].a > 0.12f) continue;

                                    // The distance weights x by 0.85 and y by 0.65, giving a
                                    // diamond that reaches further vertically; the cutoff is 3.3
                                    // pixels for even spikes and 2.55 for odd ones.
                                    float dist = Mathf.Abs(dx - jx) * 0.85f + Mathf.Abs(dy - jy) * 0.65f;
                                    if (dist <= spikeWidth * 1.5f)
                                    {
                                        float glowIntensity = Mathf.Clamp01(1f - dist / (spikeWidth * 1.5f));
                                        Color curr = outlined[idx];
                                        // The spike colour replaces the earlier glow colour, but
                                        // alpha never drops below what the glow already had.
                                        float blendA = Mathf.Max(curr.a, 0.95f * glowIntensity);
                                        Color runic = Color.Lerp(new Color(0.65f, 0.04f, 0.06f, blendA), new Color(1f, 0.36f, 0.16f, blendA), glowIntensity * glowIntensity);
                                        runic.a = blendA;
                                        outlined[idx] = runic;
                                    }
                                }
                            }
                        }
                    }
                }

                // Bilinear filtering with clamped edges keeps the soft glow from bleeding across
                // the image border.
                Texture2D newTex = new Texture2D(newW, newH, TextureFormat.RGBA32, false);
                newTex.name = $"Tex_{cacheKey}";
                newTex.filterMode = FilterMode.Bilinear;
                newTex.wrapMode = TextureWrapMode.Clamp;
                newTex.SetPixels(outlined);
                newTex.Apply();

                // The pivot is centred and pixelsPerUnit matches the source, so the padded sprite
                // is 12 pixels larger in each dimension than the original at the same scale.
                Sprite newSprite = Sprite.Create(newTex, new Rect(0, 0, newW, newH), new Vector2(0.5f, 0.5f), baseSprite.pixelsPerUnit);
                newSprite.name = $"Spr_{cacheKey}";
                s_generatedIcons[cacheKey] = newSprite;
                return newSprite;
            }
            catch (Exception ex)
            {
                // On any failure the plain icon is returned and nothing is cached, so the next
                // call tries again.
                Debug.LogWarning($"[WeaponAttributes] Failed generating outlined idol icon for {cacheKey}: {ex.Message}");
                return baseSprite;
            }
        }

        private static Color BlendUnderOriginal(Color origSoftEdge, Color outlineGlow)
        {
            // Composites the glow beneath the original pixel with standard alpha "over" blending;
            // a fully transparent original returns the glow unchanged.
            if (origSoftEdge.a <= 0.005f) return outlineGlow;
            float oneMinusAlpha = 1f - origSoftEdge.a;
            // e.g. an original at alpha 0.1 over a glow at alpha 0.5 gives 0.1 + 0.5×0.9 = 0.55,
            // and each colour channel is weighted by those same shares and divided by 0.55.
            float outAlpha = origSoftEdge.a + outlineGlow.a * oneMinusAlpha;
            if (outAlpha <= 0.001f) return Color.clear;
            return new Color(
                (origSoftEdge.r * origSoftEdge.a + outlineGlow.r * outlineGlow.a * oneMinusAlpha) / outAlpha,
                (origSoftEdge.g * origSoftEdge.a + outlineGlow.g * outlineGlow.a * oneMinusAlpha) / outAlpha,
                (origSoftEdge.b * origSoftEdge.a + outlineGlow.b * outlineGlow.a * oneMinusAlpha) / outAlpha,
                outAlpha);
        }

        // ------------------------------------------------------------------
        // Custom Recipe Creation & GUI Injection (Forge of Potential)
        // ------------------------------------------------------------------
        private static Recipe GetOrCreateCustomUpgraderRecipe(Recipe baseRecipe, ItemDrop customIdolDrop, bool isDestruction)
        {
            // Builds a copy of a vanilla upgrade recipe in which the vanilla idol is replaced by
            // the custom one, caching it by name, e.g. "Recipe_PotF_IdolBlessed__" + base name +
            // "__" + "BlessedUpgrader2Weapon".
            if (baseRecipe == null || customIdolDrop == null) return null;
            string recipePrefix = isDestruction ? CustomRecipeDestrPrefix : CustomRecipeBlessedPrefix;
            string key = $"{recipePrefix}{baseRecipe.name}__{customIdolDrop.name}";
            // A cached entry whose Recipe object has been destroyed compares equal to null and is
            // rebuilt.
            if (s_customUpgraderRecipes.TryGetValue(key, out Recipe cachedRecipe) && cachedRecipe != null) return cachedRecipe;

            Recipe modRecipe = ScriptableObject.CreateInstance<Recipe>();
            modRecipe.name = key;
            modRecipe.m_item = baseRecipe.m_item;
            modRecipe.m_amount = baseRecipe.m_amount;
            modRecipe.m_enabled = baseRecipe.m_enabled;
            modRecipe.m_qualityResultAmountMultiplier = baseRecipe.m_qualityResultAmountMultiplier;
            modRecipe.m_craftingStation = baseRecipe.m_craftingStation;
            modRecipe.m_repairStation = baseRecipe.m_repairStation;
            modRecipe.m_minStationLevel = baseRecipe.m_minStationLevel;
            modRecipe.m_requireOnlyOneIngredient = baseRecipe.m_requireOnlyOneIngredient;

            var modifiedResources = new List<Piece.Requirement>();
            if (baseRecipe.m_resources != null)
            {
                for (int i = 0; i < baseRecipe.m_resources.Length; i++)
                {
                    Piece.Requirement req = baseRecipe.m_resources[i];
                    if (req == null) continue;
                    Piece.Requirement newReq = new Piece.Requirement();
                    // Each upgrader requirement becomes exactly one custom idol with no per-level
                    // increase; the other resources keep their amounts. Every requirement is
                    // marked not recoverable.
                    if (req.m_upgraderResource)
                    {
                        newReq.m_resItem = customIdolDrop;
                        newReq.m_amount = 1;
                        newReq.m_amountPerLevel = 0;
                        newReq.m_extraAmountOnlyOneIngredient = 0;
                        newReq.m_recover = false;
                        newReq.m_upgraderResource = true;
                    }
                    else
                    {
                        newReq.m_resItem = req.m_resItem;
                        newReq.m_amount = req.m_amount;
                        newReq.m_amountPerLevel = req.m_amountPerLevel;
                        newReq.m_extraAmountOnlyOneIngredient = req.m_extraAmountOnlyOneIngredient;
                        newReq.m_recover = false;
                        newReq.m_upgraderResource = false;
                    }
                    modifiedResources.Add(newReq);
                }
            }
            modRecipe.m_resources = modifiedResources.ToArray();
            // Only a null base recipe or idol returns without caching; otherwise the new recipe is
            // stored before returning.
            s_customUpgraderRecipes[key] = modRecipe;
            return modRecipe;
        }

        public static void PopulateForgeOfPotentialIdolRows(InventoryGui gui, Player player, CraftingStation station)
        {
            // Runs only for an upgrader station while its upgrade tab is open, and needs the GUI's
            // private recipe list and its add-row method.
            if (gui == null || player == null || station == null || !station.m_upgrader || !gui.InUpradeTab()) return;
            if (s_availableRecipesField == null) return;
            if (s_addRecipeToListMethod == null) s_addRecipeToListMethod = typeof(InventoryGui).GetMethod("AddRecipeToList", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
            if (s_addRecipeToListMethod == null) return;

            // The private list holds recipe view objects; their Recipe, ItemData, InterfaceElement
            // and CanCraft properties are read through reflection.
            System.Collections.IList available = s_availableRecipesField.GetValue(gui) as System.Collections.IList;
            if (available == null || available.Count == 0) return;
            Inventory playerInv = player.GetInventory();
            if (playerInv == null) return;

            List<VanillaUpgradeEntry> vanillaEntries = new List<VanillaUpgradeEntry>();
            PropertyInfo recipeProp = null, itemDataProp = null, interfaceProp = null, canCraftProp = null;

            for (int i = 0; i < available.Count; i++)
            {
                object recipeView = available[i];
                if (recipeView == null) continue;
                // Property handles are taken from the first non-null entry and reused for every
                // entry after it.
                if (recipeProp == null)
                {
                    Type type = recipeView.GetType();
                    recipeProp = type.GetProperty("Recipe");
                    itemDataProp = type.GetProperty("ItemData");
                    interfaceProp = type.GetProperty("InterfaceElement");
                    canCraftProp = type.GetProperty("CanCraft");
                }
                // Without Recipe or ItemData properties, no rows can be read and scanning stops.
                if (recipeProp == null || itemDataProp == null) break;

                Recipe recipe = recipeProp.GetValue(recipeView, null) as Recipe;
                ItemDrop.ItemData targetItem = itemDataProp.GetValue(recipeView, null) as ItemDrop.ItemData;
                // Rows already built from custom idol recipes are skipped, so repeated calls do
                // not extend them again.
                if (recipe == null || targetItem == null || IsCustomIdolRecipe(recipe) || recipe.m_resources == null) continue;

                for (int r = 0; r < recipe.m_resources.Length; r++)
                {
                    Piece.Requirement req = recipe.m_resources[r];
                    if (req == null || !req.m_upgraderResource || req.m_resItem == null) continue;
                    string resName = req.m_resItem.name;
                    // Only the first upgrader requirement of a recipe is examined; if it is not a
                    // vanilla idol, the recipe is ignored.
                    if (!s_vanillaToBlessedPrefab.ContainsKey(resName)) break;

                    vanillaEntries.Add(new VanillaUpgradeEntry { BaseRecipe = recipe, TargetItem = targetItem, UpgraderReq = req, VanillaIdolPrefabName = resName });
                    break;
                }
            }

            if (vanillaEntries.Count == 0) return;

            bool injected = false;
            bool noCost = player.NoCostCheat();

            for (int e = 0; e < vanillaEntries.Count; e++)
            {
                VanillaUpgradeEntry entry = vanillaEntries[e];
                // Requirement checks run against the quality the item would reach, one above its
                // current level.
                int nextQuality = entry.TargetItem.m_quality + 1;

                // 1. Inject Idol of Destruction Recipe Row
                if (s_vanillaToDestrPrefab.TryGetValue(entry.VanillaIdolPrefabName, out string customDestrName) && ObjectDB.instance != null)
                {
                    GameObject customDestrObj = ObjectDB.instance.GetItemPrefab(customDestrName);
                    ItemDrop customDestrDrop = (customDestrObj != null) ? customDestrObj.GetComponent<ItemDrop>() : null;
                    if (customDestrDrop != null && customDestrDrop.m_itemData != null && customDestrDrop.m_itemData.m_shared != null)
                    {
                        Recipe customRecipeDestr = GetOrCreateCustomUpgraderRecipe(entry.BaseRecipe, customDestrDrop, true);
                        if (customRecipeDestr != null)
                        {
                            // A row is offered under the no-cost cheat, when the player holds at
                            // least one matching idol, or when HaveRequirements passes for the
                            // next quality.
                            bool canCraft = noCost || playerInv.CountItems(customDestrDrop.m_itemData.m_shared.m_name, -1, true) >= 1 || player.HaveRequirements(customRecipeDestr, false, nextQuality, 1);
                            if (canCraft)
                            {
                                // The list size before the add tells DecorateUpgraderRow which row
                                // is the new one.
                                int prevAvailCount = available.Count;
                                // Each vanilla entry gets its Destruction row first and its
                                // Blessed row second, both upgrading the same item.
                                s_addRecipeToListMethod.Invoke(gui, new object[] { player, customRecipeDestr, entry.TargetItem, true });
                                DecorateUpgraderRow(gui, prevAvailCount, entry.TargetItem, true);
                                injected = true;
                            }
                        }
                    }
                }

                // 2. Inject Idol of Blessing Recipe Row
                if (s_vanillaToBlessedPrefab.TryGetValue(entry.VanillaIdolPrefabName, out string customBlessName) && ObjectDB.instance != null)
                {
                    GameObject customBlessObj = ObjectDB.instance.GetItemPrefab(customBlessName);
                    ItemDrop customBlessDrop = (customBlessObj != null) ? customBlessObj.GetComponent<ItemDrop>() : null;
                    if (customBlessDrop != null && customBlessDrop.m_itemData != null && customBlessDrop.m_itemData.m_shared != null)
                    {
                        Recipe customRecipeBless = GetOrCreateCustomUpgraderRecipe(entry.BaseRecipe, customBlessDrop, false);
                        if (customRecipeBless != null)
                        {
                            bool canCraft = noCost || playerInv.CountItems(customBlessDrop.m_itemData.m_shared.m_name, -1, true) >= 1 || player.HaveRequirements(customRecipeBless, false, nextQuality, 1);
                            if (canCraft)
                            {
                                int prevAvailCount = available.Count;
                                s_addRecipeToListMethod.Invoke(gui, new object[] { player, customRecipeBless, entry.TargetItem, true });
                                DecorateUpgraderRow(gui, prevAvailCount, entry.TargetItem, false);
                                injected = true;
                            }
                        }
                    }
                }
            }

            // When nothing was added, the vanilla order and layout stay untouched.
            if (!injected) return;

            // Reorders the list stably: every craftable row first, then the others, each group
            // keeping its current order.
            if (canCraftProp != null && interfaceProp != null)
            {
                List<object> canCraftEntries = new List<object>(available.Count);
                List<object> cannotCraftEntries = new List<object>(available.Count);
                for (int n = 0; n < available.Count; n++)
                {
                    object entry = available[n];
                    bool canCraft = (bool)canCraftProp.GetValue(entry, null);
                    if (canCraft) canCraftEntries.Add(entry); else cannotCraftEntries.Add(entry);
                }
                available.Clear();
                for (int i = 0; i < canCraftEntries.Count; i++) available.Add(canCraftEntries[i]);
                for (int i = 0; i < cannotCraftEntries.Count; i++) available.Add(cannotCraftEntries[i]);

                // Rows are placed top-down from their new index; with a spacing of s, row x sits
                // at -x·s.
                for (int x = 0; x < available.Count; x++)
                {
                    GameObject recipeObject = interfaceProp.GetValue(available[x], null) as GameObject;
                    if (recipeObject != null)
                    {
                        RectTransform rt = recipeObject.transform as RectTransform;
                        if (rt != null) rt.anchoredPosition = new Vector2(0f, -(float)x * gui.m_recipeListSpace);
                    }
                }
            }

            if (gui.m_recipeListRoot != null)
            {
                // The list root grows to fit all rows but never shrinks below the GUI's base size,
                // or below 0 when that field was not found.
                float baseSize = s_recipeListBaseSizeField != null ? (float)s_recipeListBaseSizeField.GetValue(gui) : 0f;
                float newSize = Mathf.Max(baseSize, available.Count * gui.m_recipeListSpace);
                gui.m_recipeListRoot.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, newSize);
            }
        }

        /// <summary>
        /// Marks a newly added row by appending a coloured [Destruction] or [Blessed] tag to the
        /// item name, and shows an enchant level beside the quality when it is above zero.
        /// </summary>
        private static void DecorateUpgraderRow(InventoryGui gui, int prevAvailCount, ItemDrop.ItemData targetItem, bool isDestruction)
        {
            Transform rowTransform = Patch_InventoryGui_UpdateRecipeList.GetNewlyAddedRowTransform(gui, prevAvailCount);
            if (rowTransform == null || targetItem == null || targetItem.m_shared == null) return;

            // Update display name tag:
            Transform nameT = rowTransform.Find("name");
            if (nameT != null)
            {
                TMPro.TMP_Text nameTxt = nameT.GetComponent<TMPro.TMP_Text>();
                if (nameTxt != null)
                {
                    string baseName = Localization.instance.Localize(targetItem.m_shared.m_name);
                    string tagStr = WeaponAttributesLocalization.Loc(isDestruction ? "$wa_upgrader_tag_destr" : "$wa_upgrader_tag_blessed");
                    string tagColor = isDestruction ? "#FF5A5A" : "#FFE066";
                    // e.g. an item named "Sword" becomes "Sword <color=#FF5A5A>[tag]</color>",
                    // where tag is the localized Destruction text.
                    nameTxt.text = string.Format("{0} <color={1}>[{2}]</color>", baseName, tagColor, tagStr);
                }
            }

            // Unified Enchantment Level Display
            int enchLevel = WeaponAttributesPlugin.GetEnchantLevel(targetItem);
            if (enchLevel > 0)
            {
                Transform qualityT = rowTransform.Find("QualityLevel");
                if (qualityT != null)
                {
                    TMPro.TMP_Text qualityTxt = qualityT.GetComponent<TMPro.TMP_Text>();
                    if (qualityTxt != null)
                    {
                        string bossKey = WeaponAttributesPlugin.GetEnchantBossKey(targetItem);
                        string colorHex = SoulExtractionSystem.GetReadableBossColorHex(bossKey);
                        // Wrapping is disabled and overflow allowed so the longer quality text
                        // stays on one line, e.g. quality 3 with enchant 2 shows "3" followed by a
                        // coloured "+2".
                        qualityTxt.textWrappingMode = TMPro.TextWrappingModes.NoWrap;
                        qualityTxt.overflowMode = TMPro.TextOverflowModes.Overflow;
                        qualityTxt.text = string.Format("{0}<color={1}>+{2}</color>", targetItem.m_quality, colorHex, enchLevel);
                    }
                }
            }
        }

        /// <summary>
        /// Appends a coloured note for custom idol recipes; the Contains check keeps repeated calls
        /// from adding the same note twice.
        /// </summary>
        public static void AppendSelectedRecipeDescription(InventoryGui gui, Recipe recipe)
        {
            if (gui == null || gui.m_recipeDecription == null || !IsCustomIdolRecipe(recipe)) return;

            bool isDestruction = IsDestructionIdolRecipe(recipe);
            string note = WeaponAttributesLocalization.Loc(isDestruction ? "$wa_upgrader_note_destr" : "$wa_upgrader_note_blessed");
            string noteColor = isDestruction ? "#FF6666" : "#FFE066";
            string current = gui.m_recipeDecription.text ?? "";
            if (!current.Contains(note)) gui.m_recipeDecription.text = current + $"\n<color={noteColor}>{note}</color>";
        }

        /// <summary>
        /// Clears the pending craft: timer -1, no recipe, no upgrade item, both multi-craft flags
        /// off. Fields that were not found are skipped, and errors from setting them are ignored.
        /// </summary>
        private static void ResetGuiCraftState(InventoryGui gui)
        {
            if (gui == null) return;
            try
            {
                if (s_craftTimerField != null) s_craftTimerField.SetValue(gui, -1f);
                if (s_craftRecipeField != null) s_craftRecipeField.SetValue(gui, null);
                if (s_craftUpgradeItemField != null) s_craftUpgradeItemField.SetValue(gui, null);
                if (s_multiCraftingField != null) s_multiCraftingField.SetValue(gui, false);
                if (s_touchMultiCraftingField != null) s_touchMultiCraftingField.SetValue(gui, false);
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Calls Inventory.Changed whatever its parameter list: value-type parameters get their
        /// default (false for a bool) and reference parameters get null. Any exception is ignored.
        /// </summary>
        private static void NotifyInventoryChangedSafe(Inventory inv)
        {
            if (inv == null || s_invChangedMethod == null) return;
            try
            {
                var pars = s_invChangedMethod.GetParameters();
                if (pars == null || pars.Length == 0) { s_invChangedMethod.Invoke(inv, null); return; }
                object[] vals = new object[pars.Length];
                for (int i = 0; i < pars.Length; i++)
                {
                    Type pt = pars[i].ParameterType;
                    vals[i] = pt.IsValueType ? Activator.CreateInstance(pt) : null;
                }
                s_invChangedMethod.Invoke(inv, vals);
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Returns the first stack with a positive count matching the idol's name token (ordinal)
        /// or its drop prefab name (case-insensitive); null when none matches.
        /// </summary>
        private static ItemDrop.ItemData FindCustomIdolStackInInventory(Inventory inv, ItemDrop idolDrop)
        {
            if (inv == null || idolDrop == null || idolDrop.m_itemData == null || idolDrop.m_itemData.m_shared == null) return null;
            string targetName = idolDrop.m_itemData.m_shared.m_name;
            string targetPrefabName = idolDrop.name;
            var allItems = inv.GetAllItems();
            for (int i = 0; i < allItems.Count; i++)
            {
                var v = allItems[i];
                if (v != null && v.m_stack > 0 && v.m_shared != null)
                {
                    if (string.Equals(v.m_shared.m_name, targetName, StringComparison.Ordinal) ||
                        (v.m_dropPrefab != null && string.Equals(v.m_dropPrefab.name, targetPrefabName, StringComparison.OrdinalIgnoreCase)))
                    {
                        return v;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Returns false only when the player or recipe is null or the recipe is not a custom idol
        /// recipe; every other path returns true, including early exits and caught exceptions.
        /// </summary>
        public static bool ExecuteCustomIdolCrafting(InventoryGui gui, Player player, Recipe recipe, ItemDrop.ItemData upgradeItem, MethodInfo updateCraftingPanelMethod)
        {
            if (player == null || recipe == null || !IsCustomIdolRecipe(recipe)) return false;
            // The GUI craft state is cleared both before the upgrade and in the finally block.
            ResetGuiCraftState(gui);

            try
            {
                Inventory inv = player.GetInventory();
                // The item must still be in the player's inventory; otherwise nothing happens.
                if (inv == null || upgradeItem == null || !inv.ContainsItem(upgradeItem)) return true;

                bool isDestruction = IsDestructionIdolRecipe(recipe);
                int oldQuality = upgradeItem.m_quality;
                int nextQuality = oldQuality + 1;

                // The first upgrader requirement of a custom recipe always names the custom idol,
                // as built by GetOrCreateCustomUpgraderRecipe.
                Piece.Requirement upgraderReqRaw = null;
                if (recipe.m_resources != null)
                {
                    for (int r = 0; r < recipe.m_resources.Length; r++)
                    {
                        Piece.Requirement q = recipe.m_resources[r];
                        if (q != null && q.m_upgraderResource && q.m_resItem != null) { upgraderReqRaw = q; break; }
                    }
                }

                if (upgraderReqRaw == null || upgraderReqRaw.m_resItem == null || upgraderReqRaw.m_resItem.m_itemData == null || upgraderReqRaw.m_resItem.m_itemData.m_shared == null) return true;

                ItemDrop idolDrop = upgraderReqRaw.m_resItem;
                // Costs are waived by the player's no-cost cheat or by the world's NoCraftCost
                // global key.
                bool noCost = player.NoCostCheat() || (ZoneSystem.instance != null && ZoneSystem.instance.GetGlobalKey(GlobalKeys.NoCraftCost));
                ItemDrop.ItemData stackedIdol = FindCustomIdolStackInInventory(inv, idolDrop);
                // HaveRequirements is consulted only when no idol stack was found.
                bool passedCanUpgrade = (stackedIdol == null) && player.HaveRequirements(recipe, false, nextQuality, 1);

                if (!noCost && stackedIdol == null && !passedCanUpgrade)
                {
                    player.Message(MessageHud.MessageType.Center, Localization.instance.Localize("$msg_missingrequirement"), 0, null);
                    return true;
                }

                // With costs waived no preservation roll is made; a successful roll means nothing
                // is consumed.
                bool idolPreserved = !noCost && PelroNix.RPBeggarEvolutionCombat.RollIdolPreservation(player);

                if (!noCost && !idolPreserved)
                {
                    // A found idol stack loses one item; otherwise the recipe's resources are
                    // consumed at the next quality.
                    if (stackedIdol != null) inv.RemoveOneItem(stackedIdol);
                    else player.ConsumeResources(recipe.m_resources, nextQuality);
                }

                // The seed is the stable hash of the result item's prefab name plus the target
                // quality, or of the weapon prefab name when the recipe has no item.
                string prefabName = (recipe.m_item != null && recipe.m_item.gameObject != null) ? recipe.m_item.gameObject.name : WeaponAttributesPlugin.GetWeaponPrefabName(upgradeItem);
                int seedHash = prefabName.GetStableHashCode() + nextQuality;
                float playerUpgradeChance = player.GetItemUpgradeChance(seedHash);
                float idolUpgradeChance = idolDrop.m_itemData.m_shared.m_upgradeChance;
                // The upgrade succeeds when the idol's upgrade chance is at least the value
                // GetItemUpgradeChance returns for this seed.
                bool success = idolUpgradeChance >= playerUpgradeChance;

                CraftingStation station = player.GetCurrentCraftingStation();
                string displayName = Localization.instance.Localize(upgradeItem.m_shared.m_name);

                if (success)
                {
                    // The jump is at least one level: quality 2 with steps 0 or 1 becomes 3, and
                    // with steps 2 becomes 4. Durability is refilled to the new maximum.
                    int stepsToJump = Mathf.Max(1, idolDrop.m_itemData.m_shared.m_successUpgradeSteps);
                    upgradeItem.m_quality = oldQuality + stepsToJump;
                    if (upgradeItem.m_shared.m_useDurability) upgradeItem.m_durability = upgradeItem.GetMaxDurability();
                    if (station != null && station.m_craftItemDoneEffects != null) station.m_craftItemDoneEffects.Create(player.transform.position, Quaternion.identity, null, 1f, -1, default(ZDOID));
                    player.Message(MessageHud.MessageType.Center, Localization.instance.Localize("$msg_upgrader_success", new string[] { upgradeItem.m_shared.m_name, upgradeItem.m_quality.ToString() }), 0, null);
                }
                else
                {
                    // On failure a Destruction idol leaves the quality unchanged, while a Blessed
                    // idol drops it to 1 and caps durability at the lower maximum.
                    if (isDestruction)
                    {
                        // Idol of Destruction SAVED the weapon! Level is preserved unchanged!
                        if (station != null && station.m_craftItemDoneFailEffects != null) station.m_craftItemDoneFailEffects.Create(player.transform.position, Quaternion.identity, null, 1f, -1, default(ZDOID));
                        player.Message(MessageHud.MessageType.Center, string.Format(WeaponAttributesLocalization.Loc("$wa_msg_destr_idol_saved"), displayName, oldQuality), 0, null);
                    }
                    else
                    {
                        // Idol of Blessing failed, resets to level 1
                        upgradeItem.m_quality = 1;
                        if (upgradeItem.m_shared.m_useDurability) upgradeItem.m_durability = Mathf.Min(upgradeItem.m_durability, upgradeItem.GetMaxDurability());
                        if (station != null && station.m_craftItemDoneFailEffects != null) station.m_craftItemDoneFailEffects.Create(player.transform.position, Quaternion.identity, null, 1f, -1, default(ZDOID));
                        player.Message(MessageHud.MessageType.Center, string.Format(WeaponAttributesLocalization.Loc("$wa_msg_blessed_idol_reset"), displayName), 0, null);
                    }
                }

                // The inventory is flagged as changed, then the crafting panel is refreshed with
                // false, after either outcome.
                NotifyInventoryChangedSafe(inv);
                if (updateCraftingPanelMethod != null) updateCraftingPanelMethod.Invoke(gui, new object[] { false });
            }
            catch (Exception ex) { Debug.LogError($"[WeaponAttributes] ExecuteCustomIdolCrafting failed: {ex}"); }
            finally { ResetGuiCraftState(gui); }
            // True tells the caller the custom recipe was handled here, even when an earlier check
            // ended it without an upgrade.
            return true;
        }
    }
}
