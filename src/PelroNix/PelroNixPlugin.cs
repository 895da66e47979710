/*
 * Holds the RP Classes plugin's GUID, display name and version constants, plus an internal logger
 * field that has no initializer and so reads null until assigned.
 */
using System.Runtime.CompilerServices;
using BepInEx;
using BepInEx.Logging;
using HarmonyLib;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Extensions;
using Jotunn.GUI;
using Jotunn.Managers;
using Jotunn.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace PelroNix
{
    public static class PelroNixPlugin
    {
        public const string PluginGUID = "com.ixdatix.rpclasses";
        public const string PluginName = "Ixdatix's RP Classes";
        public const string PluginVersion = "1.2.5";
        internal static ManualLogSource ModLogger;
    }
}
