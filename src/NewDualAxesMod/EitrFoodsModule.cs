/*
 * Adds Eitr-granting food to the game through Jotunn. BindConfigs must run first, because
 * RegisterAllEitrFoods reads the dish config entries directly; localization is registered
 * separately. RegisterAllEitrFoods raises Eitr on two vanilla foods. It then clones a vanilla
 * cooked dish four times, swaps in embedded meshes, materials, icons and a glow light, and
 * registers the clones as cauldron recipes that can also be placed as pieces. It finishes by
 * cloning a feast piece four times for the tray variants. Static flags and cached assets keep
 * repeated calls from rebuilding anything. The ObjectDB and inventory helpers reapply the Eitr
 * values and relink the tray table and feast pieces to the live food prefabs.
 */
using System;
using System.Collections.Generic;
using BepInEx.Configuration;
using HarmonyLib;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Managers;
using UnityEngine;

namespace NewDualAxesMod
{
    /// <summary>
    /// Static state only: the config entries, the cached meshes, materials and icons, and the
    /// registration flags are shared by every method here and live for the whole process.
    /// </summary>
    public static class EitrFoodsModule
    {
        /// <summary>
        /// Vanilla item prefab names whose shared food data gets its Eitr value overwritten; the
        /// name lookups in ApplyVanillaEitrBoostsFromPrefabManager and EnsureFoodsReadyInObjectDB
        /// both use them.
        /// </summary>
        public const string VanillaNeckTailGrilled = "NeckTailGrilled";
        public const string VanillaMushroomYellow = "MushroomYellow";

        /// <summary>
        /// Item prefab names of the four custom dishes, used as ObjectDB and PrefabManager lookup
        /// keys when tray pieces are linked; each must match the name passed to RegisterCustomFood.
        /// </summary>
        public const string StuffedNeckPrefab = "FoodStuffedNeck";
        public const string NecroSoupPrefab = "FoodNecroSoup";
        public const string SadAuferPrefab = "FoodSadAufer";
        public const string PlainsTartPrefab = "FoodPlainsTart";

        /// <summary>
        /// Names of the cloned feast pieces, one per dish, which EnsureServingTrayPiecesLinked both
        /// strips from the Feaster table and rewires to the matching dish by array index.
        /// </summary>
        public const string StuffedNeckPiecePrefab = "Piece_FoodStuffedNeck";
        public const string NecroSoupPiecePrefab = "Piece_FoodNecroSoup";
        public const string SadAuferPiecePrefab = "Piece_FoodSadAufer";
        public const string PlainsTartPiecePrefab = "Piece_FoodPlainsTart";

        // --- Config values (dedicated Weapon Pack sections)
        public static ConfigEntry<float> NeckTailGrilledEitr;
        public static ConfigEntry<float> MushroomYellowEitr;
        /// <summary>
        /// Read once per registration and clamped to 0.35–3.0 before it multiplies each dish's
        /// target width, so changing it affects only prefabs built afterwards.
        /// </summary>
        public static ConfigEntry<float> CustomFoodVisualScale;

        /// <summary>
        /// Per dish, DurationMinutes is converted to seconds with a 60 s floor, and CraftAmount and
        /// MinCauldronLevel are floored at 1 before use.
        /// </summary>
        public static ConfigEntry<float> StuffedNeckEitr, StuffedNeckHealth, StuffedNeckStamina, StuffedNeckDurationMinutes, StuffedNeckRegen;
        public static ConfigEntry<int> StuffedNeckCraftAmount, StuffedNeckMinCauldronLevel;
        public static ConfigEntry<string> StuffedNeckRecipe;

        public static ConfigEntry<float> NecroSoupEitr, NecroSoupHealth, NecroSoupStamina, NecroSoupDurationMinutes, NecroSoupRegen;
        public static ConfigEntry<int> NecroSoupCraftAmount, NecroSoupMinCauldronLevel;
        public static ConfigEntry<string> NecroSoupRecipe;

        public static ConfigEntry<float> SadAuferEitr, SadAuferHealth, SadAuferStamina, SadAuferDurationMinutes, SadAuferRegen;
        public static ConfigEntry<int> SadAuferCraftAmount, SadAuferMinCauldronLevel;
        public static ConfigEntry<string> SadAuferRecipe;

        public static ConfigEntry<float> PlainsTartEitr, PlainsTartHealth, PlainsTartStamina, PlainsTartDurationMinutes, PlainsTartRegen;
        public static ConfigEntry<int> PlainsTartCraftAmount, PlainsTartMinCauldronLevel;
        public static ConfigEntry<string> PlainsTartRecipe;

        /// <summary>
        /// Set once the four dishes are handed to ItemManager; it short-circuits registration only
        /// while ItemManager still returns the first dish.
        /// </summary>
        private static bool s_registered;
        /// <summary>
        /// Same pattern for the four feast-piece clones, confirmed against PrefabManager.
        /// </summary>
        private static bool s_trayPiecesRegistered;
        /// <summary>
        /// Limits the ObjectDB Eitr log line to the first successful patch, however often the
        /// ObjectDB hook runs.
        /// </summary>
        private static bool s_loggedVanillaPatchOnce;
        /// <summary>
        /// Loaded lazily by EnsureFoodAssetsLoaded and reused by both the item clones and the
        /// tray-piece clones, so both visuals share one source mesh and material per dish.
        /// </summary>
        internal static Mesh s_stuffedNeckMesh;
        internal static Material s_stuffedNeckMat;
        internal static Sprite s_stuffedNeckIcon;
        internal static Mesh s_necroSoupMesh;
        internal static Material s_necroSoupMat;
        internal static Sprite s_necroSoupIcon;
        internal static Mesh s_sadAuferMesh;
        internal static Material s_sadAuferMat;
        internal static Sprite s_sadAuferIcon;
        internal static Mesh s_plainsTartMesh;
        internal static Material s_plainsTartMat;
        internal static Sprite s_plainsTartIcon;

        /// <summary>
        /// Binds every entry used later; until this runs the dish entries are null, and
        /// RegisterAllEitrFoods would throw inside its try block and log the failure.
        /// </summary>
        public static void BindConfigs(ConfigFile config)
        {
            // The gameplay values carry the admin-only flag in ConfigurationManagerAttributes,
            // while the visual scale keeps IsAdminOnly false because it only changes how the
            // models look.
            var adminOnly = new ConfigurationManagerAttributes { IsAdminOnly = true };
            var visualOnly = new ConfigurationManagerAttributes { IsAdminOnly = false };
            // Default of 25 is repeated as the fallback wherever these entries are read before
            // binding.
            NeckTailGrilledEitr = config.Bind("03. Weapon Pack - 9. Eitr Foods (Vanilla Boosts)", "NeckTailGrilledEitr", 25f,
                new ConfigDescription("Eitr granted by vanilla Grilled Neck Tail (NeckTailGrilled). Default HP and Stamina remain unchanged.", null, adminOnly));
            MushroomYellowEitr = config.Bind("03. Weapon Pack - 9. Eitr Foods (Vanilla Boosts)", "MushroomYellowEitr", 25f,
                new ConfigDescription("Eitr granted by vanilla Yellow Mushroom (MushroomYellow). Default HP and Stamina remain unchanged.", null, adminOnly));
            // The configured value is clamped at use, e.g. 5 becomes 3.0 and 0.2 becomes 0.35.
            CustomFoodVisualScale = config.Bind("03. Weapon Pack - 9. Eitr Foods (Vanilla Boosts)", "CustomFoodVisualScale", 1f,
                new ConfigDescription("Visual 3D model scale multiplier for the 4 custom Eitr dishes (1.0 = large ~0.55m-0.62m Valheim dish size).", null, visualOnly));

            // Section names sort the dishes after the vanilla boosts in config tools; every dish
            // section uses the same key names, so only the section string tells them apart.
            StuffedNeckEitr = config.Bind("03. Weapon Pack - 10. Eitr Food (Stuffed Neck)", "Eitr", 40f, new ConfigDescription("Max Eitr granted.", null, adminOnly));
            StuffedNeckHealth = config.Bind("03. Weapon Pack - 10. Eitr Food (Stuffed Neck)", "Health", 15f, new ConfigDescription("Max Health granted (average of ingredients).", null, adminOnly));
            StuffedNeckStamina = config.Bind("03. Weapon Pack - 10. Eitr Food (Stuffed Neck)", "Stamina", 20f, new ConfigDescription("Max Stamina granted (average of ingredients).", null, adminOnly));
            StuffedNeckDurationMinutes = config.Bind("03. Weapon Pack - 10. Eitr Food (Stuffed Neck)", "DurationMinutes", 20f, new ConfigDescription("Food duration in minutes.", null, adminOnly));
            StuffedNeckRegen = config.Bind("03. Weapon Pack - 10. Eitr Food (Stuffed Neck)", "HealthRegen", 2f, new ConfigDescription("Health regen per tick.", null, adminOnly));
            StuffedNeckCraftAmount = config.Bind("03. Weapon Pack - 10. Eitr Food (Stuffed Neck)", "CraftAmount", 1, new ConfigDescription("Items produced per craft.", null, adminOnly));
            StuffedNeckMinCauldronLevel = config.Bind("03. Weapon Pack - 10. Eitr Food (Stuffed Neck)", "MinCauldronLevel", 1, new ConfigDescription("Minimum Cauldron level required.", null, adminOnly));
            // Format is comma-separated Prefab:Amount pairs, parsed by
            // NewDualAxesPlugin.ParseAndAddRequirements when the item is registered.
            StuffedNeckRecipe = config.Bind("03. Weapon Pack - 10. Eitr Food (Stuffed Neck)", "Recipe", "NeckTailGrilled:1,Mushroom:2,MushroomYellow:2", new ConfigDescription("Cauldron recipe (Prefab:Amount comma-separated).", null, adminOnly));

            NecroSoupEitr = config.Bind("03. Weapon Pack - 11. Eitr Food (Necromancer Soup)", "Eitr", 50f, new ConfigDescription("Max Eitr granted.", null, adminOnly));
            NecroSoupHealth = config.Bind("03. Weapon Pack - 11. Eitr Food (Necromancer Soup)", "Health", 15f, new ConfigDescription("Max Health granted.", null, adminOnly));
            NecroSoupStamina = config.Bind("03. Weapon Pack - 11. Eitr Food (Necromancer Soup)", "Stamina", 40f, new ConfigDescription("Max Stamina granted.", null, adminOnly));
            NecroSoupDurationMinutes = config.Bind("03. Weapon Pack - 11. Eitr Food (Necromancer Soup)", "DurationMinutes", 20f, new ConfigDescription("Food duration in minutes.", null, adminOnly));
            NecroSoupRegen = config.Bind("03. Weapon Pack - 11. Eitr Food (Necromancer Soup)", "HealthRegen", 3f, new ConfigDescription("Health regen per tick.", null, adminOnly));
            NecroSoupCraftAmount = config.Bind("03. Weapon Pack - 11. Eitr Food (Necromancer Soup)", "CraftAmount", 3, new ConfigDescription("Items produced per craft.", null, adminOnly));
            NecroSoupMinCauldronLevel = config.Bind("03. Weapon Pack - 11. Eitr Food (Necromancer Soup)", "MinCauldronLevel", 2, new ConfigDescription("Minimum Cauldron level required.", null, adminOnly));
            NecroSoupRecipe = config.Bind("03. Weapon Pack - 11. Eitr Food (Necromancer Soup)", "Recipe", "WitheredBone:1,Thistle:1,Entrails:2,Ooze:1", new ConfigDescription("Cauldron recipe (Prefab:Amount comma-separated).", null, adminOnly));

            SadAuferEitr = config.Bind("03. Weapon Pack - 12. Eitr Food (Sad Aufer)", "Eitr", 30f, new ConfigDescription("Max Eitr granted.", null, adminOnly));
            SadAuferHealth = config.Bind("03. Weapon Pack - 12. Eitr Food (Sad Aufer)", "Health", 30f, new ConfigDescription("Max Health granted.", null, adminOnly));
            SadAuferStamina = config.Bind("03. Weapon Pack - 12. Eitr Food (Sad Aufer)", "Stamina", 30f, new ConfigDescription("Max Stamina granted.", null, adminOnly));
            SadAuferDurationMinutes = config.Bind("03. Weapon Pack - 12. Eitr Food (Sad Aufer)", "DurationMinutes", 25f, new ConfigDescription("Food duration in minutes.", null, adminOnly));
            SadAuferRegen = config.Bind("03. Weapon Pack - 12. Eitr Food (Sad Aufer)", "HealthRegen", 3f, new ConfigDescription("Health regen per tick.", null, adminOnly));
            SadAuferCraftAmount = config.Bind("03. Weapon Pack - 12. Eitr Food (Sad Aufer)", "CraftAmount", 2, new ConfigDescription("Items produced per craft.", null, adminOnly));
            SadAuferMinCauldronLevel = config.Bind("03. Weapon Pack - 12. Eitr Food (Sad Aufer)", "MinCauldronLevel", 3, new ConfigDescription("Minimum Cauldron level required.", null, adminOnly));
            SadAuferRecipe = config.Bind("03. Weapon Pack - 12. Eitr Food (Sad Aufer)", "RecipeV2", "CookedWolfMeat:2,FreezeGland:2", new ConfigDescription("Cauldron recipe (Prefab:Amount comma-separated; FreezeGland = Drake Freeze Gland / Морозная железа).", null, adminOnly));

            PlainsTartEitr = config.Bind("03. Weapon Pack - 13. Eitr Food (Plains Shaman Tart)", "Eitr", 65f, new ConfigDescription("Max Eitr granted.", null, adminOnly));
            PlainsTartHealth = config.Bind("03. Weapon Pack - 13. Eitr Food (Plains Shaman Tart)", "Health", 20f, new ConfigDescription("Max Health granted.", null, adminOnly));
            PlainsTartStamina = config.Bind("03. Weapon Pack - 13. Eitr Food (Plains Shaman Tart)", "Stamina", 10f, new ConfigDescription("Max Stamina granted.", null, adminOnly));
            PlainsTartDurationMinutes = config.Bind("03. Weapon Pack - 13. Eitr Food (Plains Shaman Tart)", "DurationMinutes", 30f, new ConfigDescription("Food duration in minutes.", null, adminOnly));
            PlainsTartRegen = config.Bind("03. Weapon Pack - 13. Eitr Food (Plains Shaman Tart)", "HealthRegen", 4f, new ConfigDescription("Health regen per tick.", null, adminOnly));
            PlainsTartCraftAmount = config.Bind("03. Weapon Pack - 13. Eitr Food (Plains Shaman Tart)", "CraftAmount", 2, new ConfigDescription("Items produced per craft.", null, adminOnly));
            PlainsTartMinCauldronLevel = config.Bind("03. Weapon Pack - 13. Eitr Food (Plains Shaman Tart)", "MinCauldronLevel", 4, new ConfigDescription("Minimum Cauldron level required.", null, adminOnly));
            PlainsTartRecipe = config.Bind("03. Weapon Pack - 13. Eitr Food (Plains Shaman Tart)", "Recipe", "Needle:2,Cloudberry:4,BarleyFlour:2", new ConfigDescription("Cauldron recipe (Prefab:Amount comma-separated).", null, adminOnly));
        }

        /// <summary>
        /// Registers the $item_food_* tokens used as item and piece names and descriptions; keys
        /// must match the tokens passed to RegisterCustomFood and RegisterLegacySavedWorldPiece.
        /// </summary>
        public static void RegisterLocalizations()
        {
            var loc = LocalizationManager.Instance.GetLocalization();
            string en = "English";
            // AddTranslation takes the language name by ref, hence the local variable instead of a
            // literal.
            loc.AddTranslation(ref en, new Dictionary<string, string>
            {
                { "item_food_stuffedneck", "Mushroom-Stuffed Neck Tail" },
                { "item_food_stuffedneck_desc", "A juicy grilled neck tail split along the ridge and stuffed with forest red mushrooms and glowing yellow cave-caps." },
                { "item_food_necrosoup", "Necromancer's Brew" },
                { "item_food_necrosoup_desc", "A bubbling bog-cauldron stew of withered bone, glowing thistle buds, entrails, and toxic ooze that awakens dark Eitr." },
                { "item_food_sadaufer", "Story of the Sad Aufer" },
                { "item_food_sadaufer_desc", "A sculpted figurine of a sorrowful sitting wolf molded from roasted wolf meat, glazed with icy drake freeze-gland essence onto an ashwood plate." },
                { "item_food_plainstart", "Plains Shaman Tart" },
                { "item_food_plainstart_desc", "A crisp barley-flour tart filled with golden cloudberry jam and crowned with two crossed emerald Deathsquito stingers." }
            });

            // Russian set mirrors the English keys one for one, so a missing key here falls back
            // to whatever the localization system does for untranslated tokens.
            string ru = "Russian";
            loc.AddTranslation(ref ru, new Dictionary<string, string>
            {
                { "item_food_stuffedneck", "Никс, фаршированный грибами" },
                { "item_food_stuffedneck_desc", "Сочный жареный хвост никса, надрезанный вдоль гребня и щедро нашпигованный лесными красными и светящимися жёлтыми грибами." },
                { "item_food_necrosoup", "Похлёбка некроманта" },
                { "item_food_necrosoup_desc", "Густое варево из засохших костей, потрохов, болотной жижи и светящегося чертополоха, пробуждающее тёмный поток эйтра." },
                { "item_food_sadaufer", "История грустного ауфера" },
                { "item_food_sadaufer_desc", "Трогательное блюдо на деревянной тарелке: фигурка сидящего грустного волка из запечённого мяса, омытая ледяной эссенцией морозной железы дрейка." },
                { "item_food_plainstart", "Тарт Шамана Равнин" },
                { "item_food_plainstart_desc", "Хрустящая корзиночка из ячменной муки с густым морошковым джемом, украшенная двумя скрещёнными зелёными жалами комара смерти." }
            });
        }

        /// <summary>
        /// Entry point for building the custom foods, guarded by the plugin's IsActive flag; every
        /// failure inside is caught and logged, so a bad recipe string or missing asset never
        /// propagates to the caller.
        /// </summary>
        public static void RegisterAllEitrFoods()
        {
            if (!NewDualAxesPlugin.IsActive) return;

            try
            {
                // Runs before the already-registered check, so the vanilla Eitr values are
                // reapplied on every call even when the dishes are not rebuilt.
                ApplyVanillaEitrBoostsFromPrefabManager();

                // Skips rebuilding only while ItemManager still holds the first dish; if it has
                // been cleared, all four dishes and their assets go through registration again.
                if (s_registered && ItemManager.Instance.GetItem(StuffedNeckPrefab) != null)
                    return;

                // The shader is picked from a vanilla food so the custom materials light like the
                // game's own dishes; the assets reuse it only on their first load.
                Shader shader = FindFoodSurfaceShader();
                EnsureFoodAssetsLoaded(shader);

                // The donor supplies the ItemDrop, colliders and hierarchy that every dish is
                // cloned from; without one nothing is registered and the error is logged.
                string donor = FindFoodDonorPrefabName();
                if (string.IsNullOrEmpty(donor))
                {
                    if (NewDualAxesPlugin.ModLogger != null)
                        NewDualAxesPlugin.ModLogger.LogError("[EitrFoods] Could not find any vanilla cooked food donor prefab!");
                    return;
                }

                // A missing config entry counts as 1; with the value 1, Stuffed Neck targets 0.62
                // m wide and the soup 0.56 m.
                float visScale = Mathf.Clamp(CustomFoodVisualScale != null ? CustomFoodVisualScale.Value : 1f, 0.35f, 3.0f);

                // Durations become seconds with a one-minute floor, e.g. 20 minutes gives 1200 s
                // and 0.5 minutes gives 30, raised to 60; craft amount and cauldron level are
                // floored at 1, and every dish stacks to 10 and weighs 1.
                RegisterCustomFood("FoodStuffedNeck", donor, "$item_food_stuffedneck", "$item_food_stuffedneck_desc",
                    s_stuffedNeckIcon, s_stuffedNeckMesh, s_stuffedNeckMat,
                    0.62f * visScale, new Color(1f, 0.88f, 0.35f),
                    StuffedNeckEitr.Value, StuffedNeckHealth.Value, StuffedNeckStamina.Value,
                    Mathf.Max(60f, StuffedNeckDurationMinutes.Value * 60f), StuffedNeckRegen.Value,
                    Mathf.Max(1, StuffedNeckCraftAmount.Value), Mathf.Max(1, StuffedNeckMinCauldronLevel.Value),
                    StuffedNeckRecipe.Value, 10, 1f);

                RegisterCustomFood("FoodNecroSoup", donor, "$item_food_necrosoup", "$item_food_necrosoup_desc",
                    s_necroSoupIcon, s_necroSoupMesh, s_necroSoupMat,
                    0.56f * visScale, new Color(0.32f, 0.96f, 0.68f),
                    NecroSoupEitr.Value, NecroSoupHealth.Value, NecroSoupStamina.Value,
                    Mathf.Max(60f, NecroSoupDurationMinutes.Value * 60f), NecroSoupRegen.Value,
                    Mathf.Max(1, NecroSoupCraftAmount.Value), Mathf.Max(1, NecroSoupMinCauldronLevel.Value),
                    NecroSoupRecipe.Value, 10, 1f);

                RegisterCustomFood("FoodSadAufer", donor, "$item_food_sadaufer", "$item_food_sadaufer_desc",
                    s_sadAuferIcon, s_sadAuferMesh, s_sadAuferMat,
                    0.55f * visScale, new Color(0.42f, 0.82f, 1f),
                    SadAuferEitr.Value, SadAuferHealth.Value, SadAuferStamina.Value,
                    Mathf.Max(60f, SadAuferDurationMinutes.Value * 60f), SadAuferRegen.Value,
                    Mathf.Max(1, SadAuferCraftAmount.Value), Mathf.Max(1, SadAuferMinCauldronLevel.Value),
                    SadAuferRecipe.Value, 10, 1f);

                RegisterCustomFood("FoodPlainsTart", donor, "$item_food_plainstart", "$item_food_plainstart_desc",
                    s_plainsTartIcon, s_plainsTartMesh, s_plainsTartMat,
                    0.55f * visScale, new Color(0.95f, 0.42f, 0.78f),
                    PlainsTartEitr.Value, PlainsTartHealth.Value, PlainsTartStamina.Value,
                    Mathf.Max(60f, PlainsTartDurationMinutes.Value * 60f), PlainsTartRegen.Value,
                    Mathf.Max(1, PlainsTartCraftAmount.Value), Mathf.Max(1, PlainsTartMinCauldronLevel.Value),
                    PlainsTartRecipe.Value, 10, 1f);

                // Marked before the tray pieces are built, so a failure there does not cause the
                // four dishes to be registered twice on the next call.
                s_registered = true;
                // Must follow the dish registration, because the tray pieces look up the dish
                // prefabs by name and reuse the cached meshes and materials loaded above.
                RegisterServingTrayPieces(visScale);

                if (NewDualAxesPlugin.ModLogger != null)
                    NewDualAxesPlugin.ModLogger.LogInfo("[EitrFoods] Patched 2 vanilla foods (+25 Eitr) and registered 4 custom Eitr dishes + Serving Tray pieces!");
            }
            catch (Exception e)
            {
                if (NewDualAxesPlugin.ModLogger != null)
                    NewDualAxesPlugin.ModLogger.LogError("[EitrFoods] Failed to register Eitr foods: " + e);
            }
        }

        /// <summary>
        /// Returns the first preferred name PrefabManager knows, so the donor is fixed by list
        /// order, not by what any dish resembles; null means none of the seven exist.
        /// </summary>
        private static string FindFoodDonorPrefabName()
        {
            string[] preferred = new string[]
            {
                "SeekerAspic", "Salad", "CarrotSoup", "TurnipStew", "OnionSoup", "QueensJam", "WolfSkewer"
            };

            for (int i = 0; i < preferred.Length; i++)
            {
                if (PrefabManager.Instance.GetPrefab(preferred[i]) != null)
                    return preferred[i];
            }
            return null;
        }

        /// <summary>
        /// Scans candidate food prefabs in order and returns the first renderer shader whose
        /// lowercase name contains neither "particle" nor "alpha", so steam or transparent overlays
        /// are not picked; includeInactive covers disabled children.
        /// </summary>
        private static Shader FindFoodSurfaceShader()
        {
            string[] candidates = new string[] { "CarrotSoup", "TurnipStew", "Salad", "MeatPlatter", "LoxPie", "SeekerAspic" };
            for (int i = 0; i < candidates.Length; i++)
            {
                GameObject prefab = PrefabManager.Instance.GetPrefab(candidates[i]);
                if (prefab == null) continue;
                MeshRenderer[] renderers = prefab.GetComponentsInChildren<MeshRenderer>(true);
                for (int j = 0; j < renderers.Length; j++)
                {
                    MeshRenderer r = renderers[j];
                    if (r != null && r.sharedMaterial != null && r.sharedMaterial.shader != null)
                    {
                        string n = r.sharedMaterial.shader.name;
                        if (!n.ToLowerInvariant().Contains("particle") && !n.ToLowerInvariant().Contains("alpha"))
                            return r.sharedMaterial.shader;
                    }
                }
            }
            // Fallback used only when no candidate prefab yields a usable shader.
            return NewDualAxesPlugin.FindValheimStandardShader();
        }

        /// <summary>
        /// Loads each dish's embedded mesh, icon and material once; the guard tests only the first
        /// mesh, so if that load returns null all four dishes are reloaded on the next call.
        /// </summary>
        private static void EnsureFoodAssetsLoaded(Shader shader)
        {
            if (s_stuffedNeckMesh != null) return;

            s_stuffedNeckMesh = NewDualAxesPlugin.LoadEmbeddedMesh("FoodStuffedNeck.bin.gz", "FoodStuffedNeck");
            s_stuffedNeckIcon = NewDualAxesPlugin.LoadEmbeddedSprite("FoodStuffedNeck_Icon.png");
            // All four dishes follow the same pattern and differ only in resource file names and
            // the two trailing numeric arguments passed to BuildValheimMaterial.
            s_stuffedNeckMat = NewDualAxesPlugin.BuildValheimMaterial(shader, "Mat_FoodStuffedNeck", "FoodStuffedNeck_Albedo.png", "FoodStuffedNeck_Roughness.png", "FoodStuffedNeck_Normal.png", "FoodStuffedNeck_Emission.png", 0f, Color.white * 1.45f);
            TuneFoodMaterialProperties(s_stuffedNeckMat);

            s_necroSoupMesh = NewDualAxesPlugin.LoadEmbeddedMesh("FoodNecroSoup.bin.gz", "FoodNecroSoup");
            s_necroSoupIcon = NewDualAxesPlugin.LoadEmbeddedSprite("FoodNecroSoup_Icon.png");
            s_necroSoupMat = NewDualAxesPlugin.BuildValheimMaterial(shader, "Mat_FoodNecroSoup", "FoodNecroSoup_Albedo.png", "FoodNecroSoup_Roughness.png", "FoodNecroSoup_Normal.png", "FoodNecroSoup_Emission.png", 0.04f, Color.white * 1.75f);
            TuneFoodMaterialProperties(s_necroSoupMat);

            s_sadAuferMesh = NewDualAxesPlugin.LoadEmbeddedMesh("FoodSadAufer.bin.gz", "FoodSadAufer");
            s_sadAuferIcon = NewDualAxesPlugin.LoadEmbeddedSprite("FoodSadAufer_Icon.png");
            s_sadAuferMat = NewDualAxesPlugin.BuildValheimMaterial(shader, "Mat_FoodSadAufer", "FoodSadAufer_Albedo.png", "FoodSadAufer_Roughness.png", "FoodSadAufer_Normal.png", "FoodSadAufer_Emission.png", 0f, Color.white * 1.65f);
            TuneFoodMaterialProperties(s_sadAuferMat);

            s_plainsTartMesh = NewDualAxesPlugin.LoadEmbeddedMesh("FoodPlainsTart.bin.gz", "FoodPlainsTart");
            s_plainsTartIcon = NewDualAxesPlugin.LoadEmbeddedSprite("FoodPlainsTart_Icon.png");
            s_plainsTartMat = NewDualAxesPlugin.BuildValheimMaterial(shader, "Mat_FoodPlainsTart", "FoodPlainsTart_Albedo.png", "FoodPlainsTart_Roughness.png", "FoodPlainsTart_Normal.png", "FoodPlainsTart_Emission.png", 0.05f, Color.white * 1.55f);
            TuneFoodMaterialProperties(s_plainsTartMat);
        }

        /// <summary>
        /// Forces a non-metallic, moderately glossy surface so the food does not take on the donor
        /// shader's gloss-map look; a null material from a failed build is ignored.
        /// </summary>
        private static void TuneFoodMaterialProperties(Material mat)
        {
            if (mat == null)
                return;

            if (mat.HasProperty("_Metallic")) mat.SetFloat("_Metallic", 0f);
            if (mat.HasProperty("_Glossiness")) mat.SetFloat("_Glossiness", 0.35f);
            if (mat.HasProperty("_UseGlossMap")) mat.SetFloat("_UseGlossMap", 0f);
            // The keyword is disabled unconditionally, even when the shader lacks the float
            // properties checked above.
            mat.DisableKeyword("_METALLICGLOSSMAP");
        }

        /// <summary>
        /// Clones the donor, replaces its visuals, rewrites the shared item data, adds piece
        /// support and registers a cauldron recipe; returns silently if cloning fails, so that dish
        /// is simply absent.
        /// </summary>
        private static void RegisterCustomFood(string prefabName, string donorName, string nameToken, string descToken,
            Sprite icon, Mesh mesh, Material mat, float targetWidthMeters, Color glowColor,
            float eitr, float health, float stamina, float burnTimeSeconds, float regen,
            int craftAmount, int minCauldronLevel, string recipeStr, int maxStackSize, float weight)
        {
            GameObject prefab = PrefabManager.Instance.CreateClonedPrefab(prefabName, donorName);
            if (prefab == null)
                return;

            // Resets any donor root scale so the baked mesh width in meters is the width the
            // player sees.
            prefab.transform.localScale = Vector3.one;
            if (!prefab.activeSelf) prefab.SetActive(true);

            // Visuals go first, so the colliders are fitted to the new mesh before the piece
            // components are added.
            ApplyCustomFoodVisuals(prefab, prefabName, mesh, mat, targetWidthMeters, glowColor);

            // The shared data edits are skipped as a whole if the donor lacks an ItemDrop or its
            // data, but piece setup and recipe registration still run.
            ItemDrop id = prefab.GetComponent<ItemDrop>();
            if (id != null && id.m_itemData != null && id.m_itemData.m_shared != null)
            {
                // Cleared so placing the dish as a piece does not toggle donor objects that the
                // visuals step has already hidden or emptied.
                id.m_pieceEnableObj = null;
                id.m_pieceDisabledObj = null;
                // Points dropped items back at this clone instead of the donor, so a dropped dish
                // keeps the new model and stats.
                id.m_itemData.m_dropPrefab = prefab;

                ItemDrop.ItemData.SharedData shared = id.m_itemData.m_shared;
                shared.m_name = nameToken;
                shared.m_description = descToken;
                // Empty DLC string removes any DLC gate the donor carried; quality 1 and autoStack
                // make identical dishes merge into one stack.
                shared.m_dlc = "";
                shared.m_itemType = ItemDrop.ItemData.ItemType.Consumable; // Standard eatable natural food
                shared.m_attachOverride = ItemDrop.ItemData.ItemType.None;
                shared.m_maxQuality = 1;
                shared.m_maxStackSize = maxStackSize;
                shared.m_autoStack = true;
                shared.m_weight = weight;
                shared.m_teleportable = true;
                shared.m_isDrink = false;
                // Cleared so eating applies only the food stats below and not any status effect
                // inherited from the donor.
                shared.m_consumeStatusEffect = null;
                // In the shared data m_food is maximum health; the donor's health, stamina, Eitr,
                // burn time and regen are all replaced.
                shared.m_food = health;
                shared.m_foodStamina = stamina;
                shared.m_foodEitr = eitr;
                shared.m_foodBurnTime = burnTimeSeconds;
                shared.m_foodRegen = regen;
                // Keeps the donor's eat animation time unless it is zero or negative, when one
                // second is used.
                if (shared.m_foodEatAnimTime <= 0f)
                    shared.m_foodEatAnimTime = 1.0f;

                // Without an icon the donor's icons stay, so a missing PNG shows the donor picture
                // instead of a blank slot.
                if (icon != null)
                    shared.m_icons = new Sprite[] { icon };
            }

            // Runs after the shared data edits but needs only the ItemDrop, so it also works when
            // those edits were skipped.
            ConfigureNativeServingTraySupportOnFoodPrefab(prefab, id, nameToken, descToken, icon);

            // Recipe output amount and cauldron level come from config; the icon is repeated here
            // for the recipe entry.
            ItemConfig cfg = new ItemConfig();
            cfg.Name = nameToken;
            cfg.Description = descToken;
            cfg.Amount = craftAmount;
            cfg.CraftingStation = CraftingStations.Cauldron;
            cfg.MinStationLevel = minCauldronLevel;
            if (icon != null)
                cfg.Icons = new Sprite[] { icon };
            // Appends requirements parsed from the Prefab:Amount string; an unparsable string is
            // handled by that helper, and any throw is caught by RegisterAllEitrFoods.
            NewDualAxesPlugin.ParseAndAddRequirements(cfg, recipeStr);

            // The second CustomItem argument is false, so Jotunn does not run mock-reference
            // resolution on this clone.
            ItemManager.Instance.AddItem(new CustomItem(prefab, false, cfg));
        }

        /// <summary>
        /// Replaces the donor's visible meshes with one baked dish mesh and adds a glow light,
        /// while keeping the donor hierarchy and colliders; any null input leaves the clone looking
        /// like the donor.
        /// </summary>
        private static void ApplyCustomFoodVisuals(GameObject prefab, string prefabName, Mesh mesh, Material mat, float targetWidthMeters, Color glowColor)
        {
            if (prefab == null || mesh == null || mat == null)
                return;

            // Scale makes the wider horizontal extent equal the target width, and the offset
            // centres the mesh on X/Z with its lowest point at Y=0, e.g. 1.24 m wide, 0.8 m deep,
            // centre x 0.1, min y −0.2 with target 0.62 gives scale 0.5, offset (−0.05, 0.1, …).
            Bounds b = mesh.bounds;
            // The 0.05 floor stops a flat or degenerate mesh from producing a huge scale.
            float widest = Mathf.Max(0.05f, Mathf.Max(b.size.x, b.size.z));
            float scale = targetWidthMeters / widest;
            Vector3 offset = new Vector3(-b.center.x * scale, -b.min.y * scale, -b.center.z * scale);

            // Scale and offset are baked into the vertices, so the child objects below can keep
            // unit scale.
            Mesh bakedMesh = NewDualAxesPlugin.BakeTransformedMesh(mesh, offset, Quaternion.identity, scale);
            bakedMesh.name = prefabName + "_DishMesh";

            // Looked up before the cleanup loops so the attach subtree can be skipped there and
            // handled separately.
            Transform attach = prefab.transform.Find("attach");

            // Keep the donor's child hierarchy. Suppress particle systems and lights on the world drop.
            ParticleSystem[] dropParticles = prefab.GetComponentsInChildren<ParticleSystem>(true);
            // Particles are cleared and their objects deactivated, not destroyed, so the donor
            // hierarchy stays intact.
            for (int pi = 0; pi < dropParticles.Length; pi++)
            {
                if (dropParticles[pi] == null) continue;
                dropParticles[pi].Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
                dropParticles[pi].gameObject.SetActive(false);
            }
            Light[] dropLights = prefab.GetComponentsInChildren<Light>(true);
            for (int li = 0; li < dropLights.Length; li++)
                if (dropLights[li] != null) dropLights[li].enabled = false;

            // Skinned renderers are only disabled; their meshes are left in place.
            SkinnedMeshRenderer[] skinned = prefab.GetComponentsInChildren<SkinnedMeshRenderer>(true);
            for (int i = 0; i < skinned.Length; i++)
                if (skinned[i] != null) skinned[i].enabled = false;

            // Static donor meshes outside the attach subtree are hidden and emptied; the attach
            // subtree gets the baked mesh later instead.
            MeshFilter[] existingFilters = prefab.GetComponentsInChildren<MeshFilter>(true);
            for (int i = 0; i < existingFilters.Length; i++)
            {
                MeshFilter f = existingFilters[i];
                if (f == null) continue;
                if (attach != null && f.transform.IsChildOf(attach)) continue;
                MeshRenderer existingRenderer = f.GetComponent<MeshRenderer>();
                if (existingRenderer != null)
                    existingRenderer.enabled = false;
                f.sharedMesh = null;
            }

            // New world-drop visual at the prefab root; the baked mesh already sits with its base
            // on the root origin.
            GameObject modelObj = new GameObject("EitrDishVisual");
            modelObj.transform.SetParent(prefab.transform, false);
            modelObj.transform.localPosition = Vector3.zero;
            modelObj.transform.localRotation = Quaternion.identity;
            modelObj.transform.localScale = Vector3.one;
            MeshFilter modelFilter = modelObj.AddComponent<MeshFilter>();
            modelFilter.sharedMesh = bakedMesh;
            MeshRenderer modelRenderer = modelObj.AddComponent<MeshRenderer>();
            modelRenderer.sharedMaterials = new Material[] { mat };
            modelRenderer.enabled = true;

            // A soft point light 0.28 m above the base, with no shadows, stands in for the donor
            // lights disabled above.
            GameObject lightObj = new GameObject("EitrFoodGlow");
            lightObj.transform.SetParent(prefab.transform, false);
            lightObj.transform.localPosition = new Vector3(0f, 0.28f, 0f);
            Light pointLight = lightObj.AddComponent<Light>();
            pointLight.type = LightType.Point;
            pointLight.color = glowColor;
            pointLight.range = 1.25f;
            pointLight.intensity = 0.35f;
            pointLight.shadows = LightShadows.None;

            // A prefab without an attach child gets an empty one, so the code below always has a
            // transform to fill.
            if (attach == null)
            {
                GameObject g = new GameObject("attach");
                g.transform.SetParent(prefab.transform, false);
                attach = g.transform;
            }
            attach.localPosition = Vector3.zero;
            attach.localRotation = Quaternion.identity;
            attach.localScale = Vector3.one;
            // The attach object is reset to identity and deactivated on the prefab, so its copy of
            // the mesh never renders beside the world-drop visual.
            attach.gameObject.SetActive(false);

            // Only the first filter that has a renderer receives the baked mesh; every other
            // renderer-bearing filter is hidden and emptied, so exactly one copy remains.
            MeshFilter[] attachFilters = attach.GetComponentsInChildren<MeshFilter>(true);
            bool attachPieceAssigned = false;
            for (int i = 0; i < attachFilters.Length; i++)
            {
                MeshFilter af = attachFilters[i];
                if (af == null) continue;
                MeshRenderer ar = af.GetComponent<MeshRenderer>();
                if (ar == null) continue;
                if (!attachPieceAssigned)
                {
                    // Dividing the local scale by the relative scale to attach cancels inherited
                    // scale, e.g. a parent chain scaled 2 gives local scale 0.5, keeping the baked
                    // size; a near-zero result is treated as 1.
                    float rel = NewDualAxesPlugin.GetRelativeScaleMagnitude(af.transform, attach);
                    if (rel < 0.00001f) rel = 1f;
                    af.transform.localPosition = Vector3.zero;
                    af.transform.localRotation = Quaternion.identity;
                    af.transform.localScale = Vector3.one / rel;
                    af.sharedMesh = bakedMesh;
                    ar.sharedMaterials = new Material[] { mat };
                    ar.enabled = true;
                    // Activates the transforms between the chosen filter and attach, so the mesh
                    // shows once attach itself is activated.
                    MagicStavesModule.EnsureTransformChainActiveUpTo(af.transform, attach);
                    attachPieceAssigned = true;
                }
                else
                {
                    ar.enabled = false;
                    af.sharedMesh = null;
                }
            }

            // When attach has no usable renderer, a child named model is created to hold the baked
            // mesh.
            if (!attachPieceAssigned)
            {
                GameObject modelChild = new GameObject("model");
                modelChild.transform.SetParent(attach, false);
                modelChild.transform.localPosition = Vector3.zero;
                modelChild.transform.localRotation = Quaternion.identity;
                modelChild.transform.localScale = Vector3.one;
                MeshFilter mf = modelChild.AddComponent<MeshFilter>();
                mf.sharedMesh = bakedMesh;
                MeshRenderer mr = modelChild.AddComponent<MeshRenderer>();
                mr.sharedMaterials = new Material[] { mat };
            }

            // The plugin's collider fitting runs first, then every box collider outside attach is
            // refit to the baked bounds.
            NewDualAxesPlugin.FitWorldDropColliders(prefab);
            FitAllBoxCollidersToDishBounds(prefab, bakedMesh.bounds, attach);

            // Emptying these lists leaves the component with nothing to toggle while the dish is a
            // placement ghost.
            DisableInPlacementGhost[] ghostComps = prefab.GetComponentsInChildren<DisableInPlacementGhost>(true);
            for (int gi = 0; gi < ghostComps.Length; gi++)
            {
                if (ghostComps[gi] != null)
                {
                    if (ghostComps[gi].m_objects != null) ghostComps[gi].m_objects.Clear();
                    if (ghostComps[gi].m_components != null) ghostComps[gi].m_components.Clear();
                }
            }
        }

        /// <summary>
        /// Sets every box collider outside skipSubtree to the dish bounds with minimum sizes of
        /// 0.24 × 0.12 × 0.24 m, and adds one at the root when none qualify.
        /// </summary>
        private static void FitAllBoxCollidersToDishBounds(GameObject root, Bounds dishBounds, Transform skipSubtree)
        {
            if (root == null) return;
            BoxCollider[] cols = root.GetComponentsInChildren<BoxCollider>(true);
            bool any = false;
            for (int i = 0; i < cols.Length; i++)
            {
                BoxCollider c = cols[i];
                if (c == null) continue;
                // Colliders under the attach subtree keep their donor shape and do not count
                // toward the "any" check.
                if (skipSubtree != null && c.transform.IsChildOf(skipSubtree)) continue;
                any = true;
                // Dividing by the collider's scale relative to root keeps the box in root space,
                // e.g. bounds 0.62 × 0.05 × 0.4 become 0.62 × 0.12 × 0.4, then 0.31 × 0.06 × 0.2
                // at a relative scale of 2.
                float rel = NewDualAxesPlugin.GetRelativeScaleMagnitude(c.transform, root.transform);
                if (rel < 0.00001f) rel = 1f;
                // Child colliders are moved onto the root origin so the root-space centre above
                // applies; a root collider's transform is left untouched.
                if (c.transform != root.transform)
                {
                    c.transform.localPosition = Vector3.zero;
                    c.transform.localRotation = Quaternion.identity;
                }
                c.center = dishBounds.center / rel;
                c.size = new Vector3(
                    Mathf.Max(0.24f, dishBounds.size.x) / rel,
                    Mathf.Max(0.12f, dishBounds.size.y) / rel,
                    Mathf.Max(0.24f, dishBounds.size.z) / rel);
            }
            // A root collider needs no scale correction because the bounds are already in root
            // space.
            if (!any)
            {
                BoxCollider root_c = root.AddComponent<BoxCollider>();
                root_c.center = dishBounds.center;
                root_c.size = new Vector3(
                    Mathf.Max(0.24f, dishBounds.size.x),
                    Mathf.Max(0.12f, dishBounds.size.y),
                    Mathf.Max(0.24f, dishBounds.size.z));
            }
        }

        // ====================================================================
        // NATIVE SERVING TRAY SUPPORT
        // Adds Piece / WearNTear to the item drop prefab itself.
        // ====================================================================
        private static void ConfigureNativeServingTraySupportOnFoodPrefab(GameObject foodPrefab, ItemDrop id, string nameToken, string descToken, Sprite icon)
        {
            // Makes the item prefab itself placeable: it gets a Piece whose only cost is one of
            // the same item, returned when the piece is removed.
            if (foodPrefab == null || id == null) return;

            // Reuses an existing Piece, so repeated calls from EnsureServingTrayPiecesLinked
            // overwrite the same component instead of stacking new ones.
            Piece piece = foodPrefab.GetComponent<Piece>();
            if (piece == null)
                piece = foodPrefab.AddComponent<Piece>();

            piece.m_name = nameToken;
            piece.m_description = descToken;
            piece.m_dlc = "";
            piece.m_category = Piece.PieceCategory.Meads; // Tray category
            piece.m_usage = Piece.UsageTagFlags.Food;
            piece.m_craftingStation = null;
            piece.m_canBeRemoved = true;
            
            piece.m_groundPiece = false;
            piece.m_groundOnly = false;
            piece.m_cultivatedGroundOnly = false;
            piece.m_waterPiece = false;
            piece.m_noInWater = true;
            piece.m_notOnWood = false;
            piece.m_notOnTiltingSurface = false;
            piece.m_inCeilingOnly = false;
            piece.m_notOnFloor = false;
            piece.m_allowedInDungeons = true;
            piece.m_onlyInTeleportArea = false;
            // Placement rules are all set explicitly, so nothing is inherited from a donor Piece;
            // any surface except water is allowed, including dungeons, and clipping is allowed.
            piece.m_clipEverything = true;

            if (icon != null)
                piece.m_icon = icon;

            // The requirement points at this prefab's own ItemDrop: placing consumes one dish and
            // m_recover gives it back on removal.
            Piece.Requirement req = new Piece.Requirement();
            req.m_resItem = id;
            req.m_amount = 1;
            req.m_amountPerLevel = 0;
            req.m_recover = true;
            piece.m_resources = new Piece.Requirement[] { req };

            // The added WearNTear starts with 10 health and no support role; an existing one keeps
            // its values.
            WearNTear wnt = foodPrefab.GetComponent<WearNTear>();
            if (wnt == null)
            {
                wnt = foodPrefab.AddComponent<WearNTear>();
                wnt.m_health = 10f; // Light plate health
                wnt.m_noRoofWear = false;
                wnt.m_noSupportWear = false;
                wnt.m_supports = false;
            }
            // Disabled whether newly added or inherited, per the inline note.
            wnt.enabled = false; // Do not rot on ground

            // Cleared again here because EnsureServingTrayPiecesLinked calls this method on
            // ObjectDB prefabs that never passed through RegisterCustomFood.
            id.m_pieceEnableObj = null;
            id.m_pieceDisabledObj = null;
        }

        /// <summary>
        /// Builds the four feast-piece clones; public so it can be called without a full dish
        /// registration, but it needs the meshes and materials cached by EnsureFoodAssetsLoaded.
        /// </summary>
        public static void RegisterServingTrayPieces(float scaleMult)
        {
            try
            {
                // Like the dish guard, this skips only while the first piece is still known to
                // PrefabManager.
                if (s_trayPiecesRegistered && PrefabManager.Instance.GetPrefab(StuffedNeckPiecePrefab) != null)
                    return;

                // With no feast piece to clone, the method returns without logging and the flag
                // stays false, so a later call retries.
                string donorPiece = FindLegacyFeastDonorPieceName();
                if (string.IsNullOrEmpty(donorPiece))
                    return;

                // Widths repeat the dish values and use the same scale multiplier, so tray and
                // item models match in size.
                RegisterLegacySavedWorldPiece(StuffedNeckPiecePrefab, donorPiece, StuffedNeckPrefab,
                    "$item_food_stuffedneck", "$item_food_stuffedneck_desc",
                    s_stuffedNeckIcon, s_stuffedNeckMesh, s_stuffedNeckMat, 0.62f * scaleMult, new Color(1f, 0.88f, 0.35f));

                RegisterLegacySavedWorldPiece(NecroSoupPiecePrefab, donorPiece, NecroSoupPrefab,
                    "$item_food_necrosoup", "$item_food_necrosoup_desc",
                    s_necroSoupIcon, s_necroSoupMesh, s_necroSoupMat, 0.56f * scaleMult, new Color(0.32f, 0.96f, 0.68f));

                RegisterLegacySavedWorldPiece(SadAuferPiecePrefab, donorPiece, SadAuferPrefab,
                    "$item_food_sadaufer", "$item_food_sadaufer_desc",
                    s_sadAuferIcon, s_sadAuferMesh, s_sadAuferMat, 0.55f * scaleMult, new Color(0.42f, 0.82f, 1f));

                RegisterLegacySavedWorldPiece(PlainsTartPiecePrefab, donorPiece, PlainsTartPrefab,
                    "$item_food_plainstart", "$item_food_plainstart_desc",
                    s_plainsTartIcon, s_plainsTartMesh, s_plainsTartMat, 0.55f * scaleMult, new Color(0.95f, 0.42f, 0.78f));

                s_trayPiecesRegistered = true;
            }
            catch (Exception e)
            {
                if (NewDualAxesPlugin.ModLogger != null)
                    NewDualAxesPlugin.ModLogger.LogError("[EitrFoods] RegisterServingTrayPieces error: " + e);
            }
        }

        /// <summary>
        /// First existing feast piece in list order becomes the donor for all four clones; null
        /// when none exist.
        /// </summary>
        private static string FindLegacyFeastDonorPieceName()
        {
            string[] preferred = new string[]
            {
                "piece_feastmeadows", "piece_feastblackforest", "piece_feastswamps", "piece_feastmountains", "piece_feastplains"
            };

            for (int i = 0; i < preferred.Length; i++)
            {
                if (PrefabManager.Instance.GetPrefab(preferred[i]) != null)
                    return preferred[i];
            }
            return null;
        }

        /// <summary>
        /// Turns a cloned feast piece into a single-dish piece whose Feast serves the matching food
        /// item; the clone is added to PrefabManager at the end.
        /// </summary>
        private static void RegisterLegacySavedWorldPiece(string piecePrefabName, string donorPieceName, string foodItemPrefabName,
            string nameToken, string descToken, Sprite icon, Mesh mesh, Material mat, float targetWidthMeters, Color glowColor)
        {
            // A failed clone returns early, leaving that one piece unregistered while the others
            // continue.
            GameObject prefab = PrefabManager.Instance.CreateClonedPrefab(piecePrefabName, donorPieceName);
            if (prefab == null)
                return;

            prefab.transform.localScale = Vector3.one;
            if (!prefab.activeSelf) prefab.SetActive(true);

            // Suppress rigidbodies/item drop parts on piece clone before injecting replacement mesh
            ItemDrop[] childIds = prefab.GetComponentsInChildren<ItemDrop>(true);
            for (int i = 0; i < childIds.Length; i++)
                if (childIds[i] != null) UnityEngine.Object.DestroyImmediate(childIds[i]);
            Rigidbody[] childRbs = prefab.GetComponentsInChildren<Rigidbody>(true);
            for (int i = 0; i < childRbs.Length; i++)
                if (childRbs[i] != null) UnityEngine.Object.DestroyImmediate(childRbs[i]);

            DisableInPlacementGhost[] ghostComps = prefab.GetComponentsInChildren<DisableInPlacementGhost>(true);
            for (int gi = 0; gi < ghostComps.Length; gi++)
            {
                if (ghostComps[gi] != null)
                {
                    if (ghostComps[gi].m_objects != null) ghostComps[gi].m_objects.Clear();
                    if (ghostComps[gi].m_components != null) ghostComps[gi].m_components.Clear();
                }
            }

            // Same fit as the item visual, e.g. a 1.1 m wide mesh with target 0.55 gives scale 0.5
            // and base at Y=0; the mesh is not null-checked here, so a missing asset throws and is
            // caught by the caller.
            Bounds b = mesh.bounds;
            float widest = Mathf.Max(0.05f, Mathf.Max(b.size.x, b.size.z));
            float scale = targetWidthMeters / widest;
            Vector3 offset = new Vector3(-b.center.x * scale, -b.min.y * scale, -b.center.z * scale);

            Mesh bakedMesh = NewDualAxesPlugin.BakeTransformedMesh(mesh, offset, Quaternion.identity, scale);
            bakedMesh.name = piecePrefabName + "_TrayMesh";

            ParticleSystem[] particles = prefab.GetComponentsInChildren<ParticleSystem>(true);
            for (int pi = 0; pi < particles.Length; pi++)
            {
                if (particles[pi] == null) continue;
                particles[pi].Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
                particles[pi].gameObject.SetActive(false);
            }

            Light[] lights = prefab.GetComponentsInChildren<Light>(true);
            for (int li = 0; li < lights.Length; li++)
                if (lights[li] != null) lights[li].enabled = false;

            // Unlike the item path, every donor renderer and mesh is hidden, with no attach
            // subtree spared.
            MeshRenderer[] oldRenderers = prefab.GetComponentsInChildren<MeshRenderer>(true);
            for (int ri = 0; ri < oldRenderers.Length; ri++)
                if (oldRenderers[ri] != null) oldRenderers[ri].enabled = false;

            MeshFilter[] oldFilters = prefab.GetComponentsInChildren<MeshFilter>(true);
            for (int fi = 0; fi < oldFilters.Length; fi++)
                if (oldFilters[fi] != null) oldFilters[fi].sharedMesh = null;

            // The model is added after the donor filters are emptied, so the loop above does not
            // clear it.
            GameObject modelObj = new GameObject("model");
            modelObj.transform.SetParent(prefab.transform, false);
            modelObj.transform.localPosition = Vector3.zero;
            modelObj.transform.localRotation = Quaternion.identity;
            modelObj.transform.localScale = Vector3.one;
            MeshFilter modelFilter = modelObj.AddComponent<MeshFilter>();
            modelFilter.sharedMesh = bakedMesh;
            MeshRenderer modelRenderer = modelObj.AddComponent<MeshRenderer>();
            modelRenderer.sharedMaterials = new Material[] { mat };
            modelRenderer.enabled = true;

            // A null skip subtree means every box collider on the clone is refit to the baked
            // bounds.
            FitAllBoxCollidersToDishBounds(prefab, bakedMesh.bounds, null);

            GameObject lightObj = new GameObject("EitrTrayGlow");
            lightObj.transform.SetParent(prefab.transform, false);
            lightObj.transform.localPosition = new Vector3(0f, 0.28f, 0f);
            Light pointLight = lightObj.AddComponent<Light>();
            pointLight.type = LightType.Point;
            pointLight.color = glowColor;
            pointLight.range = 1.25f;
            pointLight.intensity = 0.35f;
            pointLight.shadows = LightShadows.None;

            // Set up the serving logic: Piece and Feast
            GameObject foodItemPrefab = PrefabManager.Instance.GetPrefab(foodItemPrefabName);
            // The dish may not be found here; the Feast food item and requirement are then left as
            // cloned, and EnsureServingTrayPiecesLinked sets them later from ObjectDB.
            ItemDrop foodItemDrop = foodItemPrefab != null ? foodItemPrefab.GetComponent<ItemDrop>() : null;

            // Each use serves one item, and the feast parts list is cleared because the donor's
            // part objects were hidden above.
            Feast feast = prefab.GetComponent<Feast>();
            if (feast == null)
                feast = prefab.AddComponent<Feast>();

            feast.m_eatStacks = 1;
            if (foodItemDrop != null)
                feast.m_foodItem = foodItemDrop;
            if (feast.m_feastParts != null)
                feast.m_feastParts.Clear();

            // Pieces use the same category, usage flags and removability as the native item pieces
            // so both kinds look alike in the build menu.
            Piece piece = prefab.GetComponent<Piece>();
            if (piece != null)
            {
                piece.m_name = nameToken;
                piece.m_description = descToken;
                piece.m_dlc = "";
                piece.m_category = Piece.PieceCategory.Meads;
                piece.m_usage = Piece.UsageTagFlags.Food;
                piece.m_craftingStation = null;
                piece.m_canBeRemoved = true;

                if (icon != null)
                    piece.m_icon = icon;

                // Without a food item the donor's feast ingredients stay as the piece cost.
                if (foodItemDrop != null)
                {
                    Piece.Requirement req = new Piece.Requirement();
                    req.m_resItem = foodItemDrop;
                    req.m_amount = 1;
                    req.m_recover = true;
                    piece.m_resources = new Piece.Requirement[] { req };
                }
            }

            // Registered only with PrefabManager, not with any piece table;
            // EnsureServingTrayPiecesLinked takes them out of the Feaster table if they appear
            // there.
            PrefabManager.Instance.AddPrefab(prefab);
        }

        /// <summary>
        /// Runs against a live ObjectDB: finds the Feaster build table, removes the tray-piece
        /// clones, adds the dish item prefabs as placeable pieces, and points each clone's Feast
        /// and cost at that ObjectDB's dish.
        /// </summary>
        public static void EnsureServingTrayPiecesLinked(ObjectDB odb)
        {
            if (odb == null) return;

            // The two arrays are paired by index, so their order must match dish for dish.
            string[] mealPrefabs = new string[] { StuffedNeckPrefab, NecroSoupPrefab, SadAuferPrefab, PlainsTartPrefab };
            string[] piecePrefabs = new string[] { StuffedNeckPiecePrefab, NecroSoupPiecePrefab, SadAuferPiecePrefab, PlainsTartPiecePrefab };

            // Feaster is looked up in ObjectDB first and then in PrefabManager; with neither, the
            // table edits are skipped but the per-dish setup still runs.
            PieceTable feasterTable = null;
            GameObject feaster = odb.GetItemPrefab("Feaster");
            if (feaster == null && PrefabManager.Instance != null)
                feaster = PrefabManager.Instance.GetPrefab("Feaster");

            if (feaster != null)
            {
                ItemDrop feasterId = feaster.GetComponent<ItemDrop>();
                if (feasterId != null && feasterId.m_itemData != null && feasterId.m_itemData.m_shared != null)
                    feasterTable = feasterId.m_itemData.m_shared.m_buildPieces;
            }

            // Remove the separate serving pieces from the tray table so the menu does not show duplicates.
            if (feasterTable != null && feasterTable.m_pieces != null)
            {
                // Iterates backwards so RemoveAt does not shift unvisited entries; matching is by
                // exact GameObject name.
                for (int r = feasterTable.m_pieces.Count - 1; r >= 0; r--)
                {
                    GameObject existing = feasterTable.m_pieces[r];
                    if (existing == null) continue;
                    for (int k = 0; k < piecePrefabs.Length; k++)
                    {
                        if (existing.name == piecePrefabs[k])
                        {
                            feasterTable.m_pieces.RemoveAt(r);
                            break;
                        }
                    }
                }
            }

            // ObjectDB's copy is preferred over the PrefabManager one, so the piece setup and
            // requirements point at the prefab the game actually uses.
            for (int i = 0; i < mealPrefabs.Length; i++)
            {
                GameObject foodItem = odb.GetItemPrefab(mealPrefabs[i]);
                if (foodItem == null && PrefabManager.Instance != null)
                    foodItem = PrefabManager.Instance.GetPrefab(mealPrefabs[i]);
                if (foodItem == null) continue;

                ItemDrop foodId = foodItem.GetComponent<ItemDrop>();
                // Re-applies native piece support using the item's current name, description and
                // first icon, so it also covers prefabs built before this module's edits.
                if (foodId != null && foodId.m_itemData != null && foodId.m_itemData.m_shared != null)
                {
                    Sprite ic = foodId.m_itemData.m_shared.m_icons != null && foodId.m_itemData.m_shared.m_icons.Length > 0 ? foodId.m_itemData.m_shared.m_icons[0] : null;
                    ConfigureNativeServingTraySupportOnFoodPrefab(foodItem, foodId, foodId.m_itemData.m_shared.m_name, foodId.m_itemData.m_shared.m_description, ic);
                }

                // Contains prevents duplicates when this runs more than once per ObjectDB.
                if (feasterTable != null && feasterTable.m_pieces != null && !feasterTable.m_pieces.Contains(foodItem))
                    feasterTable.m_pieces.Add(foodItem);

                // The live ZNetScene copy is preferred, then the PrefabManager copy; if neither
                // exists, only the item side is set up.
                GameObject loadedPiece = null;
                if (ZNetScene.instance != null)
                    loadedPiece = ZNetScene.instance.GetPrefab(piecePrefabs[i]);
                if (loadedPiece == null && PrefabManager.Instance != null)
                    loadedPiece = PrefabManager.Instance.GetPrefab(piecePrefabs[i]);

                // Overwrites the clone's Feast food and its single requirement with this
                // ObjectDB's ItemDrop, replacing any donor ingredients left from registration.
                if (loadedPiece != null && foodId != null)
                {
                    Feast feast = loadedPiece.GetComponent<Feast>();
                    if (feast != null)
                    {
                        feast.m_foodItem = foodId;
                        feast.m_eatStacks = 1;
                    }
                    Piece pc = loadedPiece.GetComponent<Piece>();
                    if (pc != null)
                    {
                        Piece.Requirement req = new Piece.Requirement();
                        req.m_resItem = foodId;
                        req.m_amount = 1;
                        req.m_recover = true;
                        pc.m_resources = new Piece.Requirement[] { req };
                    }
                }
            }
        }

        /// <summary>
        /// Applies the Eitr boosts to PrefabManager's copies of the two vanilla foods, using 25
        /// when configs are not yet bound.
        /// </summary>
        public static void ApplyVanillaEitrBoostsFromPrefabManager()
        {
            if (PrefabManager.Instance == null) return;

            PatchVanillaFoodPrefab(PrefabManager.Instance.GetPrefab(VanillaNeckTailGrilled), (NeckTailGrilledEitr != null ? NeckTailGrilledEitr.Value : 25f));
            PatchVanillaFoodPrefab(PrefabManager.Instance.GetPrefab(VanillaMushroomYellow), (MushroomYellowEitr != null ? MushroomYellowEitr.Value : 25f));
        }

        /// <summary>
        /// Intended for each ObjectDB refresh: patches the vanilla foods there, then relinks the
        /// tray pieces; returns at once if the item list is missing.
        /// </summary>
        public static void EnsureFoodsReadyInObjectDB(ObjectDB odb)
        {
            if (odb == null || odb.m_items == null) return;

            float neckEitr = NeckTailGrilledEitr != null ? NeckTailGrilledEitr.Value : 25f;
            float mushEitr = MushroomYellowEitr != null ? MushroomYellowEitr.Value : 25f;

            // Each result is true only when that prefab had usable item data, so the log line
            // below reports at least one real patch.
            bool a = PatchVanillaFoodPrefab(odb.GetItemPrefab(VanillaNeckTailGrilled), neckEitr);
            bool b = PatchVanillaFoodPrefab(odb.GetItemPrefab(VanillaMushroomYellow), mushEitr);

            // Enforce Serving Tray layout memberships on the world foodstuffs
            EnsureServingTrayPiecesLinked(odb);

            // Logging happens at most once per process, even though the patch and relink run every
            // time.
            if (a || b)
            {
                if (!s_loggedVanillaPatchOnce && NewDualAxesPlugin.ModLogger != null)
                {
                    s_loggedVanillaPatchOnce = true;
                    NewDualAxesPlugin.ModLogger.LogInfo("[EitrFoods] Applied vanilla Eitr boosts in ObjectDB: NeckTailGrilled Eitr=" + neckEitr + ", MushroomYellow Eitr=" + mushEitr);
                }
            }
        }

        /// <summary>
        /// Overwrites only the Eitr value, leaving health and stamina as the game set them; returns
        /// false when the prefab or its item data is missing.
        /// </summary>
        private static bool PatchVanillaFoodPrefab(GameObject prefab, float eitrAmount)
        {
            if (prefab == null) return false;

            ItemDrop id = prefab.GetComponent<ItemDrop>();
            if (id == null || id.m_itemData == null || id.m_itemData.m_shared == null)
                return false;

            ItemDrop.ItemData.SharedData shared = id.m_itemData.m_shared;

            shared.m_foodEitr = eitrAmount;
            return true;
        }

        /// <summary>
        /// Sets Eitr on inventory item data, matched by name token instead of prefab name.
        /// </summary>
        public static void SyncInventoryVanillaFoodEitr(Inventory inv)
        {
            if (inv == null) return;
            List<ItemDrop.ItemData> items = inv.GetAllItems();
            if (items == null) return;

            float neckEitr = NeckTailGrilledEitr != null ? NeckTailGrilledEitr.Value : 25f;
            float mushEitr = MushroomYellowEitr != null ? MushroomYellowEitr.Value : 25f;

            // Items with missing data are skipped, and any name other than the two tokens is left
            // unchanged.
            for (int i = 0; i < items.Count; i++)
            {
                ItemDrop.ItemData data = items[i];
                if (data == null || data.m_shared == null) continue;

                string token = data.m_shared.m_name;
                // localized inventory keys are exactly "$item_necktailgrilled" and "$item_mushroomyellow"
                if (token == "$item_necktailgrilled")
                    data.m_shared.m_foodEitr = neckEitr;
                else if (token == "$item_mushroomyellow")
                    data.m_shared.m_foodEitr = mushEitr;
            }
        }
    }
}
