/*
 * Drives the RP class features through the same inputs a player uses: hotkeys pressed over frames,
 * clicks on the class selection and class tree buttons, console commands, and hits sent through
 * Character.Damage. Cards, widgets and buttons are found through private static fields of the UI
 * classes, read by reflection. A test starts a PluginHost, usually picks a class with Choose and
 * learns nodes with Learn. It then measures health, eitr, durability, status effects or the tree
 * string kept in the player's custom data. Worked numbers in the assertions follow from the
 * configured percentages.
 */
using System.Collections;
using System.Linq;
using System.Reflection;
using PelroNix;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace PathOfTheFallen.Tests
{
    public class RPClassesTests
    {
        /// <summary>
        /// Added to the host config by the tests that learn tree nodes right after choosing a
        /// class, with no levelling in between.
        /// </summary>
        private const string NoProgression = "[01. RP Classes - 0b. Class Evolution]\nEnableClassProgression = false\n";

        private static bool Has(Character c, string effect)
        {
            // Status effects are looked up by the stable hash of their name, so a misspelt name
            // simply reads as absent.
            return c.GetSEMan().HaveStatusEffect(effect.GetStableHashCode());
        }

        /// <summary>
        /// Sends a plain damage hit from the player and returns the health the target actually
        /// lost, so every modifier the plugin applies shows in the result. For example, a Warrior's
        /// first 10-point hit on a full-health troll returns 12.5.
        /// </summary>
        private static float HitFor(Character target, Player attacker, float damage)
        {
            float before = target.GetHealth();
            var hit = new HitData();
            hit.m_damage.m_damage = damage;
            hit.m_point = target.GetCenterPoint();
            hit.SetAttacker(attacker);
            target.Damage(hit);
            return before - target.GetHealth();
        }

        /// <summary>An enemy's hit on the player from the front, through Character.Damage; an arrow is ranged and blockable.</summary>
        private static void EnemyHit(Player p, Character enemy, float slash, float arrowPierce = 0f)
        {
            var hit = new HitData();
            hit.m_damage.m_slash = slash;
            hit.m_damage.m_pierce = arrowPierce;
            // Only an arrow, meaning pierce above zero, is marked ranged and blockable; a pure
            // slash is neither, so it always reaches the player's health.
            hit.m_ranged = hit.m_blockable = arrowPierce > 0f;
            hit.m_dir = -p.transform.forward;
            hit.m_point = p.GetCenterPoint();
            hit.SetAttacker(enemy);
            p.Damage(hit);
        }

        /// <summary>
        /// Holds the key down for one frame and up for another, so two calls in a row are two
        /// separate presses rather than one held key.
        /// </summary>
        private static void Press(KeyCode key)
        {
            Input.SetKey(key, true);
            GameHost.RunFrames(1);
            Input.SetKey(key, false);
            GameHost.RunFrames(1);
        }

        /// <summary>Presses jump with the block button held, as a player dodges.</summary>
        private static void Dodge()
        {
            Input.SetKey(KeyCode.Mouse1, true);
            Press(KeyCode.Space);
            Input.SetKey(KeyCode.Mouse1, false);
        }

        private static T TreeField<T>(string name)
        {
            // Callers open the tree before reading these fields, so the widgets and buttons read
            // are the live ones on screen.
            return (T)typeof(RPClassTreeUI).GetField(name, BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        }

        /// <summary>Opens the class tree with its hotkey, clicks each node card then Learn, and closes it.</summary>
        private static void Learn(params string[] nodes)
        {
            // The first K press opens the tree and the last one closes it, so Learn assumes the
            // tree starts closed.
            Press(KeyCode.K);
            var widgets = TreeField<IDictionary>("s_nodeWidgets");
            foreach (string id in nodes)
            {
                object widget = widgets[id];
                // A widget's RootRt holds the node card, and clicking its Button selects the node
                // that the Learn button then acts on.
                var card = (Component)widget.GetType().GetField("RootRt").GetValue(widget);
                card.GetComponent<Button>().onClick.Invoke();
                TreeField<Button>("s_learnBtn").onClick.Invoke();
                // A node the tree refuses, such as a1 before root, leaves the stored tree
                // unchanged rather than throwing, and several tests rely on exactly that.
                GameHost.RunFrames(20);
            }
            Press(KeyCode.K);
        }

        /// <summary>Picks a class card on the open class selection screen and confirms it.</summary>
        private static void Choose(RPClassType cls)
        {
            const BindingFlags flags = BindingFlags.NonPublic | BindingFlags.Static;
            // After a death the screen opens 0.65 s later, as for a player back from the dead.
            GameHost.RunFrames(40);
            // Choose therefore needs the selection screen already open: on a fresh player, after a
            // death, or after a rebirth scroll.
            Assert.True(RPClassSelectionUI.IsOpen);
            foreach (object card in (IList)typeof(RPClassSelectionUI).GetField("s_cards", flags).GetValue(null))
            {
                // Each card whose ClassType matches has its OuterBorder button clicked; confirming
                // then applies the selection, and the screen must be closed one frame later.
                if ((RPClassType)card.GetType().GetField("ClassType").GetValue(card) == cls)
                {
                    ((Image)card.GetType().GetField("OuterBorder").GetValue(card)).GetComponent<Button>().onClick.Invoke();
                }
            }
            ((Button)typeof(RPClassSelectionUI).GetField("s_confirmButton", flags).GetValue(null)).onClick.Invoke();
            GameHost.RunFrames(1);
            Assert.False(RPClassSelectionUI.IsOpen);
        }

        private static string Tree(Player p, RPClassType cls)
        {
            // The tree is kept in custom data under a per-class key as node ids in sorted order,
            // not learn order; learning root, relic1 and b1 gives "b1,relic1,root". A missing key
            // reads as "", the same as a wiped tree.
            p.m_customData.TryGetValue(RPClassEvolutionManager.GetCustomDataKeyForClass(cls), out string raw);
            return raw ?? "";
        }

        [Fact]
        public void RpclassSet_IsRefusedWithoutDevcommands_ThenSetsClassMarkerAndSwapsEffects()
        {
            using var host = new PluginHost();
            Player p = host.Player;

            // Without devcommands the command changes nothing, not even the class marker.
            host.Run("rpclass set warrior");
            Assert.False(p.m_customData.ContainsKey(RPPlayerClassManager.CustomDataClassKey));

            host.Run("devcommands");
            Assert.Contains("Unknown class: paladin", host.Run("rpclass set paladin"));
            // A non-English class name is accepted too and maps to Warrior; the stored marker for
            // Warrior is the string "1".
            Assert.Contains("RP class set to: Warrior", host.Run("rpclass set воин"));
            Assert.Equal("1", p.m_customData[RPPlayerClassManager.CustomDataClassKey]);
            Assert.True(Has(p, "SE_RPClass_Warrior"));
            // The passive needs the tree's root node, except the Beggar's, which holds until a3.
            Assert.False(Has(p, "SE_RP_BraveHeart"));

            // Switching class swaps the class effect. The Beggar's Ineptitude appears even though
            // no node has been learned.
            host.Run("rpclass set beggar");
            Assert.False(Has(p, "SE_RPClass_Warrior"));
            Assert.True(Has(p, "SE_RPClass_Beggar"));
            Assert.True(Has(p, "SE_RP_Ineptitude"));
            Assert.Equal(RPClassType.Beggar, RPPlayerClassManager.GetPlayerClass(p));
        }

        [Fact]
        public void ClassBaseBonus_RaisesMaxHealthStaminaAndEitrOnce()
        {
            using var host = new PluginHost();
            Player p = host.Player;
            // The base values are read before any class exists, because a fresh player opens the
            // selection screen on its own.
            float hp = p.GetMaxHealth(), st = p.GetMaxStamina(), ei = p.GetMaxEitr();

            Choose(RPClassType.Beggar);

            // Each of the three pools rises by exactly 10.
            Assert.Equal(hp + 10f, p.GetMaxHealth(), 3);
            Assert.Equal(st + 10f, p.GetMaxStamina(), 3);
            Assert.Equal(ei + 10f, p.GetMaxEitr(), 3);
            // Setting a class refills the pools.
            Assert.Equal(p.GetMaxHealth(), p.GetHealth(), 3);
        }

        [Fact]
        public void Warrior_DealsBonusDamageOnlyToEnemiesAtFullHealth()
        {
            using var host = new PluginHost();
            Player p = host.Player;
            Choose(RPClassType.Warrior);
            Character troll = PluginHost.Spawn("Troll", p.transform.position + new Vector3(0f, 0f, 1f)).GetComponent<Character>();

            // The first 10-point hit lands on a full-health troll and costs it 12.5, a quarter
            // more. The second lands on a wounded troll and costs exactly 10.
            Assert.Equal(12.5f, HitFor(troll, p, 10f), 3);
            Assert.Equal(10f, HitFor(troll, p, 10f), 3);
        }

        [Fact]
        public void KillingAnEnemy_GrantsClassXp_CappedUntilTheBreakthrough_WhichTakesTheTrophyForALevel()
        {
            using var host = new PluginHost();
            Player p = host.Player;
            Choose(RPClassType.Warrior);
            Character skeleton = PluginHost.Spawn("Skeleton", p.transform.position + new Vector3(0f, 0f, 1f)).GetComponent<Character>();

            // A 1000-point hit kills the skeleton, and one frame lets the kill award class XP.
            HitFor(skeleton, p, 1000f);
            GameHost.RunFrames(1);
            Assert.True(skeleton.IsDead());
            int xp = RPClassProgressionManager.GetCurrentXp(p);
            Assert.True(xp > 0);

            // XP stops at the level's cap; the level waits for the trophy.
            host.Run("devcommands");
            // Asking for 100000 XP stops at the level 0 cap of 250, and neither the level nor the
            // tree's point total moves until a breakthrough.
            Assert.Contains("Class XP is now: 250 / 250", host.Run("rpclass xp 100000"));
            Assert.Equal(0, RPClassProgressionManager.GetClassLevel(p));
            Assert.Equal(0, RPClassEvolutionManager.GetTotalMaxPoints(p));

            // The breakthrough is a click on the class tree's XP bar.
            Press(KeyCode.K);
            // With no trophy in the inventory the breakthrough click is refused and the level
            // stays 0.
            TreeField<Button>("s_progBreakthroughBtn").onClick.Invoke();
            Assert.Equal(0, RPClassProgressionManager.GetClassLevel(p));
            // Two Greydwarf Brute trophies are given. The second click raises the level to 1,
            // resets XP to 0 and takes one trophy, leaving a stack of 1.
            ItemDrop.ItemData trophy = p.GetInventory().AddItem("TrophyGreydwarfBrute", 2, 1, 0, 0, "");
            TreeField<Button>("s_progBreakthroughBtn").onClick.Invoke();
            Press(KeyCode.K);
            Assert.Equal(1, RPClassProgressionManager.GetClassLevel(p));
            Assert.Equal(0, RPClassProgressionManager.GetCurrentXp(p));
            Assert.Equal(1, trophy.m_stack);
        }

        [Fact]
        public void EvolutionTree_NeedsParentAndFreePoint_RootUnlocksPassive_ClassChangeWipesTree()
        {
            // Three evolution points, so the test can run out of them.
            using var host = new PluginHost(NoProgression + "DefaultEvolutionPointsV2 = 3\n");
            Player p = host.Player;
            Choose(RPClassType.Warrior);

            // a1 is refused while its parent root is unlearned.
            Learn("a1");
            Assert.Equal("", Tree(p, RPClassType.Warrior));

            // root, relic1 and b1 use up the three points, so a1 is now refused for lack of a
            // point even though root is learned. Learning root is what grants Brave Heart.
            Learn("root", "relic1", "b1", "a1");
            Assert.Equal("b1,relic1,root", Tree(p, RPClassType.Warrior));
            Assert.True(Has(p, "SE_RP_BraveHeart"));

            host.Run("devcommands");
            // Switching to another class and back wipes the Warrior tree and takes the root
            // passive with it.
            host.Run("rpclass set knight");
            host.Run("rpclass set warrior");
            Assert.Equal("", Tree(p, RPClassType.Warrior));
            Assert.False(Has(p, "SE_RP_BraveHeart"));
        }

        [Fact]
        public void TreeRespec_ChargesCoins_OrIsRefusedWithoutThem()
        {
            using var host = new PluginHost(NoProgression);
            Player p = host.Player;
            Choose(RPClassType.Warrior);
            Learn("root", "a1");

            Press(KeyCode.K);
            // With the tree open and no coins, the respec is refused and the tree stays as it was.
            TreeField<Button>("s_respecBtn").onClick.Invoke();
            Assert.Equal("a1,root", Tree(p, RPClassType.Warrior));

            // Of 300 coins the respec takes 250, leaving 50, and it wipes the tree along with the
            // root passive.
            p.GetInventory().AddItem("Coins", 300, 1, 0, 0, "");
            TreeField<Button>("s_respecBtn").onClick.Invoke();
            Press(KeyCode.K);
            Assert.Equal("", Tree(p, RPClassType.Warrior));
            Assert.Equal(50, p.GetInventory().CountItems("$item_coins"));
            Assert.False(Has(p, "SE_RP_BraveHeart"));
        }

        [Fact]
        public void WarriorBattleHorn_OnRelicKey_BuffsSelfAndNearbyAlly_SecondPressEnds_ThenCooldown()
        {
            using var host = new PluginHost(NoProgression);
            Player p = host.Player;
            Choose(RPClassType.Warrior);
            // Z is the relic key, and before relic1 is learned it does nothing.
            Press(KeyCode.Z);
            Assert.False(Has(p, RPWarriorEvolutionCombat.BattleHornEffectName));

            Learn("root", "relic1");
            // The ally stands 3 m away and the far player 30 m away; the horn must reach the first
            // and not the second.
            Player ally = PluginHost.Spawn("Player", p.transform.position + new Vector3(3f, 0f, 0f)).GetComponent<Player>();
            Player far = PluginHost.Spawn("Player", p.transform.position + new Vector3(30f, 0f, 0f)).GetComponent<Player>();
            Press(KeyCode.Z);
            Assert.True(Has(p, RPWarriorEvolutionCombat.BattleHornEffectName));
            Assert.True(Has(ally, RPWarriorEvolutionCombat.BattleHornEffectName));
            Assert.False(Has(far, RPWarriorEvolutionCombat.BattleHornEffectName));

            // A second press ends the horn early. A third press, made during the cooldown, does
            // not start it again.
            Press(KeyCode.Z);
            Assert.False(Has(p, RPWarriorEvolutionCombat.BattleHornEffectName));
            Press(KeyCode.Z);
            Assert.False(Has(p, RPWarriorEvolutionCombat.BattleHornEffectName));
        }

        [Fact]
        public void BeggarRest_OnRelicKey_RestoresHalfAndRests_CooldownBlocks_LongRestRestoresAll()
        {
            using var host = new PluginHost(NoProgression + "BeggarRelicCooldown = 10\n");
            Player p = host.Player;
            Choose(RPClassType.Beggar);
            Learn("root", "relic1");
            float max = p.GetMaxHealth();

            // From 10 health, Short Rest adds half of max health; at 135 max that gives 10 + 67.5
            // = 77.5. It also grants Rested and the short rest effect.
            p.SetHealth(10f);
            Press(KeyCode.Z);
            Assert.Equal(10f + max * 0.5f, p.GetHealth(), 2);
            Assert.True(Has(p, "Rested"));
            Assert.True(Has(p, RPBeggarEvolutionCombat.ShortRestEffectName));

            p.SetHealth(10f);
            // A press inside the 10-second cooldown does nothing, so health stays at 10.
            Press(KeyCode.Z);
            Assert.Equal(10f, p.GetHealth(), 2);

            Learn("relic2");
            // The second argument is seconds per frame, so 11 frames of 1 s outlast the 10 s
            // cooldown. The relic2 press then fills health to the maximum and grants the long rest
            // effect.
            GameHost.RunFrames(11, 1f);
            p.SetHealth(10f);
            Press(KeyCode.Z);
            Assert.Equal(p.GetMaxHealth(), p.GetHealth(), 2);
            Assert.True(Has(p, RPBeggarEvolutionCombat.LongRestEffectName));
        }

        [Fact]
        public void RelicHudSlot_ShowsTheRelicKey_ReadyUntilUsed_ThenTheCooldownLeft()
        {
            using var host = new PluginHost(NoProgression + "BeggarRelicCooldown = 10\n");
            Choose(RPClassType.Beggar);
            // The relic HUD slot is only built once a relic node is learned.
            Assert.Null(GameObject.Find("Ixdatix_HudClassRelicRoot"));
            Learn("root", "relic1");
            // The cooldown runs on from game to game in one process: wait out any an earlier one left.
            GameHost.RunFrames(1, 600f);
            TMP_Text timer = GameObject.Find("Ixdatix_HudClassRelicRoot/TimeText").GetComponent<TMP_Text>();

            Assert.Equal("[Z] Short Rest", GameObject.Find("Ixdatix_HudClassRelicRoot/Name").GetComponent<TMP_Text>().text);
            Assert.Equal("Ready", timer.text);
            Press(KeyCode.Z);
            // Right after use the timer shows the full 10 seconds. Nine half-second frames, 4.5 s
            // in total, leave 5.5, shown as "6"; seven more one-second frames pass zero and it
            // reads Ready again.
            Assert.Equal("10", timer.text);
            GameHost.RunFrames(9, 0.5f);
            Assert.Equal("6", timer.text);
            GameHost.RunFrames(7, 1f);
            Assert.Equal("Ready", timer.text);
        }

        [Fact]
        public void WarriorFissure_SundersHitEnemy_WhichThenTakes15PercentMore_AlsoFromTheZdoMark()
        {
            using var host = new PluginHost(NoProgression);
            Player p = host.Player;
            Choose(RPClassType.Warrior);
            Learn("root", "b1", "b2");
            // An atgeir is equipped so that StartAttack with its second argument true, the
            // secondary attack, can strike the fissure.
            ItemDrop.ItemData atgeir = p.GetInventory().AddItem("AtgeirHimminAfl", 1, 1, 0, 0, "");
            p.EquipItem(atgeir);
            Character troll = PluginHost.Spawn("Troll", p.transform.position + new Vector3(0f, 0f, 1f)).GetComponent<Character>();
            // A first 1-point hit takes the troll off full health, so the Warrior's full-health
            // bonus stays out of the later measurements; the next 10-point hit costs exactly 10.
            HitFor(troll, p, 1f);

            Assert.Equal(10f, HitFor(troll, p, 10f), 3);
            Assert.True(p.StartAttack(null, true));
            GameHost.RunFrames(1);
            Assert.NotNull(troll.GetComponent<WarriorValhallaSunderComponent>());
            // The sundered troll takes 15% more, so 10 × 1.15 = 11.5.
            Assert.Equal(11.5f, HitFor(troll, p, 10f), 3);

            // Once the component is destroyed, the bonus must still come from the mark kept on the
            // troll's ZDO, again giving 11.5.
            Object.Destroy(troll.GetComponent<WarriorValhallaSunderComponent>());
            GameHost.RunFrames(1);
            Assert.Equal(11.5f, HitFor(troll, p, 10f), 3);
        }

        [Fact]
        public void Hildir_SellsRebirthScroll_StoreClosesAsThePlayerWalksAway_TheScrollReopensClassChoice_AndIsSpentOnTheNewClass()
        {
            using var host = new PluginHost();
            Player p = host.Player;
            Choose(RPClassType.Warrior);
            Trader haldor = Object.Instantiate(ZNetScene.instance.GetPrefab("Haldor")).GetComponent<Trader>();
            // Haldor's stock must not include the scroll; only Hildir sells it.
            Assert.DoesNotContain(haldor.GetAvailableItems(), t => t.m_prefab.name == RPPlayerClassManager.RebirthScrollPrefabName);

            Trader hildir = PluginHost.Spawn("Hildir", p.transform.position + Vector3.forward * 2f).GetComponent<Trader>();
            hildir.Interact(p, false, false);
            StoreGui store = StoreGui.instance;
            int scroll = store.GetItems().FindIndex(t => t.m_prefab.name == RPPlayerClassManager.RebirthScrollPrefabName);
            Assert.Equal(1000, store.GetItems()[scroll].m_price);
            store.SelectItem(scroll);
            // The price is 1000, so 900 coins buy nothing. With 300 more, making 1200, the
            // purchase goes through and leaves 200.
            host.Give("Coins", 900);
            store.OnBuyItem();
            Assert.Equal(0, host.Count(RPPlayerClassManager.RebirthScrollPrefabName));
            host.Give("Coins", 300);
            store.OnBuyItem();
            Assert.Equal(1, host.Count(RPPlayerClassManager.RebirthScrollPrefabName));
            Assert.Equal(200, host.Count("Coins"));

            // The class keys wait while the store is shown; walking away closes it.
            Press(KeyCode.K);
            Assert.False(RPClassTreeUI.IsOpen);
            Input.SetKey(KeyCode.S, true);
            GameHost.RunFrames(60);
            Input.SetKey(KeyCode.S, false);
            Assert.False(StoreGui.IsVisible());
            Press(KeyCode.K);
            Assert.True(RPClassTreeUI.IsOpen);
            Press(KeyCode.K);

            ItemDrop.ItemData item = p.GetInventory().GetAllItems().Single(i => i.m_dropPrefab.name == RPPlayerClassManager.RebirthScrollPrefabName);
            // Using the scroll returns false and keeps it in the inventory; it only reopens the
            // class choice. The scroll is spent once a new class is confirmed.
            Assert.False(p.ConsumeItem(p.GetInventory(), item));
            Assert.Equal(1, p.GetInventory().CountItems("$item_rp_rebirth_scroll"));
            Choose(RPClassType.Knight);
            Assert.Equal(RPClassType.Knight, RPPlayerClassManager.GetPlayerClass(p));
            Assert.Equal(0, p.GetInventory().CountItems("$item_rp_rebirth_scroll"));
        }

        [Fact]
        public void ThiefPhantomDodge_BlockAndJumpNextToAnAlertedEnemy_GivesTheShadowStep_APlainJumpDoesNot()
        {
            using var host = new PluginHost(NoProgression);
            Player p = host.Player;
            Choose(RPClassType.Thief);
            Learn("root", "a1", "a2");
            PluginHost.Spawn("Greydwarf", p.transform.position + Vector3.forward * 3f);
            // Five frames let the greydwarf 3 m ahead notice the player before any jump.
            GameHost.RunFrames(5);

            // A plain jump gives no Shadow Step. The 50 frames let the player land before the
            // block-held dodge that does grant it.
            Press(KeyCode.Space);
            Assert.False(Has(p, "SE_RPShadowStep"));
            GameHost.RunFrames(50);
            Dodge();
            Assert.True(Has(p, "SE_RPShadowStep"));
        }

        [Fact]
        public void HunterSnare_ADodgeLeavesATrap_ThatRootsAndWoundsATrollSteppingIn()
        {
            using var host = new PluginHost(NoProgression);
            Player p = host.Player;
            Choose(RPClassType.Hunter);
            Learn("root", "b1", "b2");
            Character troll = PluginHost.Spawn("Troll", p.transform.position + Vector3.forward * 2f).GetComponent<Character>();

            Dodge();
            // Twenty frames after the dodge, the troll 2 m ahead must have stepped into the trap:
            // it is wounded, and its slow is active with a speed multiplier of 0.
            GameHost.RunFrames(20);

            Assert.True(troll.GetHealth() < troll.GetMaxHealth());
            Assert.True(troll.GetComponent<HunterEnemySlowComponent>().IsActive);
            Assert.Equal(0f, troll.GetComponent<HunterEnemySlowComponent>().SpeedMultiplier);
        }

        [Fact]
        public void BeggarIronStomach_RaisesFoodValuesAndDuration_AndCarryWeight()
        {
            using var host = new PluginHost(NoProgression);
            Player p = host.Player;
            Choose(RPClassType.Beggar);
            Learn("root");
            float hp = p.GetMaxHealth(), st = p.GetMaxStamina();

            ItemDrop.ItemData meat = p.GetInventory().AddItem("CookedMeat", 1, 1, 0, 0, "");
            Assert.True(p.ConsumeItem(p.GetInventory(), meat));
            // Cooked meat's 30 health and 20 stamina are raised 15%, to 34.5 and 23. Its 1200 s
            // duration is raised 30%, to 1560 s, and carry weight reads 400.
            Assert.Equal(hp + 30f * 1.15f, p.GetMaxHealth(), 2);
            Assert.Equal(st + 20f * 1.15f, p.GetMaxStamina(), 2);
            Assert.Equal(1200f * 1.3f, p.GetFoods()[0].m_time, 2);

            Assert.Equal(400f, p.GetMaxCarryWeight(), 2);
        }

        [Fact]
        public void ThiefLethalLeap_KnifeSpecialStrikeCountsAsABackAttack()
        {
            using var host = new PluginHost(NoProgression);
            Player p = host.Player;
            Choose(RPClassType.Thief);
            Learn("root", "a1");
            p.EquipItem(host.Give("KnifeFlint"));
            Character troll = PluginHost.Spawn("Troll", p.transform.position + Vector3.forward * 1.5f).GetComponent<Character>();
            // The troll is turned to face the player, so the primary stab is a front hit. The
            // middle-click special strike must deal 1.35 times that stab.
            troll.transform.rotation = Quaternion.LookRotation(Vector3.back);

            float health = troll.GetHealth();
            PluginHost.Click(KeyCode.Mouse0);
            float stab = health - troll.GetHealth();
            health = troll.GetHealth();
            PluginHost.Click(KeyCode.Mouse2);

            Assert.True(stab > 0f);
            Assert.Equal(stab * 1.35f, health - troll.GetHealth(), 2);
        }

        [Fact]
        public void HunterFalconsReach_ArrowFromTheBag_HitsHarderFromAfar()
        {
            // Requiring 100 consecutive hits keeps that Falcon bonus out of reach of the single
            // shot measured here.
            using var host = new PluginHost(NoProgression + "[01. RP Classes - 4. Hunter]\nFalconConsecutiveHitsRequired = 100\n");
            Player p = host.Player;
            Choose(RPClassType.Hunter);
            Learn("root", "a1");
            p.EquipItem(host.Give("Bow"));
            host.Give("ArrowWood", 10);
            Character troll = PluginHost.Spawn("Troll", p.transform.position + Vector3.forward * 12f).GetComponent<Character>();

            // Holding the left button for 60 frames draws and looses one arrow, so one of the ten
            // is used.
            PluginHost.Click(KeyCode.Mouse0, 60);

            Assert.Equal(9, host.Count("ArrowWood"));
            // Bow and arrow 22 + 22, the Hunter's ranged +20%, at 12 m a quarter of a1's +25%.
            Assert.Equal(44f * 1.2f * 1.125f, troll.GetMaxHealth() - troll.GetHealth(), 2);
        }

        [Fact]
        public void SorcererEchoCharm_FreeFireballHitsHarder()
        {
            // Every second cast is free of eitr.
            using var host = new PluginHost(NoProgression + "[01. RP Classes - 5. Sorcerer]\nArchmageFreeEitrEveryNCasts = 2\n");
            Player p = host.Player;
            Choose(RPClassType.Sorcerer);
            Learn("root", "a1", "a2");
            p.EquipItem(host.Give("StaffFireball"));
            // Max eitr is raised to 200 and filled, so a paid cast never falls short.
            p.SetMaxEitr(200f);
            p.AddEitr(200f);
            Character troll = PluginHost.Spawn("Troll", p.transform.position + Vector3.forward * 8f).GetComponent<Character>();

            // Every second cast is free; which of two comes first depends on the casts before.
            var casts = new (float eitr, float damage)[2];
            for (int i = 0; i < 2; i++)
            {
                float eitr = p.GetEitr(), health = troll.GetHealth();
                PluginHost.Click(KeyCode.Mouse0);
                casts[i] = (eitr - p.GetEitr(), health - troll.GetHealth());
            }

            // The cast that cost under 1 eitr is taken as the free one, and it must deal 1.4 times
            // the paid cast's damage.
            var free = casts.Single(c => c.eitr < 1f);
            var paid = casts.Single(c => c.eitr >= 1f);
            Assert.True(paid.damage > 0f);
            Assert.Equal(paid.damage * 1.4f, free.damage, 2);
        }

        [Fact]
        public void BeggarNodes_KeepFoodWhole_WearGear35PercentLess_AndHalveSkillLossOnDeath()
        {
            using var host = new PluginHost(NoProgression);
            Player p = host.Player;
            Choose(RPClassType.Beggar);
            Learn("root", "a1", "a2", "a3", "b1");

            // Campfire Stew (a1): a meal keeps its full stats as it runs down...
            Assert.True(p.ConsumeItem(p.GetInventory(), host.Give("CookedMeat")));
            float fed = p.GetMaxHealth();
            // A hundred 10-second frames, 1000 s in all, run the meal down, yet its health stays
            // at 30 and max health does not drop.
            GameHost.RunFrames(100, 10f);
            Assert.Equal(30f, p.GetFoods()[0].m_health, 2);
            Assert.Equal(fed, p.GetMaxHealth(), 2);
            // ...and a mead's effect, which keeps a second one off, runs a quarter shorter.
            Assert.True(p.ConsumeItem(p.GetInventory(), host.Give("MeadHealthMinor")));
            Assert.Equal(90f, p.GetSEMan().GetStatusEffect("Potion_health_minor".GetStableHashCode()).m_ttl, 2);

            // Treasure Instinct (b1): a swing or a block drains 0.65 of the usual 1; a hit wears the armour by 65% of its damage.
            ItemDrop.ItemData sword = host.Give("SwordIron");
            ItemDrop.ItemData chest = host.Give("ArmorMageChest");
            p.EquipItem(sword);
            p.EquipItem(chest);
            Assert.True(p.StartAttack(null, false));
            // One swing takes 0.65 from the sword's 100 durability, leaving 99.35.
            Assert.Equal(99.35f, sword.m_durability, 3);
            Character greydwarf = PluginHost.Spawn("Greydwarf", p.transform.position + Vector3.forward * 2f).GetComponent<Character>();
            float health = p.GetHealth();
            EnemyHit(p, greydwarf, 20f);
            // The chest loses 0.65 of the health the hit took from the player, starting from 100.
            Assert.Equal(100f - (health - p.GetHealth()) * 0.65f, chest.m_durability, 3);
            ItemDrop.ItemData shield = host.Give("ShieldWood");
            p.EquipItem(shield);
            Input.SetKey(KeyCode.Mouse1, true);
            // The block is held for 20 frames before the arrow arrives, so the shield takes the
            // blockable hit.
            GameHost.RunFrames(20);
            EnemyHit(p, greydwarf, 0f, 10f);
            Input.SetKey(KeyCode.Mouse1, false);
            Assert.Equal(99.35f, shield.m_durability, 3);

            // Talent Awakening (a3): death takes an eighth of each skill, not a quarter.
            p.RaiseSkill(Skills.SkillType.Swords, 1000f);
            Skills.Skill swords = p.GetComponent<Skills>().GetSkill(Skills.SkillType.Swords);
            float level = swords.m_level;
            EnemyHit(p, greydwarf, 10000f);
            Assert.True(p.IsDead());
            Assert.Equal(level * 0.875f, swords.m_level, 3);
        }

        [Fact]
        public void KnightReflectionDome_BlockedArrow_SendsHalfItsDamageAsItCameIn_Back()
        {
            using var host = new PluginHost(NoProgression);
            Player p = host.Player;
            Choose(RPClassType.Knight);
            Learn("root", "a1");
            p.EquipItem(host.Give("ShieldWood"));
            Character skeleton = PluginHost.Spawn("Skeleton", p.transform.position + Vector3.forward * 10f).GetComponent<Character>();
            float health = skeleton.GetHealth();

            // Held past the parry window, so the block does not stagger the archer.
            Input.SetKey(KeyCode.Mouse1, true);
            GameHost.RunFrames(20);
            EnemyHit(p, skeleton, 0f, 30f);
            Input.SetKey(KeyCode.Mouse1, false);
            // Half of the 30-pierce arrow, 15, comes back as damage to the skeleton.
            Assert.Equal(15f, health - skeleton.GetHealth(), 3);
        }
    }
}
