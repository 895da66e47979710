/*
 * Tests the enemy overhaul through a PluginHost started from config text: combat injuries dealt by
 * enemy hits, injury penalties applied through console commands, Hunt Champions with their kill
 * counter, perks and drops, and a cursed dungeon sealed by a warden. Helpers spawn vanilla
 * creatures, deal hits through Character.Damage and bring a champion down to a set fraction of its
 * health. A champion can also be woken from a ZDO, as a client loads one. Most tests first run
 * "devcommands" so that the "enemyoverhaul" console commands answer, then read their output text
 * and the game state afterwards.
 */
using System.Linq;
using PelmeTec;
using TMPro;
using UnityEngine;
using Xunit;

namespace PathOfTheFallen.Tests
{
    public class EnemyOverhaulTests
    {
        // A player with no class yet takes no damage; these tests hit a player who can be hurt.
        private const string Injuries = "[01. RP Classes - 0. General]\nInvulnerableDuringInitialChoice = false\n"
            + "[05. Enemy Overhaul - 2. Combat Injuries]\n";

        private static bool HasInjury(Character character, string type)
        {
            // Each injury is a status effect named SE_CEO_Injury_ plus its type, found by the
            // stable hash of that name.
            return character.GetSEMan().HaveStatusEffect(("SE_CEO_Injury_" + type).GetStableHashCode());
        }

        private static int InjuryCount(Character character)
        {
            // Counts how many of the six injury types the character has, so a test can tell
            // exactly one injury from none or several.
            return new[] { "Bleeding", "Hamstrung", "ArmorSunder", "Winded", "EitrBurn", "Rot" }.Count(t => HasInjury(character, t));
        }

        /// <summary>Places a creature of a vanilla prefab as the game does, optionally with stars.</summary>
        private static Character Spawn(string prefab, Vector3 position, int level = 1, bool boss = false)
        {
            // Level 1 is a creature without stars, so SetLevel is only called to add stars.
            Character character = PluginHost.Spawn(prefab, position).GetComponent<Character>();
            if (level > 1) character.SetLevel(level);
            character.m_boss = boss;
            return character;
        }

        /// <summary>A slash hit on the player from the front, dealt by the attacker through Character.Damage.</summary>
        private static void Hit(Player player, Character attacker, float slash, bool blockable = false)
        {
            HitData hit = new HitData();
            hit.m_damage.m_slash = slash;
            // Only a blockable hit can be caught by a raised shield; the default keeps shields out
            // of the test.
            hit.m_blockable = blockable;
            hit.m_dir = -player.transform.forward;
            hit.m_point = player.GetCenterPoint();
            // Setting the attacker gives the injury code the creature whose stars and boss flag
            // decide the chance.
            hit.SetAttacker(attacker);
            player.Damage(hit);
        }

        private static Player ToughPlayer(PluginHost host)
        {
            Player player = host.Player;
            // 200 health keeps the test hits from killing, and the bleeding and eitr burn numbers
            // below rest on this maximum.
            player.SetMaxHealth(200f);
            player.SetHealth(200f);
            return player;
        }

        [Fact]
        public void UnblockedEnemyHit_ThroughDamage_InjuresPlayer_WithTheWoundOfItsDamageType()
        {
            // A chance of 1 for the zero-star tier makes the level-1 greydwarf's hit certain to
            // injure.
            using var host = new PluginHost(Injuries + "ChanceZeroStar = 1\n");
            Player player = ToughPlayer(host);
            Character greydwarf = Spawn("Greydwarf", player.transform.position + Vector3.forward * 2f);

            Hit(player, greydwarf, 20f);

            // A slash hit gives Bleeding, and only Bleeding.
            Assert.True(HasInjury(player, "Bleeding"));
            Assert.Equal(1, InjuryCount(player));
        }

        [Theory]
        [InlineData("ChanceZeroStar", 1, false, true)]
        [InlineData("ChanceZeroStar", 2, false, false)]
        [InlineData("ChanceOneStarOrCursedMob", 2, false, true)]
        [InlineData("ChanceOneStarOrCursedMob", 3, false, false)]
        [InlineData("ChanceTwoStarBossOrChampion", 3, false, true)]
        [InlineData("ChanceTwoStarBossOrChampion", 1, true, true)]
        [InlineData("ChanceZeroStar", 1, true, false)]
        public void InjuryChance_IsTheTierOfTheAttackersStarsOrBoss(string onlyCertainChance, int level, bool boss, bool injured)
        {
            // Every tier is set to 0 first; the tier named by the case is then set to 1 by a later
            // line for the same key, which the test expects to win.
            using var host = new PluginHost(Injuries + "ChanceZeroStar = 0\nChanceOneStarOrCursedMob = 0\nChanceTwoStarBossOrChampion = 0\n"
                + onlyCertainChance + " = 1\n");
            Player player = ToughPlayer(host);
            // Levels 1, 2 and 3 are zero, one and two stars. A boss uses the two-star tier
            // whatever its level, which the last case shows: a level-1 boss under the zero-star
            // chance is not injured.
            Character attacker = Spawn("Greydwarf", player.transform.position + Vector3.forward * 2f, level, boss);

            Hit(player, attacker, 20f);

            Assert.Equal(injured, InjuryCount(player) == 1);
        }

        [Theory]
        [InlineData("", 7f, false)]
        [InlineData("", 40f, true)]
        [InlineData("EnableInjuries = false\n", 40f, false)]
        public void HitBelowMinHealthLost_BlockedHit_OrInjuriesOff_NeverInjures(string extra, float slash, bool blockedWithShield)
        {
            // Each case still costs the player health, so the missing injury comes only from the
            // 7.5 threshold (7 lost), from the shield block (40 blocked) or from injuries being
            // switched off.
            using var host = new PluginHost(Injuries + "ChanceZeroStar = 1\nMinHealthDamageForInjury = 7.5\n" + extra);
            Player player = ToughPlayer(host);
            Character greydwarf = Spawn("Greydwarf", player.transform.position + Vector3.forward * 2f);
            if (blockedWithShield)
            {
                ItemDrop.ItemData shield = player.GetInventory().AddItem("ShieldWood", 1, 1, 0, 0L, "");
                player.EquipItem(shield);
                player.SetBlocking(true);
            }

            Hit(player, greydwarf, slash, blockable: blockedWithShield);

            Assert.True(player.GetHealth() <= 200f - 7f, "the hit took health");
            Assert.Equal(0, InjuryCount(player));
        }

        [Fact]
        public void HamstrungAndArmorSunder_CutMoveSpeedAndBodyArmorByTheirPenalties()
        {
            // No class (whose choice screen would hold the controls) and no class speed.
            using var host = new PluginHost("[00. Modules]\nEnableRPClasses = false\n" + Injuries + "HamstrungMoveSpeedPenalty = 0.25\nArmorSunderPenalty = 0.3\n");
            Player player = host.Player;
            // The chest gives the player nonzero body armour to scale.
            player.EquipItem(player.GetInventory().AddItem("ArmorMageChest", 1, 1, 0, 0L, ""));
            // Holds W for 50 frames, releases it and runs one more frame so the move settles, then
            // gives the distance covered.
            float WalkForward()
            {
                Vector3 start = player.transform.position;
                Input.SetKey(KeyCode.W, true);
                GameHost.RunFrames(50);
                Input.SetKey(KeyCode.W, false);
                GameHost.RunFrames(1);
                return Vector3.Distance(start, player.transform.position);
            }
            float distance = WalkForward();
            float armor = player.GetBodyArmor();
            host.Run("devcommands");

            // A penalty of 0.25 leaves 0.75 of the speed; a sunder of 0.3 leaves 0.7 of the
            // armour.
            Assert.Contains("Applied Hamstrung", host.Run("enemyoverhaul injury hamstring"));
            host.Run("enemyoverhaul injury sunder");

            // The first walk must actually move, or the ratio check below would pass on zero.
            Assert.True(distance > 1f);
            Assert.Equal(distance * 0.75f, WalkForward(), 3);
            Assert.Equal(armor * 0.7f, player.GetBodyArmor(), 3);
        }

        [Fact]
        public void WindedHalvesStaminaRegen_AndEitrBurnTakesHealthForEitrSpent()
        {
            using var host = new PluginHost(Injuries + "WindedStaminaRegenPenalty = 0.5\nEitrBurnHealthDamageRatio = 0.5\n");
            Player player = ToughPlayer(host);
            host.Run("devcommands");

            // Empties stamina, waits 60 frames, then measures what regenerates over the next 25,
            // so both runs start from the same state.
            float RegenOverOneSecond()
            {
                player.UseStamina(player.GetStamina());
                GameHost.RunFrames(60);
                float before = player.GetStamina();
                GameHost.RunFrames(25);
                return player.GetStamina() - before;
            }

            float normal = RegenOverOneSecond();
            host.Run("enemyoverhaul injury winded");
            Assert.Equal(normal * 0.5f, RegenOverOneSecond(), 3);

            // Before Eitr Burn, spending eitr costs no health.
            player.UseEitr(20f);
            Assert.Equal(200f, player.GetHealth());
            host.Run("enemyoverhaul injury eitrburn");
            player.UseEitr(20f);
            // With a ratio of 0.5, spending 20 eitr costs 10 health: 200 - 10 = 190.
            Assert.Equal(190f, player.GetHealth(), 3);
        }

        [Fact]
        public void RotHalvesHealsAndFoodRegen_AndBleedingTicksHealthAway()
        {
            using var host = new PluginHost(Injuries + "RotHealingPenalty = 0.5\nBleedingBaseDPS = 3\n");
            Player player = ToughPlayer(host);
            host.Run("devcommands");

            player.SetHealth(100f);
            host.Run("enemyoverhaul injury rot");
            player.Heal(20f);
            // Rot halves the heal: 100 + 20 × 0.5 = 110.
            Assert.Equal(110f, player.GetHealth(), 3);

            host.Run("enemyoverhaul injury clear");
            host.Run("enemyoverhaul injury bleed");
            // 50 frames are enough for exactly one bleeding tick and no second.
            GameHost.RunFrames(50);
            // One tick landed: base 3 + 1.2% of 200 max health.
            Assert.Equal(110f - 5.4f, player.GetHealth(), 3);

            // Food regen is healing too, and is cut once.
            host.Run("enemyoverhaul injury clear");
            host.Run("enemyoverhaul injury rot");
            ItemDrop.ItemData meat = host.Give("CookedMeat");
            player.ConsumeItem(player.GetInventory(), meat);
            player.SetHealth(20f);
            // Waits up to 600 frames for the first food regen tick to change health, then checks
            // that this one tick was halved.
            for (int i = 0; i < 600 && player.GetHealth() == 20f; i++) GameHost.RunFrames(1);
            Assert.Equal(20f + meat.m_shared.m_foodRegen * 0.5f, player.GetHealth(), 3);
        }

        [Fact]
        public void InjuryClear_CleansesPlayersWithin15m_AndCountsThem()
        {
            using var host = new PluginHost();
            Player player = host.Player;
            host.Run("devcommands");
            // One player 10 m away and one 20 m away, on either side of the 15 m cleansing radius.
            Player near = Spawn("Player", player.transform.position + Vector3.right * 10f) as Player;
            Player far = Spawn("Player", player.transform.position + Vector3.right * 20f) as Player;
            int rot = "SE_CEO_Injury_Rot".GetStableHashCode();
            near.GetSEMan().AddStatusEffect(rot);
            far.GetSEMan().AddStatusEffect(rot);

            // "all" gives the local player all six injuries.
            host.Run("enemyoverhaul injury all");
            Assert.Equal(6, InjuryCount(player));

            // The two cleansed are the local player and the near one; the far one keeps its Rot.
            Assert.Contains("players cleansed: 2", host.Run("enemyoverhaul injury clear"));
            Assert.Equal(0, InjuryCount(player));
            Assert.Equal(0, InjuryCount(near));
            Assert.True(HasInjury(far, "Rot"));
        }

        [Fact]
        public void HuntChampion_AmbushesOnTheConfiguredKill_PassiveKillsUncounted_KillsLeftOnTheMinimap()
        {
            // Minimum and maximum both 5 make the ambush come on exactly the fifth counted kill.
            using var host = new PluginHost("[05. Enemy Overhaul - 1. Hunt Champions]\nHuntChampionMinKillsV2 = 5\nHuntChampionMaxKillsV2 = 5\n");
            Player player = host.Player;
            host.Run("devcommands");
            Vector3 near = player.transform.position + Vector3.forward * 2f;

            // HitDown with 0 kills outright; the deer is passive and not counted, the greydwarf
            // is.
            HitDown(player, Spawn("Deer", near), 0f);
            HitDown(player, Spawn("Greydwarf", near), 0f);
            Assert.Contains("kill counter: 1 / 5 (window 5..5)", host.Run("enemyoverhaul kills"));
            // The minimap shows the kills still needed: 5 - 1 = 4.
            Assert.Contains("<b>4</b>", GameObject.Find("CEO_MinimapChampionCounter").GetComponent<TMP_Text>().text);

            // Setting the counter to 4 makes the next kill the fifth; no other creature is left,
            // so any non-player found later is the champion.
            Assert.Contains("counter to: 4 / 5", host.Run("enemyoverhaul kills 4"));
            Assert.DoesNotContain(Character.GetAllCharacters(), c => !c.IsPlayer());
            HitDown(player, Spawn("Greydwarf", near), 0f);

            // The ambushing champion is of the same prefab as the creature whose kill set it off.
            Character champion = Character.GetAllCharacters().Single(c => !c.IsPlayer());
            Assert.Equal("Greydwarf", Utils.GetPrefabName(champion.gameObject));
            Assert.True(ChampionSystem.IsChampion(champion));
            // The counter restarts at 0 after the ambush.
            Assert.Contains("kill counter: 0 / 5", host.Run("enemyoverhaul kills"));
        }

        [Fact]
        public void ChampionCommand_SpawnsAFlaggedChampion_WithMultipliedHealth()
        {
            using var host = new PluginHost("[05. Enemy Overhaul - 1. Hunt Champions]\nChampionHPMultiplierV3 = 3\n");
            host.Run("devcommands");

            Assert.Contains("Ambush Champion (Greydwarf_Elite) spawned", host.Run("enemyoverhaul champion"));

            Character champion = Character.GetAllCharacters().Single(c => !c.IsPlayer());
            Assert.Equal("Greydwarf_Elite", Utils.GetPrefabName(champion.gameObject));
            Assert.True(champion.GetComponent<ZNetView>().GetZDO().GetBool("CEO_IsChamp", false));
            Assert.NotNull(champion.GetComponent<ChampionBehaviour>());
            // 150 base health for the elite, times the multiplier of 3, gives 450, and the
            // champion starts at full health.
            Assert.Equal(150f * 3f, champion.GetMaxHealth());
            Assert.Equal(champion.GetMaxHealth(), champion.GetHealth());
            // An unknown prefab gives a failure message and does not throw.
            Assert.Contains("Could not spawn 'NoSuchCreature'", host.Run("enemyoverhaul champion NoSuchCreature"));
        }

        /// <summary>A champion woken from its saved object data, as a client loading it does.</summary>
        private static Character WakeChampion(Player player, ChampionPerk secondPerk)
        {
            // The champion is built only from the ZDO's keys; CreateObject makes the game object
            // from that ZDO, and one frame lets the champion code read them.
            ZDO zdo = ZDOMan.instance.CreateNewZDO(player.transform.position + Vector3.forward * 5f, "Greydwarf_Elite".GetStableHashCode());
            zdo.Set("CEO_IsChamp", true);
            zdo.Set("CEO_Perk1", (int)ChampionPerk.ElementalInfusion);
            zdo.Set("CEO_Perk2", (int)secondPerk);
            // The stored maximum health is what the champion takes on; the RageBooster test checks
            // 450.
            zdo.Set("CEO_MaxHP", 450f);
            Character champion = ZNetScene.instance.CreateObject(zdo).GetComponent<Character>();
            GameHost.RunFrames(1);
            return champion;
        }

        [Fact]
        public void ChampionNearThePlayer_ShowsItsChampionLabel_OnTheEnemyHud()
        {
            using var host = new PluginHost();
            WakeChampion(host.Player, ChampionPerk.RageBooster);
            GameHost.RunFrames(1);

            string[] labels = EnemyHud.instance.GetComponentsInChildren<TMPro.TextMeshProUGUI>().Select(t => t.text).ToArray();
            // Exactly one label on the enemy HUD carries three stars, the champion's.
            Assert.Single(labels, l => l.Contains("★★★"));
        }

        private static void HitDown(Player player, Character champion, float toFraction)
        {
            HitData hit = new HitData();
            // Damage that leaves health at toFraction of the maximum; 0 kills. It goes through
            // m_damage, as other damage types could be reduced by resistances.
            hit.m_damage.m_damage = champion.GetHealth() - champion.GetMaxHealth() * toFraction;
            hit.SetAttacker(player);
            champion.Damage(hit);
            GameHost.RunFrames(1);
        }

        [Fact]
        public void RageBoosterChampion_EnragesAt40PercentHealth_AndRunsAQuarterFaster()
        {
            using var host = new PluginHost();
            Character champion = WakeChampion(host.Player, ChampionPerk.RageBooster);
            ChampionBehaviour behaviour = champion.GetComponent<ChampionBehaviour>();
            Assert.Equal(450f, champion.GetMaxHealth());
            float jog = champion.GetJogSpeedFactor();
            float run = champion.GetRunSpeedFactor();

            // 45% is above the threshold, so no rage yet; 40% (180 of 450) reaches it.
            HitDown(host.Player, champion, 0.45f);
            Assert.False(behaviour.IsEnraged);
            HitDown(host.Player, champion, 0.4f);

            Assert.True(behaviour.IsEnraged);
            // Enraged jog and run speeds are 1.25 times those read before the rage.
            Assert.Equal(jog * 1.25f, champion.GetJogSpeedFactor(), 3);
            Assert.Equal(run * 1.25f, champion.GetRunSpeedFactor(), 3);
        }

        [Fact]
        public void BloodlustBonusChampion_CallsTwoBodyguardsOnceAt68PercentHealth()
        {
            using var host = new PluginHost();
            Character champion = WakeChampion(host.Player, ChampionPerk.BloodlustBonus);

            HitDown(host.Player, champion, 0.7f);
            // At 70% the champion is still alone.
            Assert.Single(Character.GetAllCharacters(), c => !c.IsPlayer());
            HitDown(host.Player, champion, 0.68f);
            // Falling to 50% after the guards came must not call more, so the count stays 2.
            HitDown(host.Player, champion, 0.5f);

            Character[] guards = Character.GetAllCharacters().Where(c => !c.IsPlayer() && c != champion).ToArray();
            Assert.Equal(2, guards.Length);
            Assert.All(guards, g => Assert.True(g.GetComponent<ZNetView>().GetZDO().GetBool("CEO_ChampMinion", false)));
            // The ZDO flag records that the pack was used; the guards are flagged as minions in
            // their own ZDOs.
            Assert.True(champion.GetComponent<ZNetView>().GetZDO().GetBool("CEO_PackUsed", false));
        }

        [Fact]
        public void SlainChampion_DropsItsTrophies_CoinsForItsBiome_AndABlessedIdolOfItsTier()
        {
            // Equal minimum and maximum make the coin drop fixed at 20, and a chance of 100 makes
            // the idol certain.
            using var host = new PluginHost("[05. Enemy Overhaul - 1. Hunt Champions]\nChampionMinCoins = 20\nChampionMaxCoins = 20\n"
                + "[02. Weapon Attributes]\nChampionBlessedIdolDropChance = 100\n");
            Player player = host.Player;
            host.Run("devcommands");
            host.Run("enemyoverhaul champion BlobElite");

            HitDown(player, Character.GetAllCharacters().Single(c => !c.IsPlayer()), 0f);
            // Every drop is picked up by interacting with it; the array copy is needed because
            // picking up changes s_instances.
            foreach (ItemDrop drop in ItemDrop.s_instances.Where(d => d != null).ToArray()) drop.Interact(player, false, false);

            // An oozer drops no trophy of its own: the champion's three are blob trophies.
            Assert.Equal(3, host.Count("TrophyBlob"));
            // 20 coins x 0.75 in the Meadows, whose idols are of tier 0.
            Assert.Equal(15, host.Count("Coins"));
            Assert.Single(player.GetInventory().GetAllItems(), i => i.m_dropPrefab.name.StartsWith("BlessedUpgrader0"));
        }

        [Fact]
        public void CursedDungeon_ExitIsSealedWhileItsWardenLives_AndOpensWhenItDies()
        {
            using var host = new PluginHost();
            Player player = host.Player;
            host.Run("devcommands");
            // The crypt location spawns through the ZDO path, with its interior high above the
            // ground.
            GameObject crypt = ZoneSystem.instance.SpawnLocation("Crypt2", new Vector3(640f, 30f, 640f));
            // The exit is the teleport inside the interior, which lies above 3000.
            Teleport exit = crypt.GetComponentsInChildren<Teleport>().Single(t => t.transform.position.y > 3000f);
            // The player is put just inside, near the exit, and two frames let the dungeon load
            // around it.
            player.TeleportTo(exit.transform.position + Vector3.forward * 3f, Quaternion.identity, false);
            GameHost.RunFrames(2);

            Assert.Contains("is now CURSED & SEALED", host.Run("enemyoverhaul cursedungeon"));
            // The warden is the one creature whose ZDO carries the warden flag.
            Character warden = Character.GetAllCharacters().Single(c => c.GetComponent<ZNetView>()?.GetZDO().GetBool("CEO_IsWarden", false) == true);
            Assert.Contains("CurseState=1, LiveWarden=" + warden.name, host.Run("enemyoverhaul status"));
            // While the warden lives, the exit refuses and the player stays inside.
            Assert.False(exit.Interact(player, false, false));
            Assert.True(player.transform.position.y > 3000f);

            HitData kill = new HitData();
            // 10 more than the warden's health makes the hit lethal.
            kill.m_damage.m_damage = warden.GetHealth() + 10f;
            kill.SetAttacker(player);
            warden.Damage(kill);
            GameHost.RunFrames(2);
            Assert.Contains("CurseState=2, LiveWarden=NONE", host.Run("enemyoverhaul status"));

            // Once the warden is dead, the same exit takes the player down below 3000.
            Assert.True(exit.Interact(player, false, false));
            Assert.True(player.transform.position.y < 3000f);
        }
    }
}
