using System.Linq;
using UnityEngine;
using Xunit;

namespace PathOfTheFallen.Tests
{
    public class WeaponPackTests
    {
        private static Recipe RecipeFor(string prefab)
        {
            return ObjectDB.instance.m_recipes.Single(r => r != null && r.m_item != null && r.m_item.name == prefab);
        }

        [Fact]
        public void SwampDualAxes_AreRegisteredWithTheirDamage_AndCraftedAtForgeFromTheirRecipe()
        {
            using var host = new PluginHost();
            Player player = host.Player;
            GameObject forge = Object.Instantiate(ZNetScene.instance.GetPrefab("forge"), player.transform.position, Quaternion.identity);
            player.SetCraftingStation(forge.GetComponent<CraftingStation>());
            host.Give("Iron", 25);
            host.Give("ElderBark", 12);
            host.Give("Root", 2);
            host.Give("Guck", 6);

            InventoryGui gui = InventoryGui.instance;
            gui.Show(null);
            gui.SelectRecipe(RecipeFor("AxeDualSwamp"));
            gui.OnCraftPressed();
            GameHost.RunFrames(200);

            ItemDrop.ItemData axe = player.GetInventory().GetAllItems().Single(i => i.m_shared.m_name == "$item_axedual_swamp");
            Assert.Equal(65f, axe.m_shared.m_damages.m_slash);
            Assert.Equal(15f, axe.m_shared.m_damages.m_poison);
            Assert.Equal(0, player.GetInventory().CountItems("$item_iron"));
            Assert.Equal(0, player.GetInventory().CountItems("$item_guck"));
        }

        [Fact]
        public void SwampCenser_ShotBurstsIntoMiasmaCloud_ThatDamagesEnemiesEachTick_ButSparesFriendlies()
        {
            using var host = new PluginHost("[03. Weapon Pack - 6. Swamp Staff (Restless Spirit Censer)]\nPoisonDamagePerTickV3 = 4\nSpiritDamagePerTickV2 = 3\nTickIntervalSecondsV2 = 1\n");
            Player player = host.Player;
            player.SetMaxEitr(200f);
            player.AddEitr(200f);
            Assert.True(player.EquipItem(host.Give("StaffSwamp")));
            Vector3 ahead = player.transform.position + player.GetLookDir() * 6f;
            Character enemy = PluginHost.Spawn("Skeleton", ahead).GetComponent<Character>();
            Character friend = PluginHost.Spawn("Skeleton_Friendly", ahead + Vector3.right * 2f).GetComponent<Character>();
            GameHost.RunFrames(1);

            Assert.True(player.StartAttack(null, false));
            Assert.Equal(120f, player.GetEitr(), 1);
            GameHost.RunFrames(20);
            Assert.Equal(33f, enemy.GetHealth(), 1);
            Assert.Equal(40f, friend.GetHealth(), 1);

            GameHost.RunFrames(60);
            Assert.Equal(26f, enemy.GetHealth(), 1);
            Assert.Equal(40f, friend.GetHealth(), 1);
        }

        [Fact]
        public void MountainRailgun_DrawingDrainsEitrAtItsQualityRate()
        {
            using var host = new PluginHost("[00. Modules]\nEnableRPClasses = false\n[03. Weapon Pack - 7. Mountain Staff (Thor Tuning Railgun)]\nDrawEitrDrainPerSecond = 10\nDrawEitrDrainExtraPerLevel = 5\n");
            Player player = host.Player;
            player.SetMaxEitr(100f);
            player.AddEitr(100f);
            Assert.True(player.EquipItem(host.Give("StaffMountain", quality: 3)));

            Input.SetKey(KeyCode.Mouse0, true);
            float start = Time.time;
            GameHost.RunFrames(50);
            float held = Time.time - start;

            Assert.Equal(100f - 20f * held, player.GetEitr(), 0);
        }

        [Fact]
        public void NecromancerSoup_EatenThroughConsumeItem_RaisesMaxEitrByItsEitrValue()
        {
            using var host = new PluginHost();
            Player player = host.Player;
            Assert.Equal(0f, player.GetMaxEitr());

            Assert.True(player.ConsumeItem(player.GetInventory(), host.Give("FoodNecroSoup")));

            Assert.Equal(50f, player.GetMaxEitr(), 1);
        }

        [Fact]
        public void VanillaNeckTailGrilled_GetsConfiguredEitrBoost_WhenEaten()
        {
            using var host = new PluginHost("[03. Weapon Pack - 9. Eitr Foods (Vanilla Boosts)]\nNeckTailGrilledEitr = 12\n");
            Player player = host.Player;

            Assert.True(player.ConsumeItem(player.GetInventory(), host.Give("NeckTailGrilled")));

            Assert.Equal(12f, player.GetMaxEitr(), 1);
        }

        /// <summary>The chest prefab's own table hands out one relic part; an empty table leaves the add to the patch.</summary>
        [Theory]
        [InlineData("1", true, 1)]
        [InlineData("0", true, 0)]
        [InlineData("1", false, 1)]
        public void MeadowsTreasureChest_GetsOneRelicPart_AtTheConfiguredChance_NeverASecond(string chance, bool emptyTable, int parts)
        {
            using var host = new PluginHost("[03. Weapon Pack - 4. Meadows Staff (Whispering Wind)]\nMeadowsChestPartChance = " + chance + "\n");
            Container prefab = ZNetScene.instance.GetPrefab("TreasureChest_meadows").GetComponent<Container>();
            DropTable table = prefab.m_defaultItems;
            if (emptyTable)
            {
                prefab.m_defaultItems = new DropTable();
            }
            GameObject chest;
            try
            {
                chest = Object.Instantiate(prefab.gameObject, Vector3.zero, Quaternion.identity);
            }
            finally
            {
                prefab.m_defaultItems = table;
            }

            string[] relicParts = { "$item_part_windcrystal", "$item_part_carvedhandle", "$item_part_runicbinding" };
            Assert.Equal(parts, chest.GetComponent<Container>().GetInventory().GetAllItems().Count(i => relicParts.Contains(i.m_shared.m_name)));
        }
    }
}
