/*
 * Drives the Eitr armour through a PluginHost: each test builds the host, optionally from config
 * text, gives the player materials, stands it at a station and crafts or equips pieces, then
 * checks item stats, status effects and what is left in the inventory. Counts are read back
 * through host.Count, so every recipe check is a subtraction from the 10 given. Recipe parsing
 * happens only at registration, once per process, so the parsing test runs a new start of the game
 * through FreshStart.Run, which calls the static RegisteredHoodRecipe with the config text and
 * returns its result.
 */
using System.IO;
using System.Linq;
using TorreZa;
using UnityEngine;
using Xunit;

namespace PathOfTheFallen.Tests
{
    // The armour is registered once per process, when the vanilla prefabs first become available
    // (as in the game, where a new world keeps the registered items): the recipes and values
    // checked here are the defaults of the config.
    public class EitrArmorTests
    {
        [Fact]
        public void ForgeCraft_BlackForestHood_TakesItsConfiguredRecipe_AndGivesTheBaseArmourHood()
        {
            using var host = new PluginHost();
            Player player = host.Player;
            host.Give("Copper", 10);
            host.Give("TrollHide", 10);
            host.Give("SurtlingCore", 10);
            host.Give("Thistle", 10);
            host.UseStation("forge");

            // Crafting at quality 1 spends each entry's first amount, so the counts below are 10
            // minus that amount.
            Assert.True(PluginHost.Craft(QuabenixEitrArmorPlugin.BFHoodPrefab));

            ItemDrop.ItemData hood = player.GetInventory().GetAllItems().Single(i => i.m_dropPrefab != null && i.m_dropPrefab.name == QuabenixEitrArmorPlugin.BFHoodPrefab);
            Assert.Equal("$item_forestshaman_hood", hood.m_shared.m_name);
            Assert.Equal(1, hood.m_quality);
            // The hood's armour and eitr regen come from the config defaults at quality 1.
            Assert.Equal(5f, hood.GetArmor());
            Assert.Equal(0.10f, hood.m_shared.m_eitrRegenModifier, 3);
            // "Copper:4:2,TrollHide:4:2,SurtlingCore:1:1,Thistle:4:2"
            Assert.Equal(6, host.Count("Copper"));
            Assert.Equal(6, host.Count("TrollHide"));
            Assert.Equal(9, host.Count("SurtlingCore"));
            Assert.Equal(6, host.Count("Thistle"));
        }

        [Fact]
        public void ForgeUpgrade_RaisesArmourByArmorPerLevel_AndCostsThePerLevelAmounts()
        {
            using var host = new PluginHost();
            Player player = host.Player;
            // The robe starts at quality 1, so passing it to Craft upgrades it to 2 rather than
            // making a new one.
            ItemDrop.ItemData robe = player.GetInventory().AddItem(QuabenixEitrArmorPlugin.MTChestPrefab, 1, 1, 0, 0L, "");
            host.Give("Silver", 10);
            host.Give("WolfPelt", 10);
            host.Give("Obsidian", 10);
            host.Give("Crystal", 10);
            // All three forge pieces are named, so the station is raised high enough for the
            // upgrade.
            host.UseStation("forge", "forge_ext1", "forge_ext2");

            Assert.True(PluginHost.Craft(QuabenixEitrArmorPlugin.MTChestPrefab, robe));

            ItemDrop.ItemData upgraded = player.GetInventory().GetAllItems().Single(i => i.m_dropPrefab != null && i.m_dropPrefab.name == QuabenixEitrArmorPlugin.MTChestPrefab);
            Assert.Equal(2, upgraded.m_quality);
            // The base armour of 8 plus one level of armour per level (2) gives 10 at quality 2.
            Assert.Equal(8f + 2f, upgraded.GetArmor());
            Assert.Equal(4, upgraded.m_shared.m_maxQuality);
            // "Silver:8:3,WolfPelt:6:3,Obsidian:6:3,Crystal:4:2": the per-level amounts only.
            Assert.Equal(7, host.Count("Silver"));
            Assert.Equal(7, host.Count("WolfPelt"));
            Assert.Equal(7, host.Count("Obsidian"));
            Assert.Equal(8, host.Count("Crystal"));
        }

        [Fact]
        public void FullSetWorn_AddsTheSetBonusEffect_WhichRaisesEitrRegen_AndTwoPiecesDoNot()
        {
            using var host = new PluginHost();
            Player player = host.Player;
            Inventory inventory = player.GetInventory();
            ItemDrop.ItemData hood = inventory.AddItem(QuabenixEitrArmorPlugin.BFHoodPrefab, 1, 1, 0, 0L, "");
            ItemDrop.ItemData robe = inventory.AddItem(QuabenixEitrArmorPlugin.BFChestPrefab, 1, 1, 0, 0L, "");
            ItemDrop.ItemData legs = inventory.AddItem(QuabenixEitrArmorPlugin.BFLegsPrefab, 1, 1, 0, 0L, "");
            // The set effect is found by the stable hash of its name, the same key
            // HaveStatusEffect looks up.
            int setHash = QuabenixEitrArmorPlugin.BFSetEffectName.GetStableHashCode();

            player.EquipItem(hood);
            player.EquipItem(robe);
            // Two pieces of the set are not enough for the set effect.
            Assert.False(player.GetSEMan().HaveStatusEffect(setHash));

            player.EquipItem(legs);
            Assert.True(player.GetSEMan().HaveStatusEffect(setHash));
            // The three pieces' own modifiers add up: 0.10 + 0.15 + 0.15 = 0.40.
            Assert.Equal(0.10f + 0.15f + 0.15f, player.GetEquipmentEitrRegenModifier(), 3);
            float mult = 1f;
            player.GetSEMan().ModifyEitrRegen(ref mult);
            // The set effect raises the eitr regen multiplier from 1 to 1.20 on its own, apart
            // from the pieces' modifiers.
            Assert.Equal(1.20f, mult, 3);

            player.UnequipItem(robe);
            // Taking off any one piece removes the set effect again.
            Assert.False(player.GetSEMan().HaveStatusEffect(setHash));
        }

        [Fact]
        public void LegacyWolfHairAndFenrisHair_AreStrippedFromMountainRecipes_AndTheConfigFileIsRewritten()
        {
            // The config holds legacy ingredients with stray spaces, as an old config file would.
            using var host = new PluginHost(
                "[04. Eitr Armor - 2. Mountain Set]\n" +
                "HoodRecipe = Silver:5:2, FenrisHair:3:1,Crystal:2:1\n" +
                "ChestRecipe = WolfHairBundle:2:1,Silver:8:3\n" +
                "LegsRecipe = Silver:6:2\n");

            // FenrisHair is dropped and the space before it trimmed; the other entries keep their
            // order and amounts.
            Assert.Equal("Silver:5:2,Crystal:2:1", QuabenixEitrArmorPlugin.MTHoodRecipe.Value);
            Assert.Equal("Silver:8:3", QuabenixEitrArmorPlugin.MTChestRecipe.Value);
            Assert.Equal("Silver:6:2", QuabenixEitrArmorPlugin.MTLegsRecipe.Value);
            // The cleaned values are saved back to the file, not only held in memory.
            string saved = File.ReadAllText(host.ConfigPath);
            Assert.Contains("HoodRecipe = Silver:5:2,Crystal:2:1", saved);
            Assert.Contains("ChestRecipe = Silver:8:3", saved);
            Assert.DoesNotContain("FenrisHair", saved);
            Assert.DoesNotContain("WolfHairBundle", saved);
        }

        [Fact]
        public void RecipeString_SkipsEntriesWithOneField_DropsEntriesWithNoAmounts_AndKeepsPerLevelOnlyEntries()
        {
            // The strings are read once per start of the game, when the armour is registered, so
            // the config is read by a new start of the game.
            string[] hood = FreshStart.Run(typeof(EitrArmorTests), nameof(RegisteredHoodRecipe),
                "[04. Eitr Armor - 1. Black Forest Set]\nHoodRecipe = Iron:2:1 ,Wood,Stone:0:0, Crystal:0:1,Resin:x:3,,Flint:3\n");

            // Traced through the input: "Iron:2:1 " is trimmed; "Wood" has one field and is
            // skipped; "Stone:0:0" has no amounts and is dropped; "Crystal:0:1" stays as it has a
            // per-level amount; the unreadable amount in "Resin:x:3" becomes 0; the empty entry is
            // skipped; "Flint:3" gets 0 per level.
            Assert.Equal(new[] { "Iron:2:1", "Crystal:0:1", "Resin:0:3", "Flint:3:0" }, hood);
        }

        /// <summary>Starts the game with the config; returns the registered Black Forest hood recipe.</summary>
        public static string[] RegisteredHoodRecipe(string config)
        {
            using var host = new PluginHost(config);
            // The hood's recipe is looked up by the prefab name of its item, which must be unique.
            Recipe recipe = ObjectDB.instance.m_recipes.Single(r => r.m_item.name == QuabenixEitrArmorPlugin.BFHoodPrefab);
            // Each resource is written back as name:amount:perLevel, so the test compares it with
            // the config's own notation.
            return recipe.m_resources.Select(r => r.m_resItem.name + ":" + r.m_amount + ":" + r.m_amountPerLevel).ToArray();
        }
    }
}
