/*
 * A class status effect whose ClassType field picks the per-class damage, armor, speed, stamina,
 * stealth, eitr, experience and carry-weight changes inside each StatusEffect hook override.
 * Static helpers read Humanoid equipment and attack fields through FieldInfo handles cached once.
 * When a field cannot be found, the helpers return false instead of throwing. Other static helpers
 * classify skills and scale combat damage, and the passive effects in SE_RPBraveHeart.cs call
 * ScaleCombatDamageOnly, HasShieldEquipped and IsRaisingShield. Evolution node checks go through
 * RPClassEvolutionManager, and extra per-class numbers come from the RP*EvolutionCombat classes.
 */
using System;
using System.Reflection;
using HarmonyLib;
using UnityEngine;

namespace PelroNix
{
    public class SE_RPClass : StatusEffect
    {
        /// <summary>
        /// Chooses which switch branch each hook runs. A value with no matching branch leaves the
        /// stats unchanged.
        /// </summary>
        public RPClassType ClassType;

        /// <summary>
        /// Looked up once when the type initializes, with both public and non-public flags.
        /// GetField returns null if a name is absent, and every reader checks for that.
        /// </summary>
        private static readonly FieldInfo s_helmetField = typeof(Humanoid).GetField("m_helmetItem", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
        private static readonly FieldInfo s_chestField = typeof(Humanoid).GetField("m_chestItem", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
        private static readonly FieldInfo s_legField = typeof(Humanoid).GetField("m_legItem", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
        private static readonly FieldInfo s_leftItemField = typeof(Humanoid).GetField("m_leftItem", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
        private static readonly FieldInfo s_curAttackField = typeof(Humanoid).GetField("m_currentAttack", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);

        /// <summary>
        /// True only when the helmet, chest and leg slots are all occupied; the items themselves
        /// are not inspected. A character that is not a Humanoid gives false.
        /// </summary>
        public static bool HasFullThreePieceArmor(Character ch)
        {
            Humanoid h = ch as Humanoid;
            if (h == null) return false;

            var helmet = s_helmetField != null ? s_helmetField.GetValue(h) : null;
            var chest = s_chestField != null ? s_chestField.GetValue(h) : null;
            var legs = s_legField != null ? s_legField.GetValue(h) : null;

            return helmet != null && chest != null && legs != null;
        }

        /// <summary>
        /// One heavy piece is enough. The helmet uses a broader test than the chest and legs.
        /// </summary>
        public static bool IsWearingHeavyArmor(Character ch)
        {
            Humanoid h = ch as Humanoid;
            if (h == null) return false;

            ItemDrop.ItemData chest = s_chestField != null ? s_chestField.GetValue(h) as ItemDrop.ItemData : null;
            ItemDrop.ItemData legs = s_legField != null ? s_legField.GetValue(h) as ItemDrop.ItemData : null;
            ItemDrop.ItemData helmet = s_helmetField != null ? s_helmetField.GetValue(h) as ItemDrop.ItemData : null;

            return IsItemHeavyArmor(chest) || IsItemHeavyArmor(legs) || IsItemHeavyHelmet(helmet);
        }

        /// <summary>
        /// An item counts as heavy when its movement modifier is -0.04 or lower, unless a positive
        /// eitr regen modifier rules it out first. For example, -0.05 is heavy, -0.03 is not, and
        /// -0.05 with an eitr regen of 0.1 is not.
        /// </summary>
        private static bool IsItemHeavyArmor(ItemDrop.ItemData item)
        {
            if (item == null || item.m_shared == null) return false;
            if (item.m_shared.m_eitrRegenModifier > 0f) return false;
            if (item.m_shared.m_movementModifier <= -0.04f) return true;
            return false;
        }

        private static bool IsItemHeavyHelmet(ItemDrop.ItemData item)
        {
            if (item == null || item.m_shared == null) return false;
            if (item.m_shared.m_eitrRegenModifier > 0f) return false;
            if (item.m_shared.m_movementModifier <= -0.04f) return true;

            // Falls back to a name test: the drop prefab name if there is one, otherwise the
            // shared name, lowercased and matched against substrings, so any name containing one
            // of the listed words counts as heavy.
            string key = item.m_dropPrefab != null ? item.m_dropPrefab.name : item.m_shared.m_name;
            if (!string.IsNullOrEmpty(key))
            {
                string lower = key.ToLowerInvariant();
                if (lower.Contains("bronze") || lower.Contains("iron") ||
                    lower.Contains("drake") || lower.Contains("padded") ||
                    lower.Contains("carapace") || lower.Contains("flametal"))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Only the left-hand slot is checked, and only the Shield item type counts.
        /// </summary>
        public static bool HasShieldEquipped(Character ch)
        {
            Humanoid h = ch as Humanoid;
            if (h == null || s_leftItemField == null) return false;
            ItemDrop.ItemData left = s_leftItemField.GetValue(h) as ItemDrop.ItemData;
            return left != null && left.m_shared != null && left.m_shared.m_itemType == ItemDrop.ItemData.ItemType.Shield;
        }

        /// <summary>
        /// Blocking without a shield, or having a shield while not blocking, both give false.
        /// </summary>
        public static bool IsRaisingShield(Character ch)
        {
            return ch != null && ch.IsBlocking() && HasShieldEquipped(ch);
        }

        /// <summary>
        /// Reads the attack currently in progress. Hooks use it to tell a thrown weapon from a
        /// swing with the same skill, and no current attack gives false.
        /// </summary>
        public static bool IsProjectileAttack(Character ch)
        {
            Humanoid h = ch as Humanoid;
            if (h == null || s_curAttackField == null) return false;

            Attack atk = s_curAttackField.GetValue(h) as Attack;
            if (atk == null) return false;

            return atk.m_attackType == Attack.AttackType.Projectile;
        }

        /// <summary>
        /// Exactly seven skills count as melee, including Knives, Spears and Unarmed. Bows,
        /// Crossbows and the magic skills are classified separately.
        /// </summary>
        public static bool IsCombatMeleeSkill(Skills.SkillType skill)
        {
            return skill == Skills.SkillType.Clubs ||
                   skill == Skills.SkillType.Swords ||
                   skill == Skills.SkillType.Axes ||
                   skill == Skills.SkillType.Polearms ||
                   skill == Skills.SkillType.Spears ||
                   skill == Skills.SkillType.Knives ||
                   skill == Skills.SkillType.Unarmed;
        }

        public static bool IsRangedSkill(Skills.SkillType skill)
        {
            return skill == Skills.SkillType.Bows || skill == Skills.SkillType.Crossbows;
        }

        public static bool IsMagicSkill(Skills.SkillType skill)
        {
            return skill == Skills.SkillType.ElementalMagic || skill == Skills.SkillType.BloodMagic;
        }

        /// <summary>
        /// Multiplies only the damage members listed here by mult; any other member of DamageTypes
        /// keeps its value.
        /// </summary>
        public static void ScaleCombatDamageOnly(ref HitData.DamageTypes dmg, float mult)
        {
            dmg.m_damage *= mult;
            dmg.m_blunt *= mult;
            dmg.m_slash *= mult;
            dmg.m_pierce *= mult;
            dmg.m_fire *= mult;
            dmg.m_frost *= mult;
            dmg.m_lightning *= mult;
            dmg.m_poison *= mult;
            dmg.m_spirit *= mult;
        }

        public override bool IsDone()
        {
            return false;
        }

        /// <summary>
        /// Tool skills return early. Each class then applies at most one damage branch, and a class
        /// with no case here is left unchanged.
        /// </summary>
        public override void ModifyAttack(Skills.SkillType skill, ref HitData hitData)
        {
            if (skill == Skills.SkillType.WoodCutting || skill == Skills.SkillType.Pickaxes) return;

            switch (ClassType)
            {
                case RPClassType.Warrior:
                    // A thrown melee weapon, such as a spear throw, fails this test and also fails
                    // IsRangedSkill, so its damage stays unchanged. The ranged multiplier is
                    // floored at 0.05: a penalty of 0.3 gives ×0.7, and a penalty of 1.2 gives
                    // ×0.05.
                    if (IsCombatMeleeSkill(skill) && !IsProjectileAttack(m_character))
                    {
                        ScaleCombatDamageOnly(ref hitData.m_damage, 1f + RPClassConfig.WarriorMeleeDamageBonus.Value);
                    }
                    else if (IsRangedSkill(skill))
                    {
                        ScaleCombatDamageOnly(ref hitData.m_damage, Mathf.Max(0.05f, 1f - RPClassConfig.WarriorRangedDamagePenalty.Value));
                    }
                    break;

                case RPClassType.Knight:
                    // Knights get no percentage bonus here, only flat damage that needs a shield
                    // and node "b2".
                    if (IsCombatMeleeSkill(skill) && !IsProjectileAttack(m_character) && HasShieldEquipped(m_character))
                    {
                        Player knightPlayer = m_character as Player;
                        if (knightPlayer != null && RPClassEvolutionManager.HasKnightNode(knightPlayer, "b2"))
                        {
                            float armorPool = RPKnightEvolutionCombat.GetKnightEquipmentArmorForScaling(knightPlayer);
                            // With an armor pool of 50, a sword hit gains 10 slash and 7.5 spirit.
                            // A pool of 0.5 or less adds nothing.
                            if (armorPool > 0.5f)
                            {
                                float secondaryFlat = armorPool * 0.2f;
                                // The flat part follows the weapon: slash for Swords, Axes and
                                // Knives, pierce for Spears and Polearms, and blunt for every
                                // other melee skill.
                                if (skill == Skills.SkillType.Swords || skill == Skills.SkillType.Axes || skill == Skills.SkillType.Knives)
                                    hitData.m_damage.m_slash += secondaryFlat;
                                else if (skill == Skills.SkillType.Spears || skill == Skills.SkillType.Polearms)
                                    hitData.m_damage.m_pierce += secondaryFlat;
                                else
                                    hitData.m_damage.m_blunt += secondaryFlat;
                                hitData.m_damage.m_spirit += armorPool * 0.15f;
                            }
                        }
                    }
                    break;

                case RPClassType.Thief:
                    ItemDrop.ItemData thiefRightWeapon = RPClassEvolutionManager.GetEquippedRightWeapon(m_character as Humanoid);
                    // The Knives skill always qualifies. Any other skill qualifies only for a
                    // non-projectile attack with a weapon that IsThiefKnifeOrClaw accepts.
                    if (skill == Skills.SkillType.Knives || (!IsProjectileAttack(m_character) && RPClassEvolutionManager.IsThiefKnifeOrClaw(thiefRightWeapon)))
                    {
                        ScaleCombatDamageOnly(ref hitData.m_damage, 1f + RPClassConfig.ThiefKnifeDamageBonus.Value);
                    }
                    else if (IsRangedSkill(skill))
                    {
                        ScaleCombatDamageOnly(ref hitData.m_damage, Mathf.Max(0.05f, 1f - RPClassConfig.ThiefRangedDamagePenalty.Value));
                    }
                    break;

                case RPClassType.Hunter:
                    Player hunterPlayer = m_character as Player;
                    // A thrown spear counts as ranged for the hunter bonus, so a spear throw gets
                    // the bonus and a spear thrust gets neither the bonus nor the penalty.
                    bool isSpearThrow = skill == Skills.SkillType.Spears && IsProjectileAttack(m_character);
                    bool hasAssassin = hunterPlayer != null && RPClassEvolutionManager.HasHunterNode(hunterPlayer, "b3");
                    
                    if (IsRangedSkill(skill) || isSpearThrow)
                    {
                        ScaleCombatDamageOnly(ref hitData.m_damage, 1f + RPClassConfig.HunterRangedDamageBonus.Value);
                    }
                    else if (IsCombatMeleeSkill(skill) && skill != Skills.SkillType.Knives && skill != Skills.SkillType.Spears)
                    {
                        // Assassin exception (Polearms do not get the melee penalty if they have the assassin node)
                        if (!hasAssassin || skill != Skills.SkillType.Polearms)
                        {
                            ScaleCombatDamageOnly(ref hitData.m_damage, Mathf.Max(0.05f, 1f - RPClassConfig.HunterHeavyMeleePenalty.Value));
                        }
                    }
                    break;

                case RPClassType.Sorcerer:
                    {
                        Player sorcPlayer = m_character as Player;
                        ItemDrop.ItemData sorcererRightWeapon = RPClassEvolutionManager.GetEquippedRightWeapon(m_character as Humanoid);
                        // Magic is decided by the sorcerer helper from the weapon and the skill,
                        // not by IsMagicSkill.
                        bool sorcererCastMagic = RPSorcererEvolutionCombat.IsMagicOrStaffAttack(sorcererRightWeapon, skill);

                        if (sorcererCastMagic)
                        {
                            // Magic damage only changes with node "a1" (×1.15). Without that node,
                            // magic damage keeps its value.
                            if (sorcPlayer != null && RPClassEvolutionManager.HasSorcererNode(sorcPlayer, "a1"))
                            {
                                ScaleCombatDamageOnly(ref hitData.m_damage, 1.15f);
                            }
                        }
                        else if (IsCombatMeleeSkill(skill) || IsRangedSkill(skill))
                        {
                            // Physical melee and ranged hits are reduced, with the multiplier
                            // floored at 0.05.
                            ScaleCombatDamageOnly(ref hitData.m_damage, Mathf.Max(0.05f, 1f - RPClassConfig.SorcererPhysicalWeaponPenalty.Value));
                        }
                        break;
                    }

                case RPClassType.Beggar:
                    // The base bonus and three evolution bonuses are summed and applied in one
                    // multiply. For example, 0.1 + 0.05 + 0 + 0.1 gives ×1.25.
                    float beggarMult = RPClassConfig.BeggarAllDamageBonus.Value;
                    Player bPlayer = m_character as Player;
                    if (bPlayer != null)
                    {
                        beggarMult += RPBeggarEvolutionCombat.GetTriFeastDamageBonus(bPlayer);
                        beggarMult += RPBeggarEvolutionCombat.GetNamelessChosenDamageBonus(bPlayer);
                        beggarMult += RPBeggarEvolutionCombat.GetGoldRushDamageBonus(bPlayer);
                    }
                    // A sum of zero or less skips scaling, so a negative total never lowers
                    // damage.
                    if (beggarMult > 0f)
                    {
                        ScaleCombatDamageOnly(ref hitData.m_damage, 1f + beggarMult);
                    }
                    break;
            }
        }

        /// <summary>
        /// Thief and Sorcerer armor is scaled by a factor floored at 0, so a penalty above 1 gives
        /// 0 armor. Beggar armor gets the Gold Rush bonus added. Warrior and Knight armor is left
        /// unchanged here.
        /// </summary>
        public override void ModifyArmorMods(ref float armor)
        {
            switch (ClassType)
            {
                case RPClassType.Warrior:
                    break;
                case RPClassType.Knight:
                    break;
                case RPClassType.Thief:
                    armor = armor * Mathf.Max(0f, 1f - RPClassConfig.ThiefArmorPenalty.Value);
                    break;
                case RPClassType.Sorcerer:
                    armor = armor * Mathf.Max(0f, 1f - RPClassConfig.SorcererArmorPenalty.Value);
                    break;
                case RPClassType.Beggar:
                    armor = armor + RPBeggarEvolutionCombat.GetGoldRushArmorBonus(m_character as Player);
                    break;
            }
        }

        /// <summary>
        /// Both classes work from base speed, and swimming halves the change. For a Knight with a
        /// base of 5 and a ratio of 0.1, speed drops by 0.5. The Knight result is clamped at 0.
        /// </summary>
        public override void ModifySpeed(float baseSpeed, ref float speed, Character character, Vector3 dir)
        {
            if (ClassType == RPClassType.Knight)
            {
                float ratio = RPClassConfig.KnightMoveSpeedPenalty.Value;
                if (character != null && character.IsSwimming())
                {
                    speed -= (baseSpeed * ratio * 0.5f);
                }
                else
                {
                    speed -= (baseSpeed * ratio);
                }
                if (speed < 0f) speed = 0f;
            }
            else if (ClassType == RPClassType.Beggar)
            {
                float bBonus = RPClassConfig.BeggarMoveSpeedBonus.Value;
                if (character != null && character.IsSwimming())
                {
                    speed += (baseSpeed * bBonus * 0.5f);
                }
                else
                {
                    speed += (baseSpeed * bBonus);
                }
            }
        }

        /// <summary>
        /// Knights pay an extra share of the base cost. Warriors and Thieves subtract a share,
        /// floored at 0.
        /// </summary>
        public override void ModifyDodgeStaminaUsage(float baseStaminaUse, ref float staminaUse)
        {
            if (ClassType == RPClassType.Knight)
            {
                staminaUse += (baseStaminaUse * RPClassConfig.KnightDodgeStaminaPenalty.Value);
            }
            else if (ClassType == RPClassType.Warrior)
            {
                staminaUse = Mathf.Max(0f, staminaUse - (baseStaminaUse * RPClassConfig.WarriorDodgeStaminaReduction.Value));
            }
            else if (ClassType == RPClassType.Thief)
            {
                staminaUse = Mathf.Max(0f, staminaUse - (baseStaminaUse * RPClassConfig.ThiefDodgeStaminaReduction.Value));
            }
        }

        public override void ModifySneakStaminaUsage(float baseStaminaUse, ref float staminaUse)
        {
            if (ClassType == RPClassType.Thief)
            {
                staminaUse = Mathf.Max(0f, staminaUse - (baseStaminaUse * RPClassConfig.ThiefSneakStaminaReduction.Value));
            }
        }

        public override void ModifyBlockStaminaUsage(float baseStaminaUse, ref float staminaUse)
        {
            // Only a Knight holding a shield with node "a1" gets a fixed 25% reduction from the
            // base cost.
            if (ClassType == RPClassType.Knight && HasShieldEquipped(m_character))
            {
                Player p = m_character as Player;
                if (p != null && RPClassEvolutionManager.HasKnightNode(p, "a1"))
                {
                    staminaUse = Mathf.Max(0f, staminaUse - (baseStaminaUse * 0.25f));
                }
            }
        }

        public override void ModifyRaiseSkill(Skills.SkillType skill, ref float value)
        {
            // Adds the same flat amount to every experience raise, whatever the skill.
            if (ClassType == RPClassType.Sorcerer)
            {
                value += RPClassConfig.SorcererSkillXPBonus.Value;
            }
        }

        /// <summary>
        /// Only the Sneak level changes. The Knight penalty is floored at 0, while the Hunter and
        /// Beggar bonuses are added with no cap.
        /// </summary>
        public override void ModifySkillLevel(Skills.SkillType skill, ref float level)
        {
            if (skill == Skills.SkillType.Sneak)
            {
                if (ClassType == RPClassType.Knight)
                {
                    level = Mathf.Max(0f, level - RPClassConfig.KnightSneakPenalty.Value);
                }
                else if (ClassType == RPClassType.Hunter)
                {
                    level += RPClassConfig.HunterSneakBonus.Value;
                }
                else if (ClassType == RPClassType.Beggar)
                {
                    level += RPClassConfig.BeggarSneakBonus.Value;
                }
            }
        }

        /// <summary>
        /// These are fixed offsets, not scaled by baseStealth. A positive value here moves the
        /// opposite way from the Hunter and Beggar reductions.
        /// </summary>
        public override void ModifyStealth(float baseStealth, ref float stealth)
        {
            if (ClassType == RPClassType.Knight)
            {
                stealth += 0.25f;
            }
            else if (ClassType == RPClassType.Hunter)
            {
                stealth -= 0.08f;
            }
            else if (ClassType == RPClassType.Beggar)
            {
                stealth -= 0.04f;
            }
        }

        public override void ModifyNoise(float baseNoise, ref float noise)
        {
            // Knights add 25% of the base noise to the current value.
            if (ClassType == RPClassType.Knight)
            {
                noise += baseNoise * 0.25f;
            }
        }

        public override void ModifyEitrRegen(ref float eitrRegen)
        {
            // For a Sorcerer, the heavy armor penalty and the bonuses are exclusive. Heavy armor
            // only scales regen down, while otherwise the config bonus is added, plus 0.35 more
            // with node "ultA".
            if (ClassType == RPClassType.Sorcerer)
            {
                if (IsWearingHeavyArmor(m_character))
                {
                    eitrRegen *= Mathf.Max(0f, 1f - RPClassConfig.SorcererHeavyArmorEitrPenalty.Value);
                }
                else
                {
                    eitrRegen += RPClassConfig.SorcererEitrRegenBonus.Value;
                    Player p = m_character as Player;
                    if (p != null && RPClassEvolutionManager.HasSorcererNode(p, "ultA"))
                    {
                        eitrRegen += 0.35f;
                    }
                }
            }
            else if (ClassType == RPClassType.Warrior)
            {
                // Other classes multiply regen by a factor floored at 0, so a penalty of 1 or more
                // stops eitr regen.
                eitrRegen *= Mathf.Max(0f, 1f - RPClassConfig.WarriorEitrRegenPenalty.Value);
            }
            else if (ClassType == RPClassType.Thief)
            {
                eitrRegen *= Mathf.Max(0f, 1f - RPClassConfig.ThiefEitrRegenPenalty.Value);
            }
            else if (ClassType == RPClassType.Hunter)
            {
                eitrRegen *= Mathf.Max(0f, 1f - RPClassConfig.HunterEitrRegenPenalty.Value);
            }
            else if (ClassType == RPClassType.Knight)
            {
                eitrRegen *= Mathf.Max(0f, 1f - RPClassConfig.KnightEitrRegenPenalty.Value);
            }
        }

        /// <summary>
        /// Beggars add the config bonus plus an evolution bonus, and a null player is passed
        /// through to that helper. Sorcerers lose a flat amount, floored at 50: a limit of 300 with
        /// a penalty of 100 gives 200, and a limit of 120 gives 50.
        /// </summary>
        public override void ModifyMaxCarryWeight(float baseLimit, ref float limit)
        {
            if (ClassType == RPClassType.Beggar)
            {
                float b = RPClassConfig.BeggarCarryWeightBonus.Value;
                Player bPlayer = m_character as Player;
                b += RPBeggarEvolutionCombat.GetCarryWeightBonus(bPlayer);
                limit += b;
            }
            else if (ClassType == RPClassType.Sorcerer)
            {
                limit = Mathf.Max(50f, limit - RPClassConfig.SorcererCarryWeightPenalty.Value);
            }
        }
    }
}
