/*
 * Injury effects expose their kind; None, the enum's default value, marks no injury.
 */
using System;
using BepInEx;
using BepInEx.Logging;
using HarmonyLib;
using UnityEngine;

namespace PelmeTec
{
    public interface ICombatInjuryEffect { InjuryType Type { get; } }

    public enum InjuryType { None, Bleeding, Hamstrung, ArmorSunder, Winded, EitrBurn, Rot }
}
