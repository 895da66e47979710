/*
 * Drives the weapon enchanting features through the game's own screens and checks what ends up in
 * each item's custom data. Weapons are either given an enchant by writing the three string keys
 * directly or enchanted at the table, whose recipe rows are picked by name and crafted by pressing
 * Craft and running frames. The soul crystal tests open the extraction overlay by using an empty
 * crystal, click its weapon card and confirm button, then inspect the filled crystal, the stripped
 * weapon and what the soul cauldron hands back. Preset config values of 0 or 100 make the
 * chance-based outcomes certain.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace PathOfTheFallen.Tests
{
    public class WeaponAttributesTests
    {
        /// <summary>
        /// Custom data values are strings, so a level is compared as "1", not as the number 1.
        /// </summary>
        private const string EnchantKey = "WeaponAttributes_Enchant";
        private const string BossKey = "WeaponAttributes_Boss";
        private const string LevelKey = "WeaponAttributes_Level";

        /// <summary>
        /// Gives a test an enchanted weapon without crafting one, and returns the same instance so
        /// the call can wrap host.Give.
        /// </summary>
        private static ItemDrop.ItemData Enchant(ItemDrop.ItemData weapon, string boss, string attrs, int level)
        {
            weapon.m_customData[EnchantKey] = attrs;
            weapon.m_customData[BossKey] = boss;
            weapon.m_customData[LevelKey] = level.ToString();
            return weapon;
        }

        /// <summary>Selects the listed recipe row whose recipe name matches, presses Craft and waits out the craft time.</summary>
        private static void Craft(PluginHost host, string recipeName, ItemDrop.ItemData item = null)
        {
            InventoryGui gui = InventoryGui.instance;
            // First throws if no row matches, so a recipe the station does not offer fails here;
            // passing item narrows the match to the row built for that exact item instance.
            var row = gui.GetAvailableRecipes().First(p => p.Recipe.name == recipeName && (item == null || p.ItemData == item));
            gui.SelectRecipe(row.Recipe, row.ItemData);
            // One frame lets the GUI apply the selection before Craft is pressed.
            GameHost.RunFrames(1);
            gui.OnCraftPressed();
            GameHost.RunFrames(150);
        }

        /// <summary>Opens the soul extraction screen by using (right-clicking) the empty crystal.</summary>
        private static bool UseEmptyCrystal(PluginHost host, ItemDrop.ItemData crystal)
        {
            // Tests expect false here whether the overlay opens or a message is shown; the crystal
            // count only drops once extraction is confirmed.
            bool consumed = host.Player.ConsumeItem(host.Player.GetInventory(), crystal);
            GameHost.RunFrames(1);
            return consumed;
        }

        private static GameObject ExtractionScreen()
        {
            // GameObject.Find only returns active objects, so null means the overlay is closed or
            // never opened.
            return GameObject.Find("Ixdatix_SoulExtractionOverlay");
        }

        private static void Click(GameObject root, System.Func<UnityEngine.UI.Button, bool> which)
        {
            // Invokes the first matching button's onClick directly, then runs a frame so the
            // overlay reacts; First throws if nothing matches.
            root.GetComponentsInChildren<UnityEngine.UI.Button>().First(which).onClick.Invoke();
            GameHost.RunFrames(1);
        }

        private static bool IsConfirm(UnityEngine.UI.Button b)
        {
            // The confirm button is recognised by its label text, not by its object name.
            var text = b.GetComponentInChildren<UnityEngine.UI.Text>();
            return text != null && text.text == "Extract Soul";
        }

        [Fact]
        public void EnchantingTable_CraftingScreen_EnchantsWeaponWithBossSoul_SpendingBossAndMobTrophy()
        {
            using var host = new PluginHost();
            var sword = host.Give("SwordIron");
            host.Give("TrophyEikthyr");
            host.Give("TrophyDeer", 2);

            host.UseStation("piece_enchanting_table");
            // Recipe names follow Recipe_Enchant_<weapon>__<trophy>__lvl<level>; level 1 takes the
            // boss trophy and one deer trophy, so 2 deer become 1.
            Craft(host, "Recipe_Enchant_SwordIron__TrophyEikthyr__lvl1", sword);

            Assert.Equal("lightning", sword.m_customData[EnchantKey]);
            Assert.Equal("eikthyr", sword.m_customData[BossKey]);
            Assert.Equal("1", sword.m_customData[LevelKey]);
            Assert.Equal(0, host.Count("TrophyEikthyr"));
            Assert.Equal(1, host.Count("TrophyDeer"));
            // The sword count staying at 1 shows the weapon is enchanted in place rather than
            // replaced.
            Assert.Equal(1, host.Count("SwordIron"));
            Assert.Contains("enchanted!", host.Output);
        }

        [Fact]
        public void EnchantingTable_Refuses_WithoutMobTrophy_AndUpgradeAboveTheStationLevel()
        {
            using var host = new PluginHost();
            var plain = host.Give("SwordIron");
            var enchanted = Enchant(host.Give("MaceIron"), "eikthyr", "lightning", 1);
            host.Give("TrophyEikthyr");

            host.UseStation("piece_enchanting_table");
            // Single also proves the plain sword gets exactly one row, and with no mob trophy that
            // row cannot be crafted.
            var row = InventoryGui.instance.GetAvailableRecipes().Single(p => p.ItemData == plain);
            Assert.False(row.CanCraft);
            // Pressing Craft anyway must change nothing: no enchant key, and the boss trophy kept.
            Craft(host, "Recipe_Enchant_SwordIron__TrophyEikthyr__lvl1", plain);
            Assert.False(plain.m_customData.ContainsKey(EnchantKey));
            Assert.Equal(1, host.Count("TrophyEikthyr"));

            // +2 needs 5 deer trophies and a level 2 table.
            host.Give("TrophyDeer", 5);
            // Upgrades of an existing enchant are listed on the upgrade tab and named after the
            // boss key, not the trophy.
            InventoryGui.instance.OnTabUpgradePressed();
            Craft(host, "Recipe_Enchant_MaceIron__eikthyr__lvl2", enchanted);
            Assert.Equal("1", enchanted.m_customData[LevelKey]);
            Assert.Equal(5, host.Count("TrophyDeer"));
            // At the base table the upgrade is refused with the station level message, and all 5
            // deer trophies stay.
            Assert.Contains("$msg_toofewstationlevel", host.Output);
        }

        [Fact]
        public void StationExtension_BuiltNextToTheTable_RaisesItsLevel_UnlockingThePlus2Upgrade()
        {
            using var host = new PluginHost();
            var sword = Enchant(host.Give("SwordIron"), "eikthyr", "lightning", 1);
            host.Give("TrophyDeer", 5);
            CraftingStation table = host.UseStation("piece_enchanting_table");
            // The extension is placed 2 m from the table, near enough to count toward its level.
            Object.Instantiate(ZNetScene.instance.GetPrefab("piece_enchant_ext_elder"), table.transform.position + Vector3.right * 2f, Quaternion.identity);
            GameHost.RunFrames(1);

            // GetLevel(true) counts nearby extensions, so one extension gives level 2, which the
            // +2 upgrade needs; that upgrade then spends all 5 deer trophies.
            Assert.Equal(2, table.GetLevel(true));
            InventoryGui.instance.OnTabUpgradePressed();
            Craft(host, "Recipe_Enchant_SwordIron__eikthyr__lvl2", sword);

            Assert.Equal("2", sword.m_customData[LevelKey]);
            Assert.Equal(0, host.Count("TrophyDeer"));
        }

        [Fact]
        public void EnchantUpgrade_CostsTheLevelsTrophyCount_ElderTakingOwnTrophiesBeforeFrostTroll()
        {
            using var host = new PluginHost();
            var sword = Enchant(host.Give("SwordIron"), "elder", "physical", 1);
            // Level 2 costs 5 trophies, and 2 forest plus 2 frost trolls make only 4, so the first
            // attempt leaves the level at 1.
            host.Give("TrophyForestTroll", 2);
            host.Give("TrophyFrostTroll", 2);

            host.UseStation("piece_enchanting_table", "piece_enchant_ext_elder");
            InventoryGui.instance.OnTabUpgradePressed();
            Craft(host, "Recipe_Enchant_SwordIron__elder__lvl2", sword);
            Assert.Equal("1", sword.m_customData[LevelKey]);

            host.Give("TrophyFrostTroll", 2);
            // With 2 forest and 4 frost trolls the cost is met: both forest trolls go first, then
            // 3 frost trolls, leaving 1.
            Craft(host, "Recipe_Enchant_SwordIron__elder__lvl2", sword);
            Assert.Equal("2", sword.m_customData[LevelKey]);
            Assert.Equal("physical", sword.m_customData[EnchantKey]);
            Assert.Equal(0, host.Count("TrophyForestTroll"));
            Assert.Equal(1, host.Count("TrophyFrostTroll"));
        }

        [Fact]
        public void EnchantedSword_UpgradedAtTheForge_KeepsItsEnchant_AndNoOtherItemGainsOne()
        {
            using var host = new PluginHost();
            var sword = Enchant(host.Give("SwordIron"), "eikthyr", "lightning", 2);
            host.Give("MaceIron");
            host.Give("Wood", 1);
            host.Give("Iron", 10);

            // forge_ext1 lifts the forge to the level the quality 2 recipe needs, and the Wood and
            // Iron cover the upgrade cost.
            host.UseStation("forge", "forge_ext1");
            InventoryGui.instance.OnTabUpgradePressed();
            Craft(host, "Recipe_SwordIron", sword);

            // Single shows the upgrade left one sword; the next assert shows the enchant stayed on
            // it and did not spread to the mace.
            var upgraded = host.Player.GetInventory().GetAllItems().Single(i => i.m_dropPrefab.name == "SwordIron");
            Assert.Equal(2, upgraded.m_quality);
            Assert.Equal(new[] { upgraded }, host.Player.GetInventory().GetAllItems().Where(i => i.m_customData.ContainsKey(EnchantKey)));
            Assert.Equal("lightning", upgraded.m_customData[EnchantKey]);
            Assert.Equal("2", upgraded.m_customData[LevelKey]);
        }

        [Fact]
        public void BlessedIdol_AtTheForgeOfPotential_UpgradesTheSword_SpendingTheIdol_AndWithoutOneIsRefused()
        {
            using var host = new PluginHost();
            var sword = host.Give("SwordIron");
            host.UseStation("piece_upgrader");
            InventoryGui.instance.OnTabUpgradePressed();
            // Without an idol in the inventory, the upgrade tab of this station lists no idol
            // recipes.
            Assert.DoesNotContain(InventoryGui.instance.GetAvailableRecipes(), p => p.Recipe.name.StartsWith("Recipe_PotF_Idol"));

            host.Give("BlessedUpgrader2Weapon");
            // Pressing the tab again rebuilds the list now that the idol is held.
            InventoryGui.instance.OnTabUpgradePressed();
            Craft(host, "Recipe_PotF_IdolBlessed__Recipe_SwordIron_Upgrader__BlessedUpgrader2Weapon", sword);

            Assert.Equal(2, sword.m_quality);
            Assert.Equal(0, host.Count("BlessedUpgrader2Weapon"));
        }

        [Fact]
        public void EnchantedWeapon_MeleeHit_CarriesTheBossElement()
        {
            using var host = new PluginHost();
            var sword = Enchant(host.Give("SwordIron"), "eikthyr", "lightning", 1);
            host.Player.EquipItem(sword);
            Transform me = host.Player.transform;
            // The troll is spawned 1.2 m straight ahead so the swing reaches it.
            GameObject troll = Object.Instantiate(ZNetScene.instance.GetPrefab("Troll"), me.position + me.forward * 1.2f, Quaternion.identity);
            GameHost.RunFrames(1);

            Assert.True(host.Player.StartAttack(null, false));
            GameHost.RunFrames(100);

            HitData hit = troll.GetComponent<Character>().GetLastHit();
            Assert.NotNull(hit);
            // 55 slash x 7% x level 1 = 3.85, rounded to the half step: 4.
            Assert.Equal(4f, hit.m_damage.m_lightning);
        }

        [Theory]
        [InlineData("SwordIron", "eikthyr", "lightning", 3, 0f, 12f)]      // 55 x 7% x 3 = 11.55 -> whole 12
        [InlineData("SwordIron", "queen", "poison,lightning", 1, 2.5f, 2.5f)] // 3.85 x 0.65 per element
        [InlineData("KnifeFlint", "eikthyr", "lightning", 2, 0f, 1f)]           // 10 x 7% x 0.75 x 2 = 1.05 -> 1
        [InlineData("KnifeFlint", "eikthyr", "lightning", 1, 0f, 0.5f)]         // 0.525 -> floor of 0.5 per level
        public void EnchantBonus_ScalesWithLevelArchetypeAndDualSoul(string weapon, string boss, string attrs, int level, float poison, float lightning)
        {
            using var host = new PluginHost();
            var item = Enchant(host.Give(weapon), boss, attrs, level);

            // Only the element channels are compared, as exact floats, so the bonus must be
            // rounded to the step shown in each inline case, such as 3.85 x 0.65 = 2.5025 giving
            // 2.5.
            HitData.DamageTypes damage = item.GetDamage();

            Assert.Equal(poison, damage.m_poison);
            Assert.Equal(lightning, damage.m_lightning);
        }

        [Fact]
        public void Hildir_SellsEmptySoulCrystal_AtTheConfiguredPrice_HaldorDoesNot()
        {
            using var host = new PluginHost("[02. Weapon Attributes]\nSoulCrystalTraderPrice = 250\n");
            // Haldor's list is read from the trader directly, while Hildir's offer is read from
            // the store screen that interacting with her opens.
            Trader haldor = Object.Instantiate(ZNetScene.instance.GetPrefab("Haldor")).GetComponent<Trader>();
            Trader hildir = Object.Instantiate(ZNetScene.instance.GetPrefab("Hildir")).GetComponent<Trader>();
            GameHost.RunFrames(1);

            Assert.DoesNotContain(haldor.GetAvailableItems(), t => t.m_prefab.name == "SoulCrystalEmpty");
            hildir.Interact(host.Player, false, false);
            Trader.TradeItem offer = StoreGui.instance.GetItems().Single(t => t.m_prefab.name == "SoulCrystalEmpty");
            Assert.Equal(250, offer.m_price);
        }

        [Fact]
        public void EmptySoulCrystal_Use_ConfirmSealsWeaponSoulInFilledCrystal_BreaksWeapon_AndBacklashes()
        {
            using var host = new PluginHost();
            var sword = Enchant(host.Give("SwordIron"), "eikthyr", "lightning", 3);
            // Two empty crystals are given so the count afterwards shows exactly one was spent.
            var crystal = host.Give("SoulCrystalEmpty", 2);

            Assert.False(UseEmptyCrystal(host, crystal));
            GameObject screen = ExtractionScreen();
            Assert.NotNull(screen);
            Click(screen, b => b.name == "WeaponCard");
            Click(screen, IsConfirm);

            Assert.Equal(1, host.Count("SoulCrystalEmpty"));
            ItemDrop.ItemData filled = host.Player.GetInventory().GetAllItems().Single(i => i.m_dropPrefab.name == "SoulCrystalFilled");
            Assert.Equal("eikthyr", filled.m_customData["SoulCrystal_Boss"]);
            // The filled crystal carries the sword's boss and level as strings, so a level 3
            // enchant is stored as "3".
            Assert.Equal("3", filled.m_customData["SoulCrystal_Level"]);
            // Each crystal keeps its own name, apart from the other and from the donor gem.
            Assert.Equal("$wa_item_soul_crystal_filled", filled.m_shared.m_name);
            Assert.Equal("$wa_item_soul_crystal_empty", crystal.m_shared.m_name);
            Assert.Equal("$item_ruby", ObjectDB.instance.GetItemPrefab("Ruby").GetComponent<ItemDrop>().m_itemData.m_shared.m_name);

            // Extraction strips the enchant, drops the sword's durability to 0, applies the
            // lightning status effect and closes the overlay.
            Assert.False(sword.m_customData.ContainsKey(EnchantKey));
            Assert.Equal(0f, sword.m_durability);
            Assert.NotNull(host.Player.GetSEMan().GetStatusEffect(SEMan.s_statusEffectLightning));
            Assert.Null(ExtractionScreen());
        }

        [Fact]
        public void EmptySoulCrystal_Use_WithoutEnchantedWeapon_OrOnceTheCrystalIsGone_OnlySaysSo()
        {
            using var host = new PluginHost();
            var crystal = host.Give("SoulCrystalEmpty");

            // With no enchanted weapon the overlay never opens; a message is shown and the crystal
            // is kept.
            Assert.False(UseEmptyCrystal(host, crystal));
            Assert.Null(ExtractionScreen());
            Assert.Contains("You have no enchanted weapons in your inventory!", host.Output);
            Assert.Equal(1, host.Count("SoulCrystalEmpty"));

            var sword = Enchant(host.Give("SwordIron"), "eikthyr", "lightning", 2);
            UseEmptyCrystal(host, crystal);
            GameObject screen = ExtractionScreen();
            Click(screen, b => b.name == "WeaponCard");
            // The crystal is removed between selecting the weapon and confirming, so the confirm
            // step has to look for it again and finds it gone.
            host.Player.GetInventory().RemoveItem(crystal);
            Click(screen, IsConfirm);

            Assert.Contains("Empty Soul Crystal not found in inventory!", host.Output);
            // Nothing is extracted: the sword keeps level 2 and no filled crystal appears.
            Assert.Equal("2", sword.m_customData[LevelKey]);
            Assert.Equal(0, host.Count("SoulCrystalFilled"));
        }

        [Theory]
        [InlineData(0, 0)]
        [InlineData(100, 1)]
        public void SoulCauldron_DissolvesFilledCrystal_ReturningHalfTheMobTrophies_AndBossTrophyByChance(int bossChance, int bossTrophies)
        {
            using var host = new PluginHost("[02. Weapon Attributes]\nSoulCauldronBossReturnChance = " + bossChance + "\n");
            var sword = Enchant(host.Give("SwordIron"), "eikthyr", "lightning", 2);
            UseEmptyCrystal(host, host.Give("SoulCrystalEmpty"));
            Click(ExtractionScreen(), b => b.name == "WeaponCard");
            Click(ExtractionScreen(), IsConfirm);
            var filled = host.Player.GetInventory().GetAllItems().Single(i => i.m_dropPrefab.name == "SoulCrystalFilled");

            host.UseStation("piece_soul_cauldron");
            // The cauldron recipe is named after the crystal's boss and level and takes the filled
            // crystal as its item.
            Craft(host, "Recipe_SoulCauldron_eikthyr__lvl2", filled);

            Assert.Equal(0, host.Count("SoulCrystalFilled"));
            // Levels 1 and 2 took 1 + 5 deer trophies; half of 6 comes back.
            Assert.Equal(3, host.Count("TrophyDeer"));
            Assert.Equal(bossTrophies, host.Count("TrophyEikthyr"));
        }

        [Theory]
        [InlineData(100, 1)]
        [InlineData(0, 0)]
        public void SlainMainBoss_DropsAnIdolOfDestruction_OfItsTier_ByTheConfiguredChance(int chance, int idols)
        {
            using var host = new PluginHost("[02. Weapon Attributes]\nBossDestructionIdolDropChance = " + chance + "\n");
            // Spawned at a fixed point away from the player; one frame lets it start up before it
            // is hit.
            Character boss = Object.Instantiate(ZNetScene.instance.GetPrefab("Eikthyr"), new Vector3(20f, 30f, 0f), Quaternion.identity).GetComponent<Character>();
            GameHost.RunFrames(1);

            var hit = new HitData();
            // A single hit of 10000 damage lies far above the boss's health, so it dies at once.
            hit.m_damage.m_damage = 10000f;
            boss.Damage(hit);
            GameHost.RunFrames(1);

            Assert.True(boss.IsDead());
            // Spawned drops are clones whose names start with the prefab name, hence StartsWith;
            // the null check skips drops already destroyed.
            Assert.Equal(idols, ItemDrop.s_instances.Count(d => d != null && d.name.StartsWith("DestructionUpgrader0")));
        }
    }
}
