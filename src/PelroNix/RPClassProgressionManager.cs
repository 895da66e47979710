/*
 * Keeps a per-player class level from 0 to 7 and that level's XP, stored as strings in the
 * player's custom data. Creature kills add XP up to a per-level cap, and a trophy-consuming
 * breakthrough then raises the level and resets XP to zero. Harmony patches record which player
 * last damaged each creature, then on death compute kill XP and hand it to nearby players:
 * directly for the local player and through a registered RPC for everyone else. The RPC handler
 * applies XP only when it runs on the receiving client's own player. Hit tracking and the
 * paid-victim set are static collections keyed by Unity instance ID and are pruned periodically.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using PelmeTec;
using HarmonyLib;
using UnityEngine;

namespace PelroNix
{
public struct RPClassLevelRequirement
{
public int TargetLevel;
public int RequiredXp;
public string TrophyPrefab;

public RPClassLevelRequirement(int targetLevel, int requiredXp, string trophyPrefab)
{
TargetLevel = targetLevel;
RequiredXp = requiredXp;
TrophyPrefab = trophyPrefab;
}
}

public static class RPClassProgressionManager
{
public const int MaxClassLevel = 7;
public const string CustomDataLevelKey = "CRP_ClassLevel";
public const string CustomDataXpKey = "CRP_ClassXP";
public const string RpcGrantClassXp = "CRP_RPC_GrantClassXP";

/// <summary>
/// Indexed by the player's current level, so entry n holds the XP cap and trophy for reaching level
/// n+1; for example, a level-2 player needs 1250 XP and one TrophyDraugrElite. Its length equals
/// MaxClassLevel, which is why the lookups below return 0 or "" at max level.
/// </summary>
private static readonly RPClassLevelRequirement[] s_levelSteps = new RPClassLevelRequirement[]
{
new RPClassLevelRequirement(1, 250, "TrophyGreydwarfBrute"),
new RPClassLevelRequirement(2, 400, "TrophyForestTroll"),
new RPClassLevelRequirement(3, 1250, "TrophyDraugrElite"),
new RPClassLevelRequirement(4, 6000, "TrophySGolem"),
new RPClassLevelRequirement(5, 25000, "TrophyGoblinBrute"),
new RPClassLevelRequirement(6, 100000, "TrophyGjall"),
new RPClassLevelRequirement(7, 400000, "TrophyMorgen")
};

/// <summary>
/// Prefabs that never give kill XP, matched case-insensitively against the victim's prefab name.
/// </summary>
private static readonly HashSet<string> s_passiveExcludedPrefabs = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
{
"Boar", "Boar_piggy", "Deer", "Neck", "Hare", "Hen", "Chicken", "Wolf_cub", "Lox_Calf", "Asksvin_hatchling",
"TrainingDummy", "Haldor", "Hildir", "BogWitch"
};

/// <summary>
/// Keyed by Character.GetInstanceID. The RPC_Damage prefix writes these, the OnDeath prefix reads
/// them, and entries last hit more than 60 seconds ago are dropped at a cleanup tick.
/// </summary>
private static readonly Dictionary<int, Player> s_lastHitPlayerByVictim = new Dictionary<int, Player>();
private static readonly Dictionary<int, float> s_lastHitTimeByVictim = new Dictionary<int, float>();
/// <summary>
/// Victim IDs already paid out, so a repeated OnDeath for the same instance grants nothing. It is
/// cleared wholesale once it holds more than 512 entries at a cleanup tick.
/// </summary>
private static readonly HashSet<int> s_xpAwardedVictims = new HashSet<int>();
private static float s_nextCleanupTime;
/// <summary>
/// Looked up by reflection so the inventory's Changed method can be invoked after a trophy is
/// removed; if lookup yields null, that call is skipped.
/// </summary>
private static readonly MethodInfo s_invChangedMethod = typeof(Inventory).GetMethod("Changed", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);

/// <summary>
/// A missing config entry counts as enabled.
/// </summary>
public static bool IsProgressionEnabled => RPClassConfig.EnableClassProgression == null || RPClassConfig.EnableClassProgression.Value;

/// <summary>
/// A missing, empty or unparsable value reads as level 0, and stored values are clamped, so "9"
/// reads as 7.
/// </summary>
public static int GetClassLevel(Player player)
{
if (player == null || player.m_customData == null)
{
return 0;
}

if (player.m_customData.TryGetValue(CustomDataLevelKey, out string lvRaw)
&& !string.IsNullOrEmpty(lvRaw)
&& int.TryParse(lvRaw, out int lv))
{
return Mathf.Clamp(lv, 0, MaxClassLevel);
}
return 0;
}

/// <summary>
/// XP is clamped to the current level's cap, and at max level it is always reported as 0 whatever
/// is stored.
/// </summary>
public static int GetCurrentXp(Player player)
{
if (player == null || player.m_customData == null)
{
return 0;
}

int lv = GetClassLevel(player);
if (lv >= MaxClassLevel)
{
return 0;
}

int req = GetRequiredXpForNextLevel(lv);
if (player.m_customData.TryGetValue(CustomDataXpKey, out string xpRaw)
&& !string.IsNullOrEmpty(xpRaw)
&& int.TryParse(xpRaw, out int xp))
{
return Mathf.Clamp(xp, 0, req);
}
return 0;
}

/// <summary>
/// Both values are clamped before being stored; at max level the cap is 0, so XP is forced to 0.
/// For example, (3, 9999) stores level 3 with XP 6000.
/// </summary>
public static void SetClassLevelAndXp(Player player, int level, int xp)
{
if (player == null || player.m_customData == null)
{
return;
}

int clampedLevel = Mathf.Clamp(level, 0, MaxClassLevel);
int req = clampedLevel >= MaxClassLevel ? 0 : GetRequiredXpForNextLevel(clampedLevel);
int clampedXp = Mathf.Clamp(xp, 0, req);

player.m_customData[CustomDataLevelKey] = clampedLevel.ToString();
player.m_customData[CustomDataXpKey] = clampedXp.ToString();
RPClassEvolutionManager.InvalidateCache();
}

/// <summary>
/// Negative levels and levels at or past MaxClassLevel give 0, which callers treat as no further
/// level.
/// </summary>
public static int GetRequiredXpForNextLevel(int currentLevel)
{
if (currentLevel < 0 || currentLevel >= s_levelSteps.Length)
{
return 0;
}

return s_levelSteps[currentLevel].RequiredXp;
}

public static string GetRequiredTrophyPrefabForNextLevel(int currentLevel)
{
if (currentLevel < 0 || currentLevel >= s_levelSteps.Length)
{
return "";
}

return s_levelSteps[currentLevel].TrophyPrefab;
}

/// <summary>
/// Because GetCurrentXp clamps to the cap, this is true exactly when stored XP equals the cap.
/// </summary>
public static bool IsAtXpCapWaitingForBreakthrough(Player player)
{
if (player == null)
{
return false;
}

int lv = GetClassLevel(player);
if (lv >= MaxClassLevel)
{
return false;
}

int req = GetRequiredXpForNextLevel(lv);
if (req <= 0)
{
return false;
}

return GetCurrentXp(player) >= req;
}

/// <summary>
/// ObjectDB is searched first, then ZNetScene prefabs. The result is null when neither source has
/// the prefab or the prefab has no ItemDrop.
/// </summary>
public static ItemDrop GetTrophyItemDrop(string trophyPrefabName)
{
if (string.IsNullOrEmpty(trophyPrefabName))
{
return null;
}

if (ObjectDB.instance != null)
{
GameObject prefab = ObjectDB.instance.GetItemPrefab(trophyPrefabName);
if (prefab != null)
{
return prefab.GetComponent<ItemDrop>();
}
}

if (ZNetScene.instance != null)
{
GameObject scenePrefab = ZNetScene.instance.GetPrefab(trophyPrefabName);
if (scenePrefab != null)
{
return scenePrefab.GetComponent<ItemDrop>();
}
}

return null;
}

/// <summary>Icon in the GUI atlas for the trophy item prefab (for breakthrough messages).</summary>
public static Sprite GetTrophyIcon(string trophyPrefabName)
{
ItemDrop drop = GetTrophyItemDrop(trophyPrefabName);
if (drop != null && drop.m_itemData != null)
{
// Icon failures are swallowed so the caller's message can still show without an icon.
try
{
return drop.m_itemData.GetIcon();
}
catch
{
// ignore
}
}

return null;
}

/// <summary>
/// Falls back to the raw shared name token when Localization is absent, and to the prefab name when
/// the item cannot be resolved.
/// </summary>
public static string GetLocalizedTrophyName(string trophyPrefabName)
{
ItemDrop drop = GetTrophyItemDrop(trophyPrefabName);
if (drop != null && drop.m_itemData != null && drop.m_itemData.m_shared != null)
{
string key = drop.m_itemData.m_shared.m_name;
if (Localization.instance != null && !string.IsNullOrEmpty(key))
{
return Localization.instance.Localize(key);
}

return key;
}

return trophyPrefabName;
}

/// <summary>
/// An item counts when its drop prefab name matches case-insensitively, or else when its shared
/// name token exactly matches the resolved trophy's. Stacks are summed, and negative stacks count
/// as zero.
/// </summary>
public static int CountTrophyInInventory(Player player, string trophyPrefabName)
{
if (player == null || string.IsNullOrEmpty(trophyPrefabName))
{
return 0;
}

Inventory inv = player.GetInventory();
if (inv == null)
{
return 0;
}

ItemDrop trophy = GetTrophyItemDrop(trophyPrefabName);
string trophyName = trophy != null && trophy.m_itemData != null && trophy.m_itemData.m_shared != null
? trophy.m_itemData.m_shared.m_name
: "";

List<ItemDrop.ItemData> all = inv.GetAllItems();
if (all == null)
{
return 0;
}

int total = 0;
for (int i = 0; i < all.Count; i++)
{
ItemDrop.ItemData data = all[i];
if (data == null || data.m_shared == null)
{
continue;
}

string dropName = data.m_dropPrefab != null ? data.m_dropPrefab.name : "";
bool match = string.Equals(dropName, trophyPrefabName, StringComparison.OrdinalIgnoreCase);
if (!match && !string.IsNullOrEmpty(trophyName))
{
match = string.Equals(data.m_shared.m_name, trophyName, StringComparison.Ordinal);
}

if (match)
{
total += Mathf.Max(0, data.m_stack);
}
}

return total;
}

/// <summary>
/// Uses the same matching as CountTrophyInInventory but skips empty stacks. It removes one item
/// from the first match and returns true, or returns false if nothing matches.
/// </summary>
private static bool ConsumeOneTrophy(Player player, string trophyPrefabName)
{
if (player == null || string.IsNullOrEmpty(trophyPrefabName))
{
return false;
}

Inventory inv = player.GetInventory();
if (inv == null)
{
return false;
}

ItemDrop trophy = GetTrophyItemDrop(trophyPrefabName);
string trophyName = trophy != null && trophy.m_itemData != null && trophy.m_itemData.m_shared != null
? trophy.m_itemData.m_shared.m_name
: "";

List<ItemDrop.ItemData> all = inv.GetAllItems();
if (all == null)
{
return false;
}

for (int i = 0; i < all.Count; i++)
{
ItemDrop.ItemData data = all[i];
if (data == null || data.m_shared == null || data.m_stack <= 0)
{
continue;
}

string dropName = data.m_dropPrefab != null ? data.m_dropPrefab.name : "";
bool match = string.Equals(dropName, trophyPrefabName, StringComparison.OrdinalIgnoreCase);
if (!match && !string.IsNullOrEmpty(trophyName))
{
match = string.Equals(data.m_shared.m_name, trophyName, StringComparison.Ordinal);
}

if (match)
{
inv.RemoveOneItem(data);
// Changed is invoked after the removal, and any exception it throws is ignored.
if (s_invChangedMethod != null)
{
try
{
s_invChangedMethod.Invoke(inv, null);
}
catch
{
// ignore
}
}
return true;
}
}

return false;
}

/// <summary>
/// Runs the same checks as TryPerformBreakthrough without consuming anything; the no-cost cheat
/// waives the trophy requirement.
/// </summary>
public static bool CanPerformBreakthrough(Player player)
{
if (player == null || !IsProgressionEnabled)
{
return false;
}

int curLv = GetClassLevel(player);
if (curLv >= MaxClassLevel)
{
return false;
}

if (!IsAtXpCapWaitingForBreakthrough(player))
{
return false;
}

string trophy = GetRequiredTrophyPrefabForNextLevel(curLv);
if (player.NoCostCheat())
{
return true;
}

return CountTrophyInInventory(player, trophy) >= 1;
}

/// <summary>Consumes one trophy (unless cheat) and raises class level. Call on the target player's client.</summary>
public static bool TryPerformBreakthrough(Player player)
{
if (player == null || !IsProgressionEnabled)
{
return false;
}

int curLv = GetClassLevel(player);
if (curLv >= MaxClassLevel)
{
return false;
}

if (!IsAtXpCapWaitingForBreakthrough(player))
{
return false;
}

string trophy = GetRequiredTrophyPrefabForNextLevel(curLv);
// If the trophy cannot be consumed, a missing-trophy message with its icon is shown when
// localization is available, and level and XP are left unchanged.
if (!player.NoCostCheat())
{
if (!ConsumeOneTrophy(player, trophy))
{
if (Localization.instance != null)
{
string nice = GetLocalizedTrophyName(trophy);
string msgMiss = string.Format(Localization.instance.Localize("$rp_prog_msg_missing_trophy"), nice);
player.Message(MessageHud.MessageType.Center, msgMiss, 0, GetTrophyIcon(trophy));
}
return false;
}
}

// Level rises by exactly one and XP restarts at 0; for example, level 1 at 400/400 becomes level 2
// at 0/1250.
int next = curLv + 1;
SetClassLevelAndXp(player, next, 0);
PlayBreakthroughFeedback(player, next);
return true;
}

/// <summary>
/// Only players with a class who are below max level and below their cap gain XP. Raw XP is scaled
/// by ClassXpMultiplier (floored at 0.05), rounded, raised to at least 1 and capped; for example,
/// 10 raw at 0.05 gives 0.5, which rounds to 0 and is then lifted to 1.
/// </summary>
public static void GrantXpLocal(Player player, int rawXp)
{
if (player == null || player.IsDead() || rawXp <= 0)
{
return;
}

if (!IsProgressionEnabled)
{
return;
}

RPClassType cls = RPPlayerClassManager.GetPlayerClass(player);
if (cls == RPClassType.None)
{
return;
}

int lvAtStart = GetClassLevel(player);
if (lvAtStart >= MaxClassLevel)
{
return;
}

int capStart = GetRequiredXpForNextLevel(lvAtStart);
if (capStart <= 0)
{
return;
}

int curStart = GetCurrentXp(player);
if (curStart >= capStart)
{
return;
}

float mult = RPClassConfig.ClassXpMultiplier != null ? Mathf.Max(0.05f, RPClassConfig.ClassXpMultiplier.Value) : 1f;
int add = Mathf.Max(1, Mathf.RoundToInt(rawXp * mult));

int newXp = Mathf.Min(capStart, curStart + add);
// XP is written straight to custom data rather than through SetClassLevelAndXp, because the level
// does not change here.
player.m_customData[CustomDataXpKey] = newXp.ToString();

// Fires only on the grant that crosses the cap. The message receives the next level number, the
// localized trophy name and the tree hotkey (defaulting to "K" when the config is missing), and a
// chime plays at the player.
if (curStart < capStart && newXp >= capStart && Localization.instance != null)
{
string reqTrophy = GetRequiredTrophyPrefabForNextLevel(lvAtStart);
string niceTrophy = GetLocalizedTrophyName(reqTrophy);
string hotkey = RPClassConfig.OpenClassTreeHotkey != null ? RPClassConfig.OpenClassTreeHotkey.Value.ToString() : "K";
string msg = string.Format(
Localization.instance.Localize("$rp_prog_msg_ready_breakthrough"),
lvAtStart + 1,
niceTrophy,
hotkey);
player.Message(MessageHud.MessageType.Center, msg, 0, GetTrophyIcon(reqTrophy));
PlayCapReachedChime(player.transform.position);
}
}

/// <summary>
/// Prefers WorldGenerator's biome at the position, and falls back to Heightmap.FindBiome when the
/// generator is absent, throws or returns None.
/// </summary>
private static Heightmap.Biome ResolveWorldBiome(Vector3 pos)
{
if (WorldGenerator.instance != null)
{
try
{
 Heightmap.Biome wb = WorldGenerator.instance.GetBiome(pos.x, pos.z, 0.02f, false);
 if (wb != Heightmap.Biome.None)
 {
 return wb;
 }
}
catch
{
// ignore
 }
 }

return Heightmap.FindBiome(pos);
}

/// <summary>Class XP awarded for killing the given creature, by creature, biome and star level.</summary>
public static int ComputeKillXp(Character victim)
{
// Players and tamed creatures give nothing.
if (victim == null || victim.IsPlayer() || victim.IsTamed())
{
return 0;
}

string pf = Utils.GetPrefabName(victim.gameObject);
if (string.IsNullOrEmpty(pf))
{
return 0;
}

if (s_passiveExcludedPrefabs.Contains(pf))
{
return 0;
}

// Friendly skeletons are excluded both by prefab-name prefix and by the summon check below.
if (pf.StartsWith("Skeleton_Friendly", StringComparison.OrdinalIgnoreCase))
{
return 0;
}

if (RPSorcererEvolutionCombat.IsFriendlySummonedSkeleton(victim, null))
{
return 0;
}

Heightmap.Biome biome = ResolveWorldBiome(victim.transform.position);

// Champions get a fixed amount by biome, ignoring prefab and star level; unlisted biomes give 25.
if (ChampionSystem.IsChampion(victim))
{
switch (biome)
{
case Heightmap.Biome.Meadows: return 10;
case Heightmap.Biome.BlackForest: return 25;
case Heightmap.Biome.Swamp: return 150;
case Heightmap.Biome.Mountain: return 750;
case Heightmap.Biome.Plains: return 3000;
case Heightmap.Biome.Mistlands: return 12000;
case Heightmap.Biome.AshLands:
case Heightmap.Biome.DeepNorth: return 50000;
default: return 25;
 }
 }

// Named bosses and the listed quest bosses return a flat value here, skipping the star scaling
// below.
string key = pf.ToLowerInvariant();
switch (key)
{
case "eikthyr": return 15;
case "gd_king": return 50;
case "bonemass": return 300;
case "dragon": return 1500;
case "goblinking": return 6000;
case "seekerqueen": return 25000;
case "fader": return 100000;
case "skeleton_hildir": return 150;
case "fenring_cultist_hildir": return 800;
case "goblinbrutebros":
case "goblinshaman_hildir": return 3500;
}

int baseXp;
switch (key)
{
case "greydwarf": baseXp = 1; break;
case "greydwarf_shaman": baseXp = 2; break;
case "greydwarf_elite": baseXp = 3; break;
case "troll": case "bjorn": baseXp = 5; break;
// Skeletons are worth more in the Swamp: 10 there, 1 elsewhere.
case "skeleton": baseXp = biome == Heightmap.Biome.Swamp ? 10 : 1; break;
case "skeleton_poison": baseXp = biome == Heightmap.Biome.Swamp ? 15 : 3; break;
case "ghost": baseXp = 50; break;
case "draugr": case "draugr_ranged": case "leech": case "blob": case "surtling": baseXp = 15; break;
case "draugr_elite":
case "blobelite": baseXp = 25; break;
case "wraith": baseXp = 75; break;
case "abomination": case "unbjorn": baseXp = 100; break;
case "serpent": baseXp = 120; break;
case "bat": baseXp = 15; break;
case "wolf": case "hatchling": case "ulv": baseXp = 75; break;
case "fenring": case "fenring_cultist": baseXp = 150; break;
case "stonegolem": baseXp = 400; break;
case "goblin": case "goblinarcher": case "deathsquito": baseXp = 300; break;
case "blobtar": baseXp = 400; break;
case "goblinshaman": baseXp = 500; break;
case "lox": baseXp = 800; break;
case "goblinbrute": baseXp = 1200; break;
case "seekerbrood": baseXp = 200; break;
case "tick": baseXp = 400; break;
case "seeker":
 case "dverger":
 case "dvergermage":
 case "dvergermagefire":
 case "dvergermageice":
 case "dvergermagesupport":
 baseXp = 1200;
 break;
case "seekerbrute": baseXp = 3500; break;
case "gjall": baseXp = 5000; break;
case "volture": case "charred_twitcher": case "bloblava": baseXp = 3000; break;
case "charred_melee": case "charred_archer": case "charred_mage": baseXp = 5000; break;
case "asksvin": baseXp = 8000; break;
case "fallenvalkyrie": case "morgen": case "bonemawserpent": baseXp = 20000; break;
default:
// Unlisted creatures with MonsterAI get a biome-based base, with Meadows and other biomes giving
// 0; anything without MonsterAI gives 0.
if (victim.GetComponent<MonsterAI>() != null)
{
switch (biome)
{
case Heightmap.Biome.BlackForest: baseXp = 1; break;
case Heightmap.Biome.Swamp: baseXp = 15; break;
case Heightmap.Biome.Mountain: baseXp = 75; break;
case Heightmap.Biome.Plains: baseXp = 300; break;
case Heightmap.Biome.Mistlands: baseXp = 1200; break;
case Heightmap.Biome.AshLands:
case Heightmap.Biome.DeepNorth: baseXp = 5000; break;
default: baseXp = 0; break;
 }
 }
else
{
baseXp = 0;
 }
 break;
}

if (baseXp <= 0)
{
return 0;
}

// Star scaling applies only to non-bosses. Level 2 gives 1.5x rounded but at least base+1, and
// level 3 or higher doubles; a troll (5) becomes max(6, 8) = 8 at level 2 and 10 at level 3.
if (!victim.IsBoss())
{
int lv = victim.GetLevel();
if (lv == 2)
{
 baseXp = Mathf.Max(baseXp + 1, Mathf.RoundToInt(baseXp * 1.5f));
}
else if (lv >= 3)
{
 baseXp *= 2;
}
}

return baseXp;
}

/// <summary>
/// Spawns the first of two sound prefabs that exists, 1.2 units above the position.
/// </summary>
private static void PlayCapReachedChime(Vector3 pos)
{
if (ZNetScene.instance == null)
{
return;
}

GameObject chime = ZNetScene.instance.GetPrefab("sfx_gui_craftitem_cauldron_end");
if (chime == null)
{
chime = ZNetScene.instance.GetPrefab("sfx_coins_placed");
}

if (chime != null)
{
UnityEngine.Object.Instantiate(chime, pos + Vector3.up * 1.2f, Quaternion.identity);
}
}

/// <summary>
/// Shows the level-up line with the class icon, plays the first available sound from the list, then
/// spawns the arcane burst effect at the player.
/// </summary>
private static void PlayBreakthroughFeedback(Player player, int newLevel)
{
if (player == null)
{
return;
}

if (Localization.instance != null)
{
string fmt = Localization.instance.Localize("$rp_prog_msg_level_up");
string line = string.Format(fmt, newLevel);
RPClassType cls = RPPlayerClassManager.GetPlayerClass(player);
Sprite badge = RPIcons.GetClassIcon(cls);
player.Message(MessageHud.MessageType.Center, line, 0, badge);
}

if (ZNetScene.instance != null)
{
string[] fx = { "sfx_dverger_heal_finish", "sfx_gui_craftitem_cauldron_end", "sfx_coins_placed" };
for (int i = 0; i < fx.Length; i++)
{
GameObject go = ZNetScene.instance.GetPrefab(fx[i]);
if (go != null)
{
UnityEngine.Object.Instantiate(go, player.transform.position + Vector3.up * 1.2f, Quaternion.identity);
break;
}
}
}

RPSorcererEvolutionCombat.SpawnArcaneBurstVfx(player.transform.position + Vector3.up * 1.0f, 3.8f, 44, false);
}

[HarmonyPatch(typeof(Player), "Awake")]
public static class Patch_Player_Awake_ProgressionRpc
{
/// <summary>
/// The grant-XP RPC is registered on every player object, but its handler only acts when that
/// object is the local player, so XP delivered to another client's copy of a player is ignored.
/// </summary>
public static void Postfix(Player __instance)
{
if (__instance == null)
{
return;
}

ZNetView nv = RPPlayerClassManager.GetNetView(__instance);
if (nv == null || !nv.IsValid())
{
return;
}

nv.Register(RpcGrantClassXp, (long sender, int xpAmount) =>
{
if (__instance == Player.m_localPlayer)
{
GrantXpLocal(__instance, xpAmount);
}
});
}
}

[HarmonyPatch(typeof(Character), "RPC_Damage")]
public static class Patch_Character_RPC_Damage_TrackKiller
{
/// <summary>
/// Runs before damage is applied and remembers the last player to hit a non-player character, and
/// when that hit happened.
/// </summary>
public static void Prefix(Character __instance, HitData hit)
{
if (__instance == null || hit == null || __instance.IsPlayer())
{
return;
}

Character attacker = hit.GetAttacker();
Player p = attacker as Player;

// Friendly necro skeletons are not in the Player list; credit the summoner for their hits.
if (p == null && attacker != null && Player.m_localPlayer != null &&
RPSorcererEvolutionCombat.IsFriendlySummonedSkeleton(attacker, Player.m_localPlayer))
{
p = Player.m_localPlayer;
}

if (p != null)
{
int id = __instance.GetInstanceID();
s_lastHitPlayerByVictim[id] = p;
s_lastHitTimeByVictim[id] = Time.time;
}
}
}

[HarmonyPatch(typeof(Character), "OnDeath")]
public static class Patch_Character_OnDeath_AwardClassXp
{
/// <summary>
/// A victim whose net view is valid but not owned here is skipped, so only the owning client
/// computes and distributes XP for that death.
/// </summary>
public static void Prefix(Character __instance)
{
if (__instance == null || __instance.IsPlayer() || !IsProgressionEnabled)
{
return;
}

int id = __instance.GetInstanceID();
if (s_xpAwardedVictims.Contains(id))
{
return;
}

ZNetView vic = RPPlayerClassManager.GetNetView(__instance);
if (vic != null && vic.IsValid() && !vic.IsOwner())
{
return;
}

// Every 45 seconds, the paid set is cleared if it exceeds 512 entries, and hit records older than
// 60 seconds are dropped from both dictionaries.
if (Time.time >= s_nextCleanupTime)
{
s_nextCleanupTime = Time.time + 45f;
if (s_xpAwardedVictims.Count > 512)
{
s_xpAwardedVictims.Clear();
}

List<int> stale = null;
foreach (KeyValuePair<int, float> kv in s_lastHitTimeByVictim)
{
if (Time.time - kv.Value > 60f)
{
if (stale == null)
{
stale = new List<int>();
}
stale.Add(kv.Key);
}
}

if (stale != null)
{
for (int i = 0; i < stale.Count; i++)
{
s_lastHitTimeByVictim.Remove(stale[i]);
s_lastHitPlayerByVictim.Remove(stale[i]);
}
}
}

int xp = ComputeKillXp(__instance);
if (xp <= 0)
{
return;
}

Vector3 pos = __instance.transform.position;
Player hitter = null;
// The recorded hitter only counts if its last hit landed within 30 seconds.
if (s_lastHitTimeByVictim.TryGetValue(id, out float t) && Time.time - t <= 30f)
{
s_lastHitPlayerByVictim.TryGetValue(id, out hitter);
}

List<Player> players = Player.GetAllPlayers();
if (players == null || players.Count == 0)
{
return;
}

// Payout needs a recent hitter or some living player within 40 units; if neither exists, the
// victim is not marked as paid and nothing is granted.
bool anyNearby = hitter != null;
for (int i = 0; !anyNearby && i < players.Count; ++i)
{
Player q = players[i];
if (q != null && !q.IsDead() && Vector3.Distance(q.transform.position, pos) <= 40f)
{
 anyNearby = true;
 }
 }

if (!anyNearby)
{
return;
}

s_xpAwardedVictims.Add(id);

// Each living player within 40 units gets the full amount, and the hitter qualifies out to 95
// units; for example, a hitter 60 units away is paid but a bystander at 60 units is not.
for (int i = 0; i < players.Count; i++)
{
Player p = players[i];
if (p == null || p.IsDead())
{
continue;
}

float d = Vector3.Distance(p.transform.position, pos);
bool inRange = d <= 40f;
bool isHitter = hitter != null && p == hitter && d <= 95f;
if (!inRange && !isHitter)
{
continue;
}

// The local player is credited directly, while other players get the RPC so that XP is applied on
// their own client.
if (p == Player.m_localPlayer)
{
GrantXpLocal(p, xp);
}
else
{
ZNetView nv = RPPlayerClassManager.GetNetView(p);
if (nv != null && nv.IsValid())
{
nv.InvokeRPC(RpcGrantClassXp, xp);
}
}
}
}
}
}
}
