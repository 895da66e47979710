/*
 * Builds and registers the mod's status effects once per run, guarded by a flag set at the end.
 * RegisterAll first creates a hidden marker effect for each of the six class types, then a visible
 * passive effect for each of them. Each is registered with Jotunn's ItemManager and stored in one
 * of two dictionaries keyed by class. It then asks each class's evolution combat type to register
 * its own effects. GetClassEffect and GetPassiveEffect only return effects after RegisterAll has
 * run.
 */
using System.Collections.Generic;
using Jotunn.Entities;
using Jotunn.Managers;
using UnityEngine;

namespace PelroNix;

public static class RPStatusEffectRegistry
{
	/// <summary>
	/// Hidden marker effects keyed by class, filled only by the loop in RegisterAll.
	/// </summary>
	private static readonly Dictionary<RPClassType, SE_RPClass> s_classEffects = new Dictionary<RPClassType, SE_RPClass>();

	/// <summary>
	/// Visible passive effects keyed by class, filled only through RegisterPassive.
	/// </summary>
	private static readonly Dictionary<RPClassType, StatusEffect> s_passiveEffects = new Dictionary<RPClassType, StatusEffect>();

	/// <summary>
	/// Set only after every registration step, so a second RegisterAll call returns at once.
	/// </summary>
	private static bool s_registered = false;

	public const string BraveHeartEffectName = "SE_RP_BraveHeart";

	public const string UnwaveringEffectName = "SE_RP_Unwavering";

	public const string ShadowAscensionEffectName = "SE_RP_ShadowAscension";

	public const string FalconEyeEffectName = "SE_RP_FalconEye";

	public const string ArchmageEffectName = "SE_RP_Archmage";

	public const string IneptitudeEffectName = "SE_RP_Ineptitude";

	public static string GetEffectName(RPClassType cls)
	{
		// Concatenates the enum's text form, e.g. Warrior gives "SE_RPClass_Warrior", which is the
		// name the hidden effect is registered under.
		return "SE_RPClass_" + cls;
	}

	public static string GetPassiveEffectName(RPClassType cls)
	{
		// Yields the same strings as the constants above and the names given to RegisterPassive,
		// so all three must stay in step; other values fall back to an empty name.
		return cls switch
		{
			RPClassType.Warrior => "SE_RP_BraveHeart", 
			RPClassType.Knight => "SE_RP_Unwavering", 
			RPClassType.Thief => "SE_RP_ShadowAscension", 
			RPClassType.Hunter => "SE_RP_FalconEye", 
			RPClassType.Sorcerer => "SE_RP_Archmage", 
			RPClassType.Beggar => "SE_RP_Ineptitude", 
			_ => "", 
		};
	}

	public static void RegisterAll()
	{
		if (s_registered)
		{
			return;
		}
		// Only these six classes get a hidden effect; for any other value, GetClassEffect returns
		// null.
		RPClassType[] array = new RPClassType[6]
		{
			RPClassType.Warrior,
			RPClassType.Knight,
			RPClassType.Thief,
			RPClassType.Hunter,
			RPClassType.Sorcerer,
			RPClassType.Beggar
		};
		foreach (RPClassType cls in array)
		{
			SE_RPClass se = ScriptableObject.CreateInstance<SE_RPClass>();
			se.name = GetEffectName(cls);
			se.ClassType = cls;
			se.m_name = RPClassConfig.GetClassToken(cls);
			se.m_tooltip = "";
			se.m_icon = null;
			se.m_hidden = true;
			se.m_ttl = 0f;
			se.m_category = "RPClassHidden";
			// The indexer overwrites an existing entry rather than throwing on a repeated class.
			s_classEffects[cls] = se;
			ItemManager.Instance.AddStatusEffect(new CustomStatusEffect(se, false));
		}
		// Passives are created after all hidden effects, each with its class's icon.
		RegisterPassive<SE_RPBraveHeart>(RPClassType.Warrior, "SE_RP_BraveHeart", "$rp_se_braveheart", RPIcons.GetBraveHeartIcon());
		RegisterPassive<SE_RPUnwavering>(RPClassType.Knight, "SE_RP_Unwavering", "$rp_se_unwavering", RPIcons.GetUnwaveringIcon());
		RegisterPassive<SE_RPShadowAscension>(RPClassType.Thief, "SE_RP_ShadowAscension", "$rp_se_shadow_ascension", RPIcons.GetShadowAscensionIcon());
		RegisterPassive<SE_RPFalconEye>(RPClassType.Hunter, "SE_RP_FalconEye", "$rp_se_falcon_eye", RPIcons.GetFalconEyeIcon());
		RegisterPassive<SE_RPArchmage>(RPClassType.Sorcerer, "SE_RP_Archmage", "$rp_se_archmage", RPIcons.GetArchmageIcon());
		RegisterPassive<SE_RPIneptitude>(RPClassType.Beggar, "SE_RP_Ineptitude", "$rp_se_ineptitude", RPIcons.GetIneptitudeIcon());
		// Evolution effects are registered inside the same guard, so they too are added only once.
		RPWarriorEvolutionCombat.RegisterEvolutionStatusEffects();
		RPKnightEvolutionCombat.RegisterEvolutionStatusEffects();
		RPThiefEvolutionCombat.RegisterEvolutionStatusEffects();
		RPHunterEvolutionCombat.RegisterEvolutionStatusEffects();
		RPSorcererEvolutionCombat.RegisterEvolutionStatusEffects();
		RPBeggarEvolutionCombat.RegisterEvolutionStatusEffects();
		s_registered = true;
	}

	private static void RegisterPassive<T>(RPClassType cls, string effectName, string nameToken, Sprite icon) where T : StatusEffect
	{
		T se = ScriptableObject.CreateInstance<T>();
		se.name = effectName;
		se.m_name = nameToken;
		se.m_tooltip = "";
		se.m_icon = icon;
		se.m_hidden = false;
		se.m_ttl = 0f;
		// The category "RPClassPassive" separates these visible effects from the hidden
		// "RPClassHidden" markers.
		se.m_category = "RPClassPassive";
		s_passiveEffects[cls] = se;
		ItemManager.Instance.AddStatusEffect(new CustomStatusEffect(se, false));
	}

	public static SE_RPClass GetClassEffect(RPClassType cls)
	{
		// TryGetValue leaves se as null when the class is missing or RegisterAll has not run yet.
		s_classEffects.TryGetValue(cls, out var se);
		return se;
	}

	public static StatusEffect GetPassiveEffect(RPClassType cls)
	{
		// Returns null under the same conditions as GetClassEffect.
		s_passiveEffects.TryGetValue(cls, out var se);
		return se;
	}
}
