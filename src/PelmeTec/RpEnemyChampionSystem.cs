/*
 * Holds the enemy overhaul plugin's identity constants and its logger.
 */
using BepInEx;
using BepInEx.Logging;
using HarmonyLib;
using UnityEngine;

namespace PelmeTec
{
    /// <summary>
    /// BruteForce, RageBooster and BloodlustBonus share the values of the first three perks, so
    /// each compares equal to its counterpart.
    /// </summary>
    public enum ChampionPerk { None, ElementalInfusion, BerserkFury, PackCaller, BruteForce = ElementalInfusion, RageBooster = BerserkFury, BloodlustBonus = PackCaller }

    public static class PelmeTecPlugin
    {
        public const string PluginGUID = "com.ixdatix.enemyoverhaul";
        public const string PluginName = "Ixdatix's Enemy Overhaul";
        public const string PluginVersion = "1.1.1";
        internal static ManualLogSource ModLogger;
    }
}
