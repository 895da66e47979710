// The vanilla prefabs that src/ looks up by name, one table row each: plain template GameObjects (children of one inactive holder, so copies come out active) registered in ZNetScene and, for items, in ObjectDB.
using System;
using System.Collections.Generic;
using UnityEngine;
using IT = ItemDrop.ItemData.ItemType;
using SK = Skills.SkillType;
using F = Character.Faction;

public static partial class VanillaPrefabs
{
    // name, item type, skill, main damage (slash/blunt/pierce/fire/frost/lightning/poison/spirit/chop by kind), $token ("" = "$item_" + lower-case name)
    private static readonly object[][] s_items =
    {
        new object[] { "Wood", IT.Material, SK.None, "", 0f, "" },
        new object[] { "FineWood", IT.Material, SK.None, "", 0f, "" },
        new object[] { "RoundLog", IT.Material, SK.None, "", 0f, "$item_roundlog" },
        new object[] { "ElderBark", IT.Material, SK.None, "", 0f, "" },
        new object[] { "YggdrasilWood", IT.Material, SK.None, "", 0f, "" },
        new object[] { "Stone", IT.Material, SK.None, "", 0f, "" },
        new object[] { "Flint", IT.Material, SK.None, "", 0f, "" },
        new object[] { "Resin", IT.Material, SK.None, "", 0f, "" },
        new object[] { "TrollHide", IT.Material, SK.None, "", 0f, "" },
        new object[] { "WolfPelt", IT.Material, SK.None, "", 0f, "" },
        new object[] { "LoxPelt", IT.Material, SK.None, "", 0f, "" },
        new object[] { "Coins", IT.Material, SK.None, "", 0f, "$item_coins" },
        new object[] { "Amber", IT.Material, SK.None, "", 0f, "" },
        new object[] { "AmberPearl", IT.Material, SK.None, "", 0f, "" },
        new object[] { "Ruby", IT.Material, SK.None, "", 0f, "" },
        new object[] { "Copper", IT.Material, SK.None, "", 0f, "" },
        new object[] { "Tin", IT.Material, SK.None, "", 0f, "" },
        new object[] { "Bronze", IT.Material, SK.None, "", 0f, "" },
        new object[] { "Iron", IT.Material, SK.None, "", 0f, "" },
        new object[] { "Silver", IT.Material, SK.None, "", 0f, "" },
        new object[] { "BlackMetal", IT.Material, SK.None, "", 0f, "" },
        new object[] { "Obsidian", IT.Material, SK.None, "", 0f, "" },
        new object[] { "Crystal", IT.Material, SK.None, "", 0f, "" },
        new object[] { "Tar", IT.Material, SK.None, "", 0f, "" },
        new object[] { "Ooze", IT.Material, SK.None, "", 0f, "" },
        new object[] { "Guck", IT.Material, SK.None, "", 0f, "" },
        new object[] { "Chain", IT.Material, SK.None, "", 0f, "" },
        new object[] { "Eitr", IT.Material, SK.None, "", 0f, "" },
        new object[] { "SurtlingCore", IT.Material, SK.None, "", 0f, "" },
        new object[] { "BoneFragments", IT.Material, SK.None, "", 0f, "" },
        new object[] { "GreydwarfEye", IT.Material, SK.None, "", 0f, "" },
        new object[] { "AncientSeed", IT.Material, SK.None, "", 0f, "" },
        new object[] { "FreezeGland", IT.Material, SK.None, "", 0f, "" },
        new object[] { "GoblinTotem", IT.Material, SK.None, "", 0f, "" },
        new object[] { "WolfHairBundle", IT.Material, SK.None, "", 0f, "" },
        new object[] { "DvergrKey", IT.Material, SK.None, "", 0f, "" },
        new object[] { "Root", IT.Material, SK.None, "", 0f, "" },
        new object[] { "LinenThread", IT.Material, SK.None, "", 0f, "" },
        new object[] { "WitheredBone", IT.Material, SK.None, "", 0f, "" },
        new object[] { "Mushroom", IT.Material, SK.None, "", 0f, "" },
        new object[] { "Thistle", IT.Material, SK.None, "", 0f, "" },
        new object[] { "Entrails", IT.Material, SK.None, "", 0f, "" },
        new object[] { "Needle", IT.Material, SK.None, "", 0f, "" },
        new object[] { "Cloudberry", IT.Material, SK.None, "", 0f, "" },
        new object[] { "BarleyFlour", IT.Material, SK.None, "", 0f, "" },
        new object[] { "Carapace", IT.Material, SK.None, "", 0f, "" },
        new object[] { "Flametal", IT.Material, SK.None, "", 0f, "" },
        new object[] { "CookedMeat", IT.Consumable, SK.None, "", 0f, "" },
        new object[] { "CookedWolfMeat", IT.Consumable, SK.None, "", 0f, "" },
        new object[] { "MushroomYellow", IT.Consumable, SK.None, "", 0f, "$item_mushroomyellow" },
        new object[] { "NeckTailGrilled", IT.Consumable, SK.None, "", 0f, "$item_necktailgrilled" },
        new object[] { "LoxPie", IT.Consumable, SK.None, "", 0f, "" },
        new object[] { "SeekerAspic", IT.Consumable, SK.None, "", 0f, "" },
        new object[] { "QueensJam", IT.Consumable, SK.None, "", 0f, "" },
        new object[] { "CarrotSoup", IT.Consumable, SK.None, "", 0f, "" },
        new object[] { "TurnipStew", IT.Consumable, SK.None, "", 0f, "" },
        new object[] { "OnionSoup", IT.Consumable, SK.None, "", 0f, "" },
        new object[] { "Salad", IT.Consumable, SK.None, "", 0f, "" },
        new object[] { "MeatPlatter", IT.Consumable, SK.None, "", 0f, "" },
        new object[] { "WolfSkewer", IT.Consumable, SK.None, "", 0f, "" },
        new object[] { "Tankard", IT.OneHandedWeapon, SK.Unarmed, "blunt", 1f, "" },
        new object[] { "Feaster", IT.Misc, SK.None, "", 0f, "" },
        new object[] { "Hammer", IT.Tool, SK.None, "", 0f, "" },
        new object[] { "AxeEarly", IT.OneHandedWeapon, SK.Axes, "slash", 20f, "" },
        new object[] { "AxeIron", IT.OneHandedWeapon, SK.Axes, "slash", 60f, "$item_axe_iron" },
        new object[] { "AxeBlackMetal", IT.OneHandedWeapon, SK.Axes, "slash", 88f, "$item_axe_blackmetal" },
        new object[] { "AxeBerzerkr", IT.TwoHandedWeapon, SK.Axes, "slash", 110f, "$item_axe_berzerkr" },
        new object[] { "SwordIron", IT.OneHandedWeapon, SK.Swords, "slash", 55f, "$item_sword_iron" },
        new object[] { "MaceIron", IT.OneHandedWeapon, SK.Clubs, "blunt", 55f, "$item_mace_iron" },
        new object[] { "KnifeFlint", IT.OneHandedWeapon, SK.Knives, "pierce", 10f, "" },
        new object[] { "KnifeButcher", IT.OneHandedWeapon, SK.Knives, "slash", 12f, "$item_knife_butcher" },
        new object[] { "AtgeirHimminAfl", IT.TwoHandedWeapon, SK.Polearms, "pierce", 90f, "$item_atgeir_himminafl" },
        new object[] { "SpearFlint", IT.OneHandedWeapon, SK.Spears, "pierce", 35f, "$item_spear_flint" },
        new object[] { "Bow", IT.Bow, SK.Bows, "pierce", 22f, "" },
        new object[] { "ArrowWood", IT.Ammo, SK.None, "pierce", 22f, "$item_arrow_wood" },
        new object[] { "BoltBone", IT.Ammo, SK.None, "pierce", 32f, "$item_bolt_bone" },
        new object[] { "CrossbowArbalest", IT.Bow, SK.Crossbows, "pierce", 140f, "$item_crossbow_arbalest" },
        new object[] { "CrossbowRipper", IT.Bow, SK.Crossbows, "pierce", 160f, "$item_crossbow_ripper" },
        new object[] { "StaffFireball", IT.TwoHandedWeapon, SK.ElementalMagic, "fire", 100f, "$item_staff_fireball" },
        new object[] { "StaffIceShards", IT.TwoHandedWeapon, SK.ElementalMagic, "frost", 30f, "$item_staff_iceshards" },
        new object[] { "StaffClusterbomb", IT.TwoHandedWeapon, SK.ElementalMagic, "fire", 80f, "$item_staff_clusterbomb" },
        new object[] { "StaffLightning", IT.TwoHandedWeapon, SK.ElementalMagic, "lightning", 60f, "$item_staff_lightning" },
        new object[] { "StaffGreenRoots", IT.TwoHandedWeapon, SK.BloodMagic, "", 0f, "$item_staff_greenroots" },
        new object[] { "StaffRedTroll", IT.TwoHandedWeapon, SK.BloodMagic, "", 0f, "$item_staff_redtroll" },
        new object[] { "StaffShield", IT.TwoHandedWeapon, SK.BloodMagic, "", 0f, "$item_staff_shield" },
        new object[] { "StaffSkeleton", IT.TwoHandedWeapon, SK.BloodMagic, "", 0f, "$item_staff_skeleton" },
        new object[] { "Scythe", IT.TwoHandedWeapon, SK.None, "slash", 40f, "$item_scythe" },
        new object[] { "Torch", IT.Torch, SK.Clubs, "fire", 19f, "$item_torch" },
        new object[] { "TorchMist", IT.Torch, SK.Clubs, "fire", 25f, "$item_torch_mist" },
        new object[] { "BombOoze", IT.OneHandedWeapon, SK.Spears, "poison", 50f, "$item_oozebomb" },
        new object[] { "ShieldWood", IT.Shield, SK.Blocking, "", 0f, "" },
        new object[] { "HelmetMage", IT.Helmet, SK.None, "", 0f, "$item_helmet_mage" },
        new object[] { "ArmorMageChest", IT.Chest, SK.None, "", 0f, "$item_chest_mage" },
        new object[] { "ArmorMageLegs", IT.Legs, SK.None, "", 0f, "$item_legs_mage" },
        new object[] { "HelmetMage_Ashlands", IT.Helmet, SK.None, "", 0f, "$item_helmet_mage_ashlands" },
        new object[] { "ArmorMageChest_Ashlands", IT.Chest, SK.None, "", 0f, "$item_chest_mage_ashlands" },
        new object[] { "ArmorMageLegs_Ashlands", IT.Legs, SK.None, "", 0f, "$item_legs_mage_ashlands" },
    };

    // Trophy prefabs: each "$item_" + lower-case name, trophies stack.
    private static readonly string[] s_trophies =
    {
        "TrophyAbomination", "TrophyAsksvin", "TrophyBjorn", "TrophyBjornUndead", "TrophyBlob", "TrophyBonemass",
        "TrophyCharredArcher", "TrophyCharredMage", "TrophyCharredMelee", "TrophyCultist", "TrophyDeathsquito", "TrophyDeer",
        "TrophyDragonQueen", "TrophyDraugr", "TrophyDraugrElite", "TrophyEikthyr", "TrophyFader", "TrophyFallenValkyrie",
        "TrophyFenring", "TrophyForestTroll", "TrophyFrostTroll", "TrophyGjall", "TrophyGoblin", "TrophyGoblinBrute",
        "TrophyGoblinKing", "TrophyGoblinShaman", "TrophyGreydwarf", "TrophyGreydwarfBrute", "TrophyGreydwarfShaman",
        "TrophyGrowth", "TrophyHatchling", "TrophyLeech", "TrophyLox", "TrophyMorgen", "TrophySGolem", "TrophySeeker",
        "TrophySeekerBrute", "TrophySeekerQueen", "TrophySkeleton", "TrophySkeletonPoison", "TrophySurtling",
        "TrophyTheElder", "TrophyTick", "TrophyUlv", "TrophyWolf", "TrophyWraith", "TrophyBoar", "TrophyNeck", "TrophyGhost"
    };

    // Weapons wielded as a pair: the game builds their model as attach_skin, one skinned mesh of both
    // weapons bound to the two hand bones.
    private static readonly string[] s_dualWeapons = { "AxeBerzerkr" };

    // name, $token, faction, boss, health, humanoid, trophy drop
    private static readonly object[][] s_creatures =
    {
        new object[] { "Boar", "$enemy_boar", F.AnimalsVeg, false, 10f, false, "TrophyBoar" },
        new object[] { "Boar_piggy", "$enemy_boarpiggy", F.AnimalsVeg, false, 5f, false, "" },
        new object[] { "Deer", "$enemy_deer", F.AnimalsVeg, false, 10f, false, "TrophyDeer" },
        new object[] { "Hare", "$enemy_hare", F.AnimalsVeg, false, 20f, false, "" },
        new object[] { "Hen", "$enemy_hen", F.AnimalsVeg, false, 10f, false, "" },
        new object[] { "Chicken", "$enemy_chicken", F.AnimalsVeg, false, 5f, false, "" },
        new object[] { "Neck", "$enemy_neck", F.AnimalsVeg, false, 5f, false, "TrophyNeck" },
        new object[] { "Greydwarf", "$enemy_greydwarf", F.ForestMonsters, false, 40f, true, "TrophyGreydwarf" },
        new object[] { "Greydwarf_Elite", "$enemy_greydwarfbrute", F.ForestMonsters, false, 150f, true, "TrophyGreydwarfBrute" },
        new object[] { "Greydwarf_Shaman", "$enemy_greydwarfshaman", F.ForestMonsters, false, 60f, true, "TrophyGreydwarfShaman" },
        new object[] { "Troll", "$enemy_troll", F.ForestMonsters, false, 600f, true, "TrophyForestTroll" },
        new object[] { "Troll_Summoned", "$enemy_troll", F.PlayerSpawned, false, 600f, true, "" },
        new object[] { "Skeleton", "$enemy_skeleton", F.Undead, false, 40f, true, "TrophySkeleton" },
        new object[] { "Skeleton_Poison", "$enemy_skeletonpoison", F.Undead, false, 100f, true, "TrophySkeletonPoison" },
        new object[] { "Skeleton_Friendly", "$enemy_skeleton", F.PlayerSpawned, false, 40f, true, "" },
        new object[] { "Ghost", "$enemy_ghost", F.Undead, false, 60f, true, "TrophyGhost" },
        new object[] { "Draugr", "$enemy_draugr", F.Undead, false, 100f, true, "TrophyDraugr" },
        new object[] { "Draugr_Elite", "$enemy_draugrelite", F.Undead, false, 210f, true, "TrophyDraugrElite" },
        new object[] { "Draugr_Ranged", "$enemy_draugr", F.Undead, false, 100f, true, "TrophyDraugr" },
        new object[] { "Blob", "$enemy_blob", F.Undead, false, 50f, false, "TrophyBlob" },
        new object[] { "BlobElite", "$enemy_blobelite", F.Undead, false, 250f, false, "" },
        new object[] { "BlobTar", "$enemy_blobtar", F.Undead, false, 200f, false, "" },
        new object[] { "Leech", "$enemy_leech", F.Undead, false, 60f, false, "TrophyLeech" },
        new object[] { "Wraith", "$enemy_wraith", F.Undead, false, 100f, true, "TrophyWraith" },
        new object[] { "Abomination", "$enemy_abomination", F.Undead, false, 800f, true, "TrophyAbomination" },
        new object[] { "Surtling", "$enemy_surtling", F.Demon, false, 20f, false, "TrophySurtling" },
        new object[] { "Wolf", "$enemy_wolf", F.MountainMonsters, false, 80f, false, "TrophyWolf" },
        new object[] { "Wolf_cub", "$enemy_wolfcub", F.MountainMonsters, false, 20f, false, "" },
        new object[] { "Fenring", "$enemy_fenring", F.MountainMonsters, false, 150f, true, "TrophyFenring" },
        new object[] { "Fenring_Cultist", "$enemy_fenringcultist", F.MountainMonsters, false, 200f, true, "TrophyCultist" },
        new object[] { "Ulv", "$enemy_ulv", F.MountainMonsters, false, 120f, false, "TrophyUlv" },
        new object[] { "StoneGolem", "$enemy_stonegolem", F.MountainMonsters, false, 1000f, true, "TrophySGolem" },
        new object[] { "Hatchling", "$enemy_dragon", F.MountainMonsters, false, 100f, false, "TrophyHatchling" },
        new object[] { "Deathsquito", "$enemy_deathsquito", F.PlainsMonsters, false, 10f, false, "TrophyDeathsquito" },
        new object[] { "Goblin", "$enemy_goblin", F.PlainsMonsters, false, 175f, true, "TrophyGoblin" },
        new object[] { "GoblinArcher", "$enemy_goblin", F.PlainsMonsters, false, 175f, true, "TrophyGoblin" },
        new object[] { "GoblinBrute", "$enemy_goblinbrute", F.PlainsMonsters, false, 800f, true, "TrophyGoblinBrute" },
        new object[] { "GoblinShaman", "$enemy_goblinshaman", F.PlainsMonsters, false, 100f, true, "TrophyGoblinShaman" },
        new object[] { "Lox", "$enemy_lox", F.PlainsMonsters, false, 1000f, false, "TrophyLox" },
        new object[] { "Lox_Calf", "$enemy_loxcalf", F.PlainsMonsters, false, 100f, false, "" },
        new object[] { "Seeker", "$enemy_seeker", F.MistlandsMonsters, false, 200f, false, "TrophySeeker" },
        new object[] { "SeekerBrute", "$enemy_seekerbrute", F.MistlandsMonsters, false, 1500f, false, "TrophySeekerBrute" },
        new object[] { "Tick", "$enemy_tick", F.MistlandsMonsters, false, 50f, false, "TrophyTick" },
        new object[] { "Gjall", "$enemy_gjall", F.MistlandsMonsters, false, 2000f, false, "TrophyGjall" },
        new object[] { "Dverger", "$enemy_dverger", F.Dverger, false, 200f, true, "" },
        new object[] { "DvergerMage", "$enemy_dvergermage", F.Dverger, false, 200f, true, "" },
        new object[] { "Serpent", "$enemy_serpent", F.SeaMonsters, false, 800f, false, "" },
        new object[] { "Asksvin", "$enemy_asksvin", F.Demon, false, 500f, false, "TrophyAsksvin" },
        new object[] { "Asksvin_hatchling", "$enemy_asksvin_hatchling", F.Demon, false, 50f, false, "" },
        new object[] { "Charred_Archer", "$enemy_charred_archer", F.Undead, false, 400f, true, "TrophyCharredArcher" },
        new object[] { "Charred_Mage", "$enemy_charred_mage", F.Undead, false, 500f, true, "TrophyCharredMage" },
        new object[] { "Charred_Melee", "$enemy_charred_melee", F.Undead, false, 500f, true, "TrophyCharredMelee" },
        new object[] { "Charred_Melee_Dyrnwyn", "$enemy_charred_melee_dyrnwyn", F.Undead, false, 3000f, true, "" },
        new object[] { "Morgen", "$enemy_morgen", F.Demon, false, 2500f, true, "TrophyMorgen" },
        new object[] { "FallenValkyrie", "$enemy_fallenvalkyrie", F.Demon, false, 3000f, false, "TrophyFallenValkyrie" },
        new object[] { "Bjorn", "$enemy_bjorn", F.AnimalsVeg, false, 400f, false, "TrophyBjorn" },
        new object[] { "Unbjorn", "$enemy_unbjorn", F.Undead, false, 500f, false, "TrophyBjornUndead" },
        new object[] { "Eikthyr", "$enemy_eikthyr", F.Boss, true, 500f, false, "TrophyEikthyr" },
        new object[] { "gd_king", "$enemy_gdking", F.Boss, true, 2500f, false, "TrophyTheElder" },
        new object[] { "Bonemass", "$enemy_bonemass", F.Boss, true, 5000f, true, "TrophyBonemass" },
        new object[] { "Dragon", "$enemy_dragon", F.Boss, true, 7500f, false, "TrophyDragonQueen" },
        new object[] { "GoblinKing", "$enemy_goblinking", F.Boss, true, 10000f, true, "TrophyGoblinKing" },
        new object[] { "SeekerQueen", "$enemy_seekerqueen", F.Boss, true, 12500f, false, "TrophySeekerQueen" },
        new object[] { "Fader", "$enemy_fader", F.Boss, true, 15000f, true, "TrophyFader" },
    };

    // Boss global keys set on defeat.
    private static readonly Dictionary<string, string> s_bossKeys = new Dictionary<string, string>
    {
        { "Eikthyr", "defeated_eikthyr" }, { "gd_king", "defeated_gdking" }, { "Bonemass", "defeated_bonemass" },
        { "Dragon", "defeated_dragon" }, { "GoblinKing", "defeated_goblinking" }, { "SeekerQueen", "defeated_queen" },
        { "Fader", "defeated_fader" }
    };

    // name, station token ("" = plain piece), $token[, station that the piece extends]
    private static readonly string[][] s_pieces =
    {
        new[] { "piece_workbench", "$piece_workbench", "$piece_workbench" },
        new[] { "forge", "$piece_forge", "$piece_forge" },
        new[] { "piece_cauldron", "$piece_cauldron", "$piece_cauldron" },
        new[] { "piece_artisanstation", "$piece_artisanstation", "$piece_artisanstation" },
        new[] { "piece_stonecutter", "$piece_stonecutter", "$piece_stonecutter" },
        new[] { "blackforge", "$piece_blackforge", "$piece_blackforge" },
        new[] { "piece_magetable", "$piece_magetable", "$piece_magetable" },
        new[] { "piece_upgrader", "$piece_upgrader", "$piece_upgrader" },
        new[] { "piece_workbench_ext1", "", "$piece_workbench_ext1", "piece_workbench" },
        new[] { "piece_workbench_ext2", "", "$piece_workbench_ext2", "piece_workbench" },
        new[] { "piece_workbench_ext3", "", "$piece_workbench_ext3", "piece_workbench" },
        new[] { "piece_workbench_ext4", "", "$piece_workbench_ext4", "piece_workbench" },
        new[] { "forge_ext1", "", "$piece_forge_ext1", "forge" },
        new[] { "forge_ext2", "", "$piece_forge_ext2", "forge" },
        new[] { "forge_ext3", "", "$piece_forge_ext3", "forge" },
        new[] { "forge_ext4", "", "$piece_forge_ext4", "forge" },
        new[] { "forge_ext5", "", "$piece_forge_ext5", "forge" },
        new[] { "forge_ext6", "", "$piece_forge_ext6", "forge" },
        new[] { "cauldron_ext1_spice", "", "$piece_cauldron_ext1", "piece_cauldron" },
        new[] { "cauldron_ext3_butchertable", "", "$piece_cauldron_ext3", "piece_cauldron" },
        new[] { "cauldron_ext4_pots", "", "$piece_cauldron_ext4", "piece_cauldron" },
        new[] { "piece_groundtorch", "", "$piece_groundtorch" },
        new[] { "piece_groundtorch_wood", "", "$piece_groundtorchwood" },
        new[] { "fire_pit", "", "$piece_firepit" },
        new[] { "piece_feastmeadows", "", "$item_feastmeadows" },
        new[] { "piece_feastblackforest", "", "$item_feastblackforest" },
        new[] { "piece_feastswamps", "", "$item_feastswamps" },
        new[] { "piece_feastmountains", "", "$item_feastmountains" },
        new[] { "piece_feastplains", "", "$item_feastplains" },
    };

    // name, kind (vegvisir / location / dungeon / chest / trader), boss or trader token
    private static readonly string[][] s_places =
    {
        new[] { "Vegvisit_Eikthyr", "vegvisir", "Eikthyrnir" },
        new[] { "Vegvisit_GDKing", "vegvisir", "GDKing" },
        new[] { "Vegvisit_Bonemass", "vegvisir", "Bonemass" },
        new[] { "Vegvisit_DragonQueen", "vegvisir", "Dragonqueen" },
        new[] { "Vegvisit_GoblinKing", "vegvisir", "GoblinKing" },
        new[] { "Vegvisit_SeekerQueen", "vegvisir", "Mistlands_DvergrBossEntrance1" },
        new[] { "Vegvisit_Hildir_cave", "vegvisir", "Hildir_cave" },
        new[] { "Eikthyrnir", "location", "" },
        new[] { "GDKing", "location", "" },
        new[] { "Bonemass", "location", "" },
        new[] { "Crypt2", "dungeon", "" },
        new[] { "SunkenCrypt4", "dungeon", "" },
        new[] { "TrollCave02", "dungeon", "" },
        new[] { "MountainCave02", "dungeon", "" },
        new[] { "Mistlands_DvergrTownEntrance1", "dungeon", "" },
        new[] { "CharredFortress", "dungeon", "" },
        new[] { "Hildir_cave", "dungeon", "" },
        new[] { "Hildir_crypt", "dungeon", "" },
        new[] { "TreasureChest_meadows", "chest", "" },
        new[] { "TreasureChest_meadows_buried", "chest", "" },
        new[] { "Haldor", "trader", "$npc_haldor" },
        new[] { "Hildir", "trader", "$npc_hildir" },
        new[] { "BogWitch", "trader", "$npc_bogwitch" },
    };

    private static readonly string[] s_effects =
    {
        "vfx_BloodHit", "vfx_Poison", "vfx_blob_attack", "vfx_blocked", "vfx_oozer_attack", "vfx_sledge_hit",
        "vfx_sledge_iron_hit", "sfx_axe_hit", "sfx_blob_attack", "sfx_bonemass_alert", "sfx_bow_fire", "sfx_coins_placed", "sfx_dodge",
        "sfx_dverger_heal_finish", "sfx_dverger_mage_support_start", "sfx_equip_start", "sfx_gdking_rock_destroyed",
        "sfx_gdking_scream", "sfx_gui_craftitem_cauldron_end", "sfx_metal_shield_blocked", "sfx_offering",
        "sfx_oozebomb_explode", "sfx_sledge_iron_hit", "sfx_staff_shield_start", "sfx_sword_hit", "sfx_thunder",
        "sfx_wraith_hit"
    };

    // Vanilla status effects: name, $token.
    private static readonly string[][] s_statusEffects =
    {
        new[] { "Burning", "$se_burning" }, new[] { "Poison", "$se_poison" }, new[] { "Frost", "$se_frost" },
        new[] { "Lightning", "$se_lightning" }, new[] { "Spirit", "$se_spirit" }, new[] { "Wet", "$se_wet" },
        new[] { "Smoked", "$se_smoked" }, new[] { "Tared", "$se_tared" }, new[] { "Rested", "$se_rested" },
        new[] { "Cold", "$se_cold" }, new[] { "Freezing", "$se_freezing" }, new[] { "Resting", "$se_resting" },
        new[] { "Shelter", "$se_shelter" }, new[] { "Encumbered", "$se_encumbered" }, new[] { "Harpooned", "$se_harpooned" },
        new[] { "GP_Eikthyr", "$se_eikthyr" }, new[] { "GP_TheElder", "$se_theelder" }, new[] { "GP_Bonemass", "$se_bonemass" },
        new[] { "GP_Moder", "$se_moder" }, new[] { "GP_Yagluth", "$se_yagluth" }, new[] { "GP_Queen", "$se_queen" },
        new[] { "GP_Fader", "$se_fader" }, new[] { "Staff_shield", "$se_staffshield" }
    };

    private static readonly List<StatusEffect> s_statusEffectList = new List<StatusEffect>();

    private static GameObject s_holder;
    private static readonly List<GameObject> s_netPrefabs = new List<GameObject>();
    private static readonly List<GameObject> s_effectPrefabs = new List<GameObject>();
    private static readonly List<GameObject> s_itemPrefabs = new List<GameObject>();
    private static readonly List<Recipe> s_recipes = new List<Recipe>();
    private static Sprite s_blankIcon;

    public static Sprite BlankIcon
    {
        get
        {
            if (s_blankIcon == null)
            {
                Texture2D tex = new Texture2D(4, 4);
                s_blankIcon = Sprite.Create(tex, new Rect(0f, 0f, 4f, 4f), new Vector2(0.5f, 0.5f));
            }
            return s_blankIcon;
        }
    }

    public static void FillZNetScene(ZNetScene scene)
    {
        EnsureCreated();
        foreach (GameObject go in s_netPrefabs)
        {
            if (!scene.m_prefabs.Contains(go))
            {
                scene.m_prefabs.Add(go);
            }
        }
        foreach (GameObject go in s_effectPrefabs)
        {
            if (!scene.m_nonNetViewPrefabs.Contains(go))
            {
                scene.m_nonNetViewPrefabs.Add(go);
            }
        }
    }

    public static void FillObjectDB(ObjectDB db)
    {
        EnsureCreated();
        foreach (GameObject go in s_itemPrefabs)
        {
            if (!db.m_items.Contains(go))
            {
                db.m_items.Add(go);
            }
        }
        foreach (StatusEffect se in s_statusEffectList)
        {
            if (!db.m_StatusEffects.Contains(se))
            {
                db.m_StatusEffects.Add(se);
            }
        }
        foreach (Recipe recipe in s_recipes)
        {
            if (!db.m_recipes.Contains(recipe))
            {
                db.m_recipes.Add(recipe);
            }
        }
    }

    // Forgets the templates (after the engine destroyed every object).
    public static void Reset()
    {
        s_holder = null;
        s_netPrefabs.Clear();
        s_effectPrefabs.Clear();
        s_itemPrefabs.Clear();
        s_recipes.Clear();
        s_statusEffectList.Clear();
        s_blankIcon = null;
    }

    private static void EnsureCreated()
    {
        if (s_holder != null)
        {
            return;
        }
        Reset();
        s_holder = new GameObject("_VanillaPrefabs");
        s_holder.SetActive(false);
        UnityEngine.Object.DontDestroyOnLoad(s_holder);

        foreach (object[] row in s_items)
        {
            AddItem((string)row[0], (IT)row[1], (SK)row[2], (string)row[3], (float)row[4], (string)row[5]);
        }
        foreach (string dual in s_dualWeapons)
        {
            AddDualSkin(s_itemPrefabs.Find(p => p.name == dual));
        }
        foreach (string trophy in s_trophies)
        {
            AddItem(trophy, IT.Trophy, SK.None, "", 0f, "");
        }
        for (int tier = 0; tier < 8; tier++)
        {
            foreach (string kind in new[] { "Weapon", "Armor" })
            {
                // Upgrade idols of the Forge of Potential: one per tier for weapons and for armour.
                string idol = "Upgrader" + tier + kind;
                AddItem(idol, IT.Material, SK.None, "", 0f, "$item_upgrader" + tier + "_" + kind.ToLowerInvariant());
                ItemDrop.ItemData.SharedData shared = s_itemPrefabs[s_itemPrefabs.Count - 1].GetComponent<ItemDrop>().m_itemData.m_shared;
                shared.m_maxStackSize = 20;
                shared.m_upgradeChance = Mathf.Clamp01(0.9f - tier * 0.1f);
                shared.m_successUpgradeSteps = 1;
                shared.m_breakChance = 0.05f * tier;
            }
        }
        foreach (object[] row in s_creatures)
        {
            AddCreature((string)row[0], (string)row[1], (F)row[2], (bool)row[3], (float)row[4], (bool)row[5], (string)row[6]);
        }
        foreach (string[] row in s_pieces)
        {
            AddPiece(row[0], row[1], row[2], row.Length > 3 ? row[3] : "");
        }
        foreach (string[] row in s_places)
        {
            AddPlace(row[0], row[1], row[2]);
        }
        foreach (string fx in s_effects)
        {
            // Effect templates are empty GameObjects that play no sound and show no particles,
            // unlike the game's vfx and sfx prefabs.
            GameObject go = NewTemplate(fx);
            s_effectPrefabs.Add(go);
        }
        AddPlayer();
        AddRangedAttacks();
        AddRecipes();
        foreach (string[] row in s_statusEffects)
        {
            // These are plain StatusEffect objects with only a name, token and icon, while the
            // game uses subclasses such as SE_Burning, SE_Poison and SE_Rested that carry their
            // own damage and timing.
            StatusEffect se = ScriptableObject.CreateInstance<StatusEffect>();
            se.name = row[0];
            se.m_name = row[1];
            se.m_icon = BlankIcon;
            s_statusEffectList.Add(se);
        }
        // A mead: no food, one status effect of the healing potions.
        StatusEffect potion = ScriptableObject.CreateInstance<StatusEffect>();
        potion.name = "Potion_health_minor";
        potion.m_name = "$item_meadhealthminor";
        potion.m_category = "healthpotion";
        potion.m_ttl = 120f;
        potion.m_icon = BlankIcon;
        s_statusEffectList.Add(potion);
        AddItem("MeadHealthMinor", IT.Consumable, SK.None, "", 0f, "");
        ItemDrop.ItemData.SharedData mead = s_itemPrefabs[s_itemPrefabs.Count - 1].GetComponent<ItemDrop>().m_itemData.m_shared;
        mead.m_food = mead.m_foodStamina = mead.m_foodBurnTime = mead.m_foodRegen = 0f;
        mead.m_consumeStatusEffect = potion;
    }

    private static GameObject NewTemplate(string name)
    {
        GameObject go = new GameObject(name);
        go.transform.SetParent(s_holder.transform, false);
        return go;
    }

    private static HitData.DamageTypes Damage(string kind, float amount)
    {
        HitData.DamageTypes d = new HitData.DamageTypes();
        switch (kind)
        {
            case "slash": d.m_slash = amount; d.m_chop = amount * 0.5f; break;
            case "blunt": d.m_blunt = amount; break;
            case "pierce": d.m_pierce = amount; break;
            case "fire": d.m_fire = amount; break;
            case "frost": d.m_frost = amount; d.m_pierce = amount * 0.5f; break;
            case "lightning": d.m_lightning = amount; break;
            case "poison": d.m_poison = amount; break;
            case "spirit": d.m_spirit = amount; break;
        }
        return d;
    }

    private static void AddItem(string name, IT type, SK skill, string dmgKind, float dmg, string token)
    {
        // Items get only a ZNetView and an ItemDrop, with no Rigidbody, collider or model, all of
        // which the game's item prefabs carry so that a dropped item falls and can be picked up.
        GameObject go = NewTemplate(name);
        go.AddComponent<ZNetView>();
        ItemDrop drop = go.AddComponent<ItemDrop>();
        ItemDrop.ItemData.SharedData shared = drop.m_itemData.m_shared;
        shared.m_name = string.IsNullOrEmpty(token) ? "$item_" + name.ToLowerInvariant() : token;
        shared.m_description = shared.m_name + "_description";
        shared.m_itemType = type;
        shared.m_skillType = skill;
        shared.m_icons = new[] { BlankIcon };
        shared.m_damages = Damage(dmgKind, dmg);
        shared.m_damagesPerLevel = Damage(dmgKind, dmg > 0f ? 6f : 0f);
        bool gear = type == IT.OneHandedWeapon || type == IT.TwoHandedWeapon || type == IT.TwoHandedWeaponLeft
            || type == IT.Bow || type == IT.Shield || type == IT.Helmet || type == IT.Chest || type == IT.Legs
            || type == IT.Torch || type == IT.Tool || type == IT.Shoulder;
        // Coins fall under Material and so stack to 50 here, while the game's coins stack to 999.
        shared.m_maxStackSize = type == IT.Material ? 50 : type == IT.Trophy ? 20 : type == IT.Consumable ? 10 : 1;
        shared.m_maxQuality = gear ? 4 : 1;
        shared.m_useDurability = gear;
        shared.m_weight = type == IT.Material ? 1f : 2f;
        shared.m_value = name == "Amber" || name == "AmberPearl" || name == "Ruby" ? 10 : 0;
        if (type == IT.Consumable)
        {
            // Every food here gives the same health, stamina, duration and regen, while each of
            // the game's foods has its own values.
            shared.m_food = 30f;
            shared.m_foodStamina = 20f;
            shared.m_foodBurnTime = 1200f;
            shared.m_foodRegen = 2f;
        }
        if (type == IT.Chest || type == IT.Legs || type == IT.Helmet)
        {
            shared.m_armor = 6f;
            shared.m_armorPerLevel = 2f;
            shared.m_eitrRegenModifier = name.Contains("Mage") ? 0.2f : 0f;
        }
        if (gear && type != IT.Helmet && type != IT.Chest && type != IT.Legs)
        {
            shared.m_attack = new Attack();
            shared.m_secondaryAttack = new Attack();
            if (skill == SK.Knives)
            {
                shared.m_secondaryAttack.m_attackAnimation = "knife_secondary";
            }
            shared.m_animationState = type == IT.Bow ? (skill == SK.Crossbows ? ItemDrop.ItemData.AnimationState.Crossbow : ItemDrop.ItemData.AnimationState.Bow)
                : skill == SK.ElementalMagic || skill == SK.BloodMagic ? ItemDrop.ItemData.AnimationState.Staves
                : type == IT.TwoHandedWeapon ? ItemDrop.ItemData.AnimationState.TwoHandedAxe : ItemDrop.ItemData.AnimationState.OneHanded;
        }
        if (name == "Hammer" || name == "Feaster")
        {
            shared.m_buildPieces = go.AddComponent<PieceTable>();
        }
        drop.m_itemData.m_dropPrefab = go;
        drop.m_itemData.m_durability = shared.m_maxDurability;
        s_itemPrefabs.Add(go);
        s_netPrefabs.Add(go);
    }

    // attach_skin: a right and a left hand bone, and one skinned mesh holding a weapon in each hand
    // (a handle and a head block), each weapon bound wholly to its hand.
    private static void AddDualSkin(GameObject item)
    {
        GameObject skin = new GameObject("attach_skin");
        skin.transform.SetParent(item.transform, false);
        Transform[] hands = { new GameObject("RightHand").transform, new GameObject("LeftHand").transform };
        GameObject body = new GameObject("model");
        body.transform.SetParent(skin.transform, false);
        List<Vector3> vertices = new List<Vector3>();
        List<int> triangles = new List<int>();
        List<BoneWeight> weights = new List<BoneWeight>();
        Matrix4x4[] bindposes = new Matrix4x4[hands.Length];
        for (int bone = 0; bone < hands.Length; bone++)
        {
            Vector3 hand = new Vector3(bone == 0 ? 0.3f : -0.3f, 1f, 0.2f);
            hands[bone].SetParent(skin.transform, false);
            hands[bone].localPosition = hand;
            bindposes[bone] = hands[bone].worldToLocalMatrix * body.transform.localToWorldMatrix;
            AddBox(vertices, triangles, hand + new Vector3(0f, 0.2f, 0f), new Vector3(0.04f, 0.7f, 0.04f));
            AddBox(vertices, triangles, hand + new Vector3(0f, 0.45f, 0.1f), new Vector3(0.02f, 0.2f, 0.2f));
            while (weights.Count < vertices.Count)
            {
                weights.Add(new BoneWeight { boneIndex0 = bone, weight0 = 1f });
            }
        }
        Mesh mesh = new Mesh();
        mesh.name = item.name + "_skin";
        mesh.vertices = vertices.ToArray();
        mesh.triangles = triangles.ToArray();
        mesh.boneWeights = weights.ToArray();
        mesh.bindposes = bindposes;
        SkinnedMeshRenderer renderer = body.AddComponent<SkinnedMeshRenderer>();
        renderer.sharedMesh = mesh;
        renderer.bones = hands;
    }

    private static void AddBox(List<Vector3> vertices, List<int> triangles, Vector3 center, Vector3 size)
    {
        int first = vertices.Count;
        for (int corner = 0; corner < 8; corner++)
        {
            vertices.Add(center + Vector3.Scale(size * 0.5f, new Vector3((corner & 1) == 0 ? -1f : 1f, (corner & 2) == 0 ? -1f : 1f, (corner & 4) == 0 ? -1f : 1f)));
        }
        int[] faces = { 0, 2, 3, 0, 3, 1, 4, 5, 7, 4, 7, 6, 0, 1, 5, 0, 5, 4, 2, 6, 7, 2, 7, 3, 0, 4, 6, 0, 6, 2, 1, 3, 7, 1, 7, 5 };
        foreach (int index in faces)
        {
            triangles.Add(first + index);
        }
    }

    // How the ranged and magic weapons fire, as the game's: weapon, secondary attack?, what it fires (a projectile,
    // "aoe:" an area that puts a status effect on the caster's side, "spawn:" a summoned creature), speed, eitr,
    // health percentage. A bow fires the arrow of its ammo, a crossbow the bolt.
    private static readonly object[][] s_rangedAttacks =
    {
        new object[] { "Bow", false, "", 60f, 0f, 0f },
        new object[] { "CrossbowArbalest", false, "", 200f, 0f, 0f },
        new object[] { "CrossbowRipper", false, "", 200f, 0f, 0f },
        new object[] { "SpearFlint", true, "spear_projectile", 25f, 0f, 0f },
        new object[] { "StaffFireball", false, "staff_fireball_projectile", 25f, 35f, 0f },
        new object[] { "StaffIceShards", false, "staff_iceshard_projectile", 40f, 5f, 0f },
        new object[] { "StaffLightning", false, "staff_lightning_projectile", 30f, 20f, 0f },
        new object[] { "StaffClusterbomb", false, "staff_clusterbomb_projectile", 20f, 45f, 0f },
        new object[] { "StaffGreenRoots", false, "staff_greenroots_projectile", 20f, 40f, 0f },
        new object[] { "StaffShield", false, "aoe:Staff_shield", 0f, 50f, 0f },
        new object[] { "StaffSkeleton", false, "spawn:Skeleton_Friendly", 0f, 40f, 10f },
        new object[] { "StaffRedTroll", false, "spawn:Troll_Summoned", 0f, 0f, 50f },
    };

    private static void AddRangedAttacks()
    {
        foreach (string[] ammo in new[] { new[] { "ArrowWood", "$ammo_arrows", "bow_projectile" }, new[] { "BoltBone", "$ammo_bolts", "arbalest_projectile_bone" } })
        {
            ItemDrop.ItemData.SharedData shared = s_itemPrefabs.Find(p => p.name == ammo[0]).GetComponent<ItemDrop>().m_itemData.m_shared;
            shared.m_ammoType = ammo[1];
            shared.m_maxStackSize = 100;
            shared.m_attack = new Attack();
            shared.m_attack.m_attackProjectile = NewProjectile(ammo[2]);
        }
        foreach (object[] row in s_rangedAttacks)
        {
            ItemDrop.ItemData.SharedData shared = s_itemPrefabs.Find(p => p.name == (string)row[0]).GetComponent<ItemDrop>().m_itemData.m_shared;
            Attack attack = (bool)row[1] ? shared.m_secondaryAttack : shared.m_attack;
            attack.m_attackType = Attack.AttackType.Projectile;
            attack.m_projectileVel = (float)row[3];
            attack.m_attackEitr = (float)row[4];
            attack.m_attackHealthPercentage = (float)row[5];
            string fired = (string)row[2];
            if (fired.StartsWith("aoe:"))
            {
                Aoe aoe = NewTemplate("staff_shield_aoe").AddComponent<Aoe>();
                aoe.m_statusEffect = fired.Substring(4);
                aoe.m_hitOwner = true;
                aoe.m_hitEnemy = false;
                aoe.m_radius = 10f;
                aoe.m_ttl = 0.5f;
                attack.m_attackProjectile = aoe.gameObject;
            }
            else if (fired.StartsWith("spawn:"))
            {
                SpawnAbility spawn = NewTemplate(fired.Substring(6).ToLowerInvariant() + "_spawn").AddComponent<SpawnAbility>();
                spawn.m_spawnPrefab = new[] { s_netPrefabs.Find(p => p.name == fired.Substring(6)) };
                attack.m_attackProjectile = spawn.gameObject;
            }
            else if (fired != "")
            {
                attack.m_attackProjectile = NewProjectile(fired);
            }
            // Bows, crossbows and staves draw, reload or cast without an attack's stamina; a throw takes it.
            attack.m_attackStamina = (bool)row[1] ? attack.m_attackStamina : 0f;
        }
        Attack bow = s_itemPrefabs.Find(p => p.name == "Bow").GetComponent<ItemDrop>().m_itemData.m_shared.m_attack;
        bow.m_bowDraw = true;
        bow.m_drawDurationMin = 1f;
        bow.m_drawStaminaDrain = 10f;
        foreach (GameObject weapon in s_itemPrefabs.FindAll(p => p.name == "Bow" || p.name.StartsWith("Crossbow")))
        {
            ItemDrop.ItemData.SharedData shared = weapon.GetComponent<ItemDrop>().m_itemData.m_shared;
            shared.m_ammoType = shared.m_skillType == SK.Crossbows ? "$ammo_bolts" : "$ammo_arrows";
            shared.m_attack.m_requiresReload = shared.m_skillType == SK.Crossbows;
            shared.m_attack.m_reloadTime = 3.4f;
        }
        // A thrown spear leaves the hand and lies where it hits.
        Attack spearThrow = s_itemPrefabs.Find(p => p.name == "SpearFlint").GetComponent<ItemDrop>().m_itemData.m_shared.m_secondaryAttack;
        spearThrow.m_consumeItem = true;
        spearThrow.m_attackProjectile.GetComponent<Projectile>().m_respawnItemOnHit = true;
    }

    private static GameObject NewProjectile(string name)
    {
        GameObject go = NewTemplate(name);
        go.AddComponent<ZNetView>();
        go.AddComponent<Projectile>();
        s_netPrefabs.Add(go);
        return go;
    }

    private static void AddCreature(string name, string token, F faction, bool boss, float health, bool humanoid, string trophy)
    {
        // Creatures get a capsule collider but no Rigidbody, model or attack items, all of which
        // the game's creature prefabs have.
        GameObject go = NewTemplate(name);
        go.layer = LayerMask.NameToLayer("character");
        CapsuleCollider body = go.AddComponent<CapsuleCollider>();
        body.center = new Vector3(0f, 1f, 0f);
        go.AddComponent<ZNetView>();
        Character character = humanoid ? go.AddComponent<Humanoid>() : go.AddComponent<Character>();
        character.m_name = token;
        character.m_faction = faction;
        character.m_boss = boss;
        character.m_health = health;
        string key;
        if (boss && s_bossKeys.TryGetValue(name, out key))
        {
            character.m_defeatSetGlobalKey = key;
        }
        go.AddComponent<MonsterAI>();
        CharacterDrop drops = go.AddComponent<CharacterDrop>();
        GameObject trophyPrefab = string.IsNullOrEmpty(trophy) ? null : s_itemPrefabs.Find(p => p.name == trophy);
        if (trophyPrefab != null)
        {
            CharacterDrop.Drop drop = new CharacterDrop.Drop();
            drop.m_prefab = trophyPrefab;
            // Every non-boss trophy uses one flat chance here, while the game's chances differ per
            // creature; a deer drops its trophy far more often than a greydwarf.
            drop.m_chance = boss ? 1f : 0.1f;
            drops.m_drops.Add(drop);
        }
        s_netPrefabs.Add(go);
    }

    private static void AddPiece(string name, string stationToken, string token, string extends)
    {
        GameObject go = NewTemplate(name);
        go.AddComponent<ZNetView>();
        Piece piece = go.AddComponent<Piece>();
        piece.m_name = token;
        piece.m_icon = BlankIcon;
        if (!string.IsNullOrEmpty(stationToken))
        {
            CraftingStation station = go.AddComponent<CraftingStation>();
            station.m_name = stationToken;
            station.m_icon = BlankIcon;
            station.m_upgrader = name == "piece_upgrader";
            // Both crafting checks are switched off here, while in the game a workbench will not
            // craft without a roof over it.
            station.m_craftRequireRoof = false;
            station.m_craftRequireFire = false;
        }
        if (!string.IsNullOrEmpty(extends))
        {
            go.AddComponent<StationExtension>().m_craftingStation = s_netPrefabs.Find(p => p.name == extends).GetComponent<CraftingStation>();
        }
        s_netPrefabs.Add(go);
    }

    private static void AddPlace(string name, string kind, string extra)
    {
        GameObject go = NewTemplate(name);
        go.AddComponent<ZNetView>();
        switch (kind)
        {
            case "vegvisir":
                Vegvisir vegvisir = go.AddComponent<Vegvisir>();
                Vegvisir.VegvisrLocation target = new Vegvisir.VegvisrLocation();
                target.m_locationName = extra;
                target.m_pinName = "$enemy_" + extra.ToLowerInvariant();
                vegvisir.m_locations.Add(target);
                break;
            case "location":
                go.AddComponent<Location>();
                break;
            case "dungeon":
                go.AddComponent<Location>().m_hasInterior = true;
                GameObject interior = new GameObject("Interior");
                interior.transform.SetParent(go.transform, false);
                interior.transform.localPosition = new Vector3(0f, 5000f, 0f);
                // One fixed entrance room and one hall make up every interior here, while the
                // game's DungeonGenerator builds each interior from many room prefabs.
                interior.AddComponent<DungeonGenerator>();
                GameObject room = new GameObject("Room_Entrance");
                room.transform.SetParent(interior.transform, false);
                room.AddComponent<Room>().m_entrance = true;
                // A hall past the entrance, with a floor and a ceiling, as the game's rooms have.
                GameObject hall = new GameObject("Room_Hall");
                hall.transform.SetParent(interior.transform, false);
                hall.transform.localPosition = new Vector3(20f, 0f, 0f);
                hall.AddComponent<Room>();
                foreach (float y in new[] { -0.5f, 5.5f })
                {
                    GameObject slab = new GameObject(y < 0f ? "Floor" : "Ceiling");
                    slab.transform.SetParent(hall.transform, false);
                    slab.transform.localPosition = new Vector3(0f, y, 0f);
                    slab.AddComponent<BoxCollider>().size = new Vector3(10f, 1f, 10f);
                }
                GameObject entrance = new GameObject("Entrance");
                entrance.transform.SetParent(go.transform, false);
                GameObject exit = new GameObject("Exit");
                exit.transform.SetParent(room.transform, false);
                Teleport enter = entrance.AddComponent<Teleport>();
                Teleport leave = exit.AddComponent<Teleport>();
                enter.m_targetPoint = leave;
                leave.m_targetPoint = enter;
                leave.m_hoverText = "$location_exit";
                break;
            case "chest":
                Container container = go.AddComponent<Container>();
                // The chest gets no default loot here, whereas the game's treasure chests fill
                // from a drop table.
                container.m_name = "$piece_chesttreasure";
                break;
            case "trader":
                Trader trader = go.AddComponent<Trader>();
                // The trader is given no stock, while the game's traders come with items for sale.
                trader.m_name = extra;
                break;
        }
        s_netPrefabs.Add(go);
    }

    private static void AddPlayer()
    {
        // The player template has only the parts added below, while the game's player prefab
        // carries far more, such as its Skills component and a full character model.
        GameObject go = NewTemplate("Player");
        go.layer = LayerMask.NameToLayer("character");
        go.AddComponent<CapsuleCollider>().center = new Vector3(0f, 1f, 0f);
        go.AddComponent<Rigidbody>();
        // The model: its animator, whose clips give the root motion of the lunging attacks, and the events of its animations.
        GameObject visual = new GameObject("Visual");
        visual.transform.SetParent(go.transform, false);
        RuntimeAnimatorController controller = new RuntimeAnimatorController();
        controller.animationClips = new[] { new AnimationClip("knife_secondary", 0.5f, new Vector3(0f, 0f, 6f)) };
        visual.AddComponent<Animator>().runtimeAnimatorController = controller;
        visual.AddComponent<CharacterAnimEvent>();
        go.AddComponent<ZNetView>().m_persistent = true;
        go.AddComponent<ZSyncAnimation>();
        go.AddComponent<Player>();
        go.AddComponent<PlayerController>();
        s_netPrefabs.Add(go);
    }

    // A few vanilla recipes, so that crafting has something to make: item, station, then pairs of (resource, amount).
    // At an upgrader station (the Forge of Potential) a recipe upgrades its item with an idol of the item's tier.
    private static readonly object[][] s_recipeRows =
    {
        new object[] { "AxeIron", "forge", "Wood", 4, "Iron", 20 },
        new object[] { "AxeIron", "piece_upgrader", "Upgrader2Weapon", 1 },
        new object[] { "SwordIron", "forge", "Wood", 2, "Iron", 20 },
        new object[] { "SwordIron", "piece_upgrader", "Upgrader2Weapon", 1 },
        new object[] { "MaceIron", "forge", "Wood", 4, "Iron", 20 },
        new object[] { "KnifeFlint", "piece_workbench", "Wood", 2, "Flint", 4 },
        new object[] { "Torch", "", "Wood", 1, "Resin", 1 },
        new object[] { "HelmetMage", "piece_magetable", "FineWood", 4, "Eitr", 10 },
        new object[] { "ArmorMageChest", "piece_magetable", "FineWood", 4, "Eitr", 10 },
        new object[] { "ArmorMageLegs", "piece_magetable", "FineWood", 4, "Eitr", 10 },
        new object[] { "StaffFireball", "piece_magetable", "YggdrasilWood", 10, "Eitr", 16 },
    };

    private static void AddRecipes()
    {
        foreach (object[] row in s_recipeRows)
        {
            string itemName = (string)row[0];
            GameObject item = s_itemPrefabs.Find(p => p.name == itemName);
            if (item == null)
            {
                continue;
            }
            Recipe recipe = ScriptableObject.CreateInstance<Recipe>();
            recipe.m_item = item.GetComponent<ItemDrop>();
            string stationName = (string)row[1];
            GameObject station = string.IsNullOrEmpty(stationName) ? null : s_netPrefabs.Find(p => p.name == stationName);
            recipe.m_craftingStation = station != null ? station.GetComponent<CraftingStation>() : null;
            recipe.m_repairStation = recipe.m_craftingStation;
            bool upgrader = recipe.m_craftingStation != null && recipe.m_craftingStation.m_upgrader;
            recipe.name = "Recipe_" + itemName + (upgrader ? "_Upgrader" : "");
            List<Piece.Requirement> reqs = new List<Piece.Requirement>();
            for (int i = 2; i + 1 < row.Length; i += 2)
            {
                string resName = (string)row[i];
                GameObject res = s_itemPrefabs.Find(p => p.name == resName);
                if (res == null)
                {
                    continue;
                }
                Piece.Requirement req = new Piece.Requirement();
                req.m_resItem = res.GetComponent<ItemDrop>();
                req.m_amount = (int)row[i + 1];
                req.m_amountPerLevel = Mathf.Max(1, (int)row[i + 1] / 2);
                req.m_upgraderResource = upgrader;
                reqs.Add(req);
            }
            recipe.m_resources = reqs.ToArray();
            s_recipes.Add(recipe);
        }
    }
}
