/*
 * Exercises the weapon pack by crafting axes and soup at stations whose level is raised by
 * spawning extensions, by casting each staff and measuring eitr, health and status effects on
 * spawned players and enemies, and by checking the axes' skinned mesh, food effects and chest
 * loot. Config values are preset through the host so damage, costs and chances are known numbers,
 * and the class module is switched off where its start screen would take the input a cast needs.
 * After an extension is spawned, the test interacts with the station again so the craft is checked
 * at the new level.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace PathOfTheFallen.Tests
{
    public class WeaponPackTests
    {
        // The class choice screen that opens at the start takes the player's input while it is up.
        private const string NoClassChoice = "[00. Modules]\nEnableRPClasses = false\n";

        [Fact]
        public void SwampDualAxes_AreRegisteredWithTheirDamage_RefusedBelowForgeLevel2_AndCraftedThereFromTheirRecipe()
        {
            using var host = new PluginHost();
            Player player = host.Player;
            // These amounts match the recipe cost exactly, so every Iron and Guck is used up once
            // it crafts.
            host.Give("Iron", 25);
            host.Give("ElderBark", 12);
            host.Give("Root", 2);
            host.Give("Guck", 6);
            CraftingStation forge = host.UseStation("forge");

            // At the bare forge the attempt yields nothing and spends nothing, since the recipe
            // needs forge level 2.
            Assert.True(PluginHost.Craft("AxeDualSwamp"));
            Assert.Equal(0, host.Count("AxeDualSwamp"));
            Assert.Equal(25, host.Count("Iron"));

            PluginHost.Spawn("forge_ext1", forge.transform.position + Vector3.right);
            // Interacting again reopens the station so the craft below runs at level 2.
            forge.Interact(player, false, false);
            Assert.True(PluginHost.Craft("AxeDualSwamp"));

            // The axe is found by its shared name; 65 slash and 15 poison are the damages it was
            // registered with.
            ItemDrop.ItemData axe = player.GetInventory().GetAllItems().Single(i => i.m_shared.m_name == "$item_axedual_swamp");
            Assert.Equal(65f, axe.m_shared.m_damages.m_slash);
            Assert.Equal(15f, axe.m_shared.m_damages.m_poison);
            Assert.Equal(0, player.GetInventory().CountItems("$item_iron"));
            Assert.Equal(0, player.GetInventory().CountItems("$item_guck"));
        }

        /// <summary>Equips a staff of the given quality on a player with eitr to spare and casts it with the attack button.</summary>
        private static void Cast(PluginHost host, string staff, int quality)
        {
            Player player = host.Player;
            // Both maximum and current eitr are set to 100, so a spell's cost reads as 100 minus
            // what remains.
            player.SetMaxEitr(100f);
            player.AddEitr(100f);
            Assert.True(player.EquipItem(host.Give(staff, quality: quality)));
            PluginHost.Click(KeyCode.Mouse0);
        }

        [Fact]
        public void WhisperingWind_BladeCutsEachEnemyInItsPathOnce_WithinItsRange_ForTheLevelsSlash()
        {
            using var host = new PluginHost(NoClassChoice);
            Player player = host.Player;
            Vector3 look = player.GetLookDir();
            // Trolls stand at 4, 14 and 25 m along the look direction: the first two inside the
            // blade's range, the third outside it.
            Character[] trolls = new[] { 4f, 14f, 25f }.Select(d => PluginHost.Spawn("Troll", player.transform.position + look * d).GetComponent<Character>()).ToArray();

            Cast(host, "StaffMeadows", 2);
            // A quality 2 cast costs 18 eitr; the last argument is the number of decimal places
            // compared.
            Assert.Equal(100f - 18f, player.GetEitr(), 1);
            GameHost.RunFrames(60);

            // 25 slash and 15 for the second level, pushed by the knockback force.
            Assert.Equal(600f - 40f, trolls[0].GetHealth(), 1);
            Assert.Equal(100f, trolls[0].GetLastHit().m_pushForce);
            Assert.Equal(600f - 40f, trolls[1].GetHealth(), 1);
            // The 25 m troll keeps its full 600 health, and each troll in range loses 40 exactly
            // once, not once per frame of contact.
            Assert.Equal(600f, trolls[2].GetHealth());
        }

        [Fact]
        public void Purification_CleansesAndHealsPlayersWithinItsRadius_ByTheStaffsLevel()
        {
            using var host = new PluginHost(NoClassChoice);
            Player player = host.Player;
            host.Run("devcommands");
            // The console command gives the player a bleeding injury for the cleanse to remove,
            // alongside the poison added below.
            host.Run("enemyoverhaul injury bleed");
            Player ally = PluginHost.Spawn("Player", player.transform.position + Vector3.right * 8f).GetComponent<Player>();
            // The ally stands 8 m away, inside the radius, and the far player 12 m away, outside
            // it.
            Player far = PluginHost.Spawn("Player", player.transform.position + Vector3.right * 12f).GetComponent<Player>();
            foreach (Player p in new[] { player, ally, far })
            {
                p.SetMaxHealth(100f);
                p.SetHealth(10f);
                p.GetSEMan().AddStatusEffect(SEMan.s_statusEffectPoison);
            }

            Cast(host, "StaffBlackForest", 2);

            Assert.Equal(100f - 50f, player.GetEitr(), 1);
            // At quality 2 the cast costs 50 eitr and heals the two players in range from 10 to
            // 50, while the far one stays at 10 and keeps its poison.
            Assert.Equal(new[] { 50f, 50f, 10f }, new[] { player, ally, far }.Select(p => Mathf.Round(p.GetHealth())));
            Assert.False(player.GetSEMan().HaveStatusEffect("SE_CEO_Injury_Bleeding".GetStableHashCode()));
            Assert.False(ally.GetSEMan().HaveStatusEffect(SEMan.s_statusEffectPoison));
            Assert.True(far.GetSEMan().HaveStatusEffect(SEMan.s_statusEffectPoison));
        }

        [Fact]
        public void BloodHarvest_RaisesATotemWhoseFieldBuffsThePlayer_UntilTheTotemFallsAndTheBuffLingersOut()
        {
            using var host = new PluginHost(NoClassChoice + "[03. Weapon Pack - 8. Plains Staff (Blood Harvest)]\nFlatHealthCostV2 = 10\n");
            Player player = host.Player;
            // Status effects are looked up by the stable hash of their name.
            int buff = "SE_PlainsBloodFieldBuff".GetStableHashCode();

            Cast(host, "StaffPlains", 1);

            // This staff costs health rather than eitr: the preset flat cost of 10 takes the
            // player from 25 to 15.
            Assert.Equal(25f - 10f, player.GetHealth(), 1);
            GameHost.RunFrames(50);
            // After 50 frames the totem stands and its field has applied the buff.
            Assert.True(player.GetSEMan().HaveStatusEffect(buff));
            // The totem stands 15 s at quality 1; the buff lingers 5 s after the field is gone.
            GameHost.RunFrames(50, 0.3f);
            // The first longer run ends within the totem's life plus the linger, the second past
            // both, so only the second clears the buff.
            Assert.True(player.GetSEMan().HaveStatusEffect(buff));
            GameHost.RunFrames(30, 0.3f);
            Assert.False(player.GetSEMan().HaveStatusEffect(buff));
        }

        /// <summary>The centre of the right axe (the first sub-mesh) in a shown pair's skinned mesh.</summary>
        private static Vector3 RightAxeCentre(GameObject axes)
        {
            // Only the enabled renderer under attach_skin is used, being the pair actually shown;
            // Single fails if none or several are enabled.
            Mesh mesh = axes.transform.Find("attach_skin").GetComponentsInChildren<SkinnedMeshRenderer>().Single(r => r.enabled).sharedMesh;
            Vector3[] vertices = mesh.vertices;
            // Distinct counts each vertex once though it appears in several triangles, so the
            // centre is a plain average of sub-mesh 0's vertex positions.
            int[] right = mesh.GetTriangles(0).Distinct().ToArray();
            return right.Aggregate(Vector3.zero, (sum, i) => sum + vertices[i]) / right.Length;
        }

        [Fact]
        public void SwampDualAxes_AreSkinnedOnTheVanillaPair_AndTheGripOffsetSetInPlayMovesTheAxesInTheHand()
        {
            using var host = new PluginHost();
            Vector3 ahead = host.Player.transform.position + Vector3.forward * 3f;
            GameObject first = PluginHost.Spawn("AxeDualSwamp", ahead);
            GameHost.RunFrames(1);
            Assert.NotNull(first.GetComponentInChildren<NewDualAxesMod.DualAxeSkinScaler>());

            // The offset is changed between spawns, so only the second pair is built with it;
            // because both centres come from mesh vertices, the 0.1 shift must appear in the mesh
            // data itself for the distance to match to 3 places.
            NewDualAxesMod.NewDualAxesPlugin.GripPositionOffset.Value = new Vector3(0f, 0.1f, 0f);
            GameObject second = PluginHost.Spawn("AxeDualSwamp", ahead);
            GameHost.RunFrames(1);

            Assert.Equal(0.1f, Vector3.Distance(RightAxeCentre(first), RightAxeCentre(second)), 3);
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
            // Enemy and friendly skeleton both start at 40 health; the friendly one is placed 2 m
            // to the side of the target point.
            Character enemy = PluginHost.Spawn("Skeleton", ahead).GetComponent<Character>();
            Character friend = PluginHost.Spawn("Skeleton_Friendly", ahead + Vector3.right * 2f).GetComponent<Character>();
            GameHost.RunFrames(1);

            Assert.True(player.StartAttack(null, false));
            // The shot costs 80 eitr, taking 200 down to 120.
            Assert.Equal(120f, player.GetEitr(), 1);
            GameHost.RunFrames(20);
            // Each tick deals the preset 4 poison plus 3 spirit, 7 in all: the first takes the
            // enemy from 40 to 33, the next from 33 to 26, while the friendly skeleton stays at
            // 40.
            Assert.Equal(33f, enemy.GetHealth(), 1);
            Assert.Equal(40f, friend.GetHealth(), 1);

            GameHost.RunFrames(60);
            Assert.Equal(26f, enemy.GetHealth(), 1);
            Assert.Equal(40f, friend.GetHealth(), 1);
        }

        [Fact]
        public void MountainRailgun_DrawingDrainsEitrAtItsQualityRate()
        {
            using var host = new PluginHost(NoClassChoice + "[03. Weapon Pack - 7. Mountain Staff (Thor Tuning Railgun)]\nDrawEitrDrainPerSecond = 10\nDrawEitrDrainExtraPerLevel = 5\n");
            Player player = host.Player;
            player.SetMaxEitr(100f);
            player.AddEitr(100f);
            Assert.True(player.EquipItem(host.Give("StaffMountain", quality: 3)));

            // Holding the attack button keeps the staff drawing for the whole run.
            Input.SetKey(KeyCode.Mouse0, true);
            float start = Time.time;
            GameHost.RunFrames(50);
            float held = Time.time - start;

            // At quality 3 the drain is 10 + 5 x 2 = 20 eitr per second, so a hold of 1.5 s
            // expects 70; measuring the time actually held keeps the check independent of frame
            // length.
            Assert.Equal(100f - 20f * held, player.GetEitr(), 0);
        }

        [Fact]
        public void PlainsDualAxes_AreRefusedAtAForgeWithTwoExtensions_AndCraftedAtLevel4()
        {
            using var host = new PluginHost();
            host.Give("BlackMetal", 30);
            host.Give("FineWood", 10);
            host.Give("LinenThread", 15);
            host.Give("LoxPelt", 4);
            // Two extensions are not enough for the Plains axes; a third gives the level 4 the
            // recipe needs, and all 30 Black Metal given are used.
            CraftingStation forge = host.UseStation("forge", "forge_ext1", "forge_ext2");

            Assert.True(PluginHost.Craft("AxeDualPlains"));
            Assert.Equal(0, host.Count("AxeDualPlains"));

            PluginHost.Spawn("forge_ext3", forge.transform.position + Vector3.left);
            forge.Interact(host.Player, false, false);
            Assert.True(PluginHost.Craft("AxeDualPlains"));
            Assert.Equal(1, host.Count("AxeDualPlains"));
            Assert.Equal(0, host.Count("BlackMetal"));
        }

        [Fact]
        public void NecromancerSoup_CraftsAtACauldronWithOneExtension_NotWithout_AndEatenRaisesMaxEitrByItsEitrValue()
        {
            using var host = new PluginHost();
            Player player = host.Player;
            Assert.Equal(0f, player.GetMaxEitr());
            host.Give("WitheredBone");
            host.Give("Thistle");
            host.Give("Entrails", 2);
            host.Give("Ooze");
            CraftingStation cauldron = host.UseStation("piece_cauldron");

            Assert.True(PluginHost.Craft("FoodNecroSoup"));
            Assert.Equal(0, host.Count("FoodNecroSoup"));
            // Without the spice extension the craft yields nothing; with it one craft yields 3
            // soups.
            PluginHost.Spawn("cauldron_ext1_spice", cauldron.transform.position + Vector3.right);
            cauldron.Interact(player, false, false);
            Assert.True(PluginHost.Craft("FoodNecroSoup"));
            Assert.Equal(3, host.Count("FoodNecroSoup"));

            // Eating one soup raises max eitr from 0 to 50.
            Assert.True(player.ConsumeItem(player.GetInventory(), player.GetInventory().GetAllItems().Single(i => i.m_dropPrefab.name == "FoodNecroSoup")));
            Assert.Equal(50f, player.GetMaxEitr(), 1);
        }

        [Fact]
        public void NecromancerSoupServingTray_Used_ServesOneSoup_RaisingMaxEitr_AndIsEatenUp()
        {
            using var host = new PluginHost();
            Player player = host.Player;
            GameObject tray = PluginHost.Spawn(NewDualAxesMod.EitrFoodsModule.NecroSoupPiecePrefab, player.transform.position + Vector3.forward);
            GameHost.RunFrames(1);

            // Using the tray's Feast serves one soup, giving the same 50 max eitr as eating a
            // bowl.
            Assert.True(tray.GetComponent<Feast>().Interact(player, false, false));
            GameHost.RunFrames(1);

            Assert.Equal(50f, player.GetMaxEitr(), 1);
            // Unity's equality treats a destroyed object as null, so this passes once the emptied
            // tray is removed.
            Assert.True(tray == null);
        }

        [Fact]
        public void VanillaNeckTailGrilled_GetsConfiguredEitrBoost_WhenEaten()
        {
            using var host = new PluginHost("[03. Weapon Pack - 9. Eitr Foods (Vanilla Boosts)]\nNeckTailGrilledEitr = 12\n");
            Player player = host.Player;

            Assert.True(player.ConsumeItem(player.GetInventory(), host.Give("NeckTailGrilled")));

            // Max eitr starts at 0, so afterwards it equals the configured boost of 12.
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
            // The prefab's own table is swapped only around Instantiate and restored in finally,
            // so the shared prefab is left unchanged even if spawning throws.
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

            // Only these three part names are counted, so chance 1 must give exactly one part with
            // either table and chance 0 none.
            string[] relicParts = { "$item_part_windcrystal", "$item_part_carvedhandle", "$item_part_runicbinding" };
            Assert.Equal(parts, chest.GetComponent<Container>().GetInventory().GetAllItems().Count(i => relicParts.Contains(i.m_shared.m_name)));
        }
    }
}
