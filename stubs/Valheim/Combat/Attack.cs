// Stand-in for the game's Attack (one swing, shot or cast of a weapon): plain, only what src/ calls.
// Start pays the costs and starts the animation, which takes no time here: the attack triggers on its first update,
// when melee hits characters in front and projectile attacks spawn and Setup the projectile.
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public partial class Attack
{
    public enum AttackType
    {
        Horizontal,
        Vertical,
        Projectile,
        None,
        Area,
        TriggerProjectile
    }

    public AttackType m_attackType;
    public string m_attackAnimation = "";
    public int m_attackRandomAnimations;
    public int m_attackChainLevels;
    public bool m_loopingAttack;
    public float m_attackStamina = 20f;
    public float m_attackEitr;
    public float m_attackHealth;
    public float m_attackHealthPercentage;
    public bool m_attackHealthLowBlockUse = true;
    public string m_chargeAnimationBool = "";
    public float m_speedFactor = 0.2f;
    public float m_speedFactorRotation = 0.2f;
    public float m_attackHitNoise = 30f;
    public float m_damageMultiplier = 1f;
    public float m_forceMultiplier = 1f;
    public float m_staggerMultiplier = 1f;
    public float m_attackRange = 1.5f;
    public float m_attackAngle = 90f;
    public float m_raiseSkillAmount = 1f;
    public bool m_bowDraw;
    public float m_drawDurationMin;
    public float m_drawStaminaDrain;
    public float m_drawEitrDrain;
    public string m_drawAnimationState = "";
    public bool m_requiresReload;
    public string m_reloadAnimation = "";
    public float m_reloadTime = 2f;
    public float m_reloadStaminaDrain;
    public float m_reloadEitrDrain;
    public GameObject m_attackProjectile;
    public float m_projectileVel = 10f;
    public float m_projectileVelMin = 2f;
    public float m_projectileAccuracy = 10f;
    public float m_projectileAccuracyMin = 20f;
    public float m_launchAngle;
    public int m_projectiles = 1;
    public int m_projectileBursts = 1;
    public bool m_consumeItem;
    public GameObject m_spawnOnTrigger;
    public EffectList m_hitEffect = new EffectList();
    public EffectList m_startEffect = new EffectList();
    public EffectList m_triggerEffect = new EffectList();

    protected Humanoid m_character;
    protected ItemDrop.ItemData m_weapon;
    protected ItemDrop.ItemData m_ammoItem;
    protected Rigidbody m_body;
    protected ZSyncAnimation m_zanim;
    protected CharacterAnimEvent m_animEvent;
    protected VisEquipment m_visEquipment;
    protected float m_attackDrawPercentage;
    protected float m_time;
    protected bool m_attackDone;
    protected bool m_wasTriggered;

    public Attack Clone()
    {
        return (Attack)MemberwiseClone();
    }

    public bool Start(Humanoid character, Rigidbody body, ZSyncAnimation zanim, CharacterAnimEvent animEvent, VisEquipment visEquipment, ItemDrop.ItemData weapon, Attack previousAttack, float timeSinceLastAttack, float attackDrawPercentage)
    {
        if (character == null || weapon == null)
        {
            return false;
        }
        m_character = character;
        m_body = body;
        m_zanim = zanim;
        m_animEvent = animEvent;
        m_visEquipment = visEquipment;
        m_weapon = weapon;
        m_attackDrawPercentage = attackDrawPercentage;
        m_time = 0f;
        m_attackDone = false;
        m_wasTriggered = false;
        float stamina = GetAttackStamina();
        if (stamina > 0f && !character.HaveStamina(stamina + 0.1f))
        {
            return false;
        }
        float eitr = GetAttackEitr();
        if (!character.TryUseEitr(eitr))
        {
            return false;
        }
        float health = GetAttackHealth();
        if (health > 0f && character.GetHealth() <= health)
        {
            return false;
        }
        if (m_requiresReload && !character.IsWeaponLoaded())
        {
            return false;
        }
        if (m_attackType == AttackType.Projectile || m_requiresReload || m_bowDraw)
        {
            ItemDrop.ItemData ammo;
            if (!UseAmmo(out ammo))
            {
                return false;
            }
        }
        if (m_weapon.m_shared.m_useDurability && m_character.IsPlayer())
        {
            m_weapon.m_durability -= m_weapon.m_shared.m_useDurabilityDrain;
        }
        character.UseStamina(stamina);
        character.UseEitr(eitr);
        character.UseHealth(health);
        if (m_startEffect != null)
        {
            m_startEffect.Create(character.transform.position, character.transform.rotation, character.transform);
        }
        // The trigger is always m_attackAnimation itself, because previousAttack and
        // timeSinceLastAttack are ignored. So no combo advances through m_attackChainLevels, as it
        // does in the game.
        if (m_zanim != null && !string.IsNullOrEmpty(m_attackAnimation))
        {
            m_zanim.SetTrigger(m_attackAnimation);
        }
        if (m_requiresReload)
        {
            character.ResetLoadedWeapon();
        }
        return true;
    }

    public float GetAttackStamina()
    {
        if (m_character == null)
        {
            return m_attackStamina;
        }
        float stamina = m_attackStamina;
        float skill = m_character.GetSkillFactor(m_weapon != null ? m_weapon.m_shared.m_skillType : Skills.SkillType.None);
        stamina -= stamina * 0.33f * skill;
        float result = stamina;
        m_character.GetSEMan().ModifyAttackStaminaUsage(stamina, ref result);
        return result;
    }

    public float GetAttackEitr()
    {
        if (m_character == null)
        {
            return m_attackEitr;
        }
        float skill = m_character.GetSkillFactor(m_weapon != null ? m_weapon.m_shared.m_skillType : Skills.SkillType.None);
        return m_attackEitr - m_attackEitr * 0.33f * skill;
    }

    public static float GetAttackEitr(Character character, ItemDrop.ItemData weapon)
    {
        if (weapon == null || weapon.m_shared == null || weapon.m_shared.m_attack == null)
        {
            return 0f;
        }
        float eitr = weapon.m_shared.m_attack.m_attackEitr;
        if (character == null)
        {
            return eitr;
        }
        float skill = character.GetSkillFactor(weapon.m_shared.m_skillType);
        return eitr - eitr * 0.33f * skill;
    }

    public float GetAttackHealth()
    {
        if (m_character == null)
        {
            return m_attackHealth;
        }
        float health = m_attackHealth + m_character.GetHealth() * m_attackHealthPercentage / 100f;
        float skill = m_character.GetSkillFactor(m_weapon != null ? m_weapon.m_shared.m_skillType : Skills.SkillType.None);
        return health - health * 0.33f * skill;
    }

    public float GetLevelDamageFactor()
    {
        if (m_character == null || m_character.IsPlayer())
        {
            return 1f;
        }
        return 1f + Mathf.Max(0, m_character.GetLevel() - 1) * 0.5f;
    }

    private bool UseAmmo(out ItemDrop.ItemData ammoItem)
    {
        m_ammoItem = null;
        ammoItem = null;
        if (m_weapon == null || m_weapon.m_shared == null || string.IsNullOrEmpty(m_weapon.m_shared.m_ammoType))
        {
            return true;
        }
        Inventory inventory = m_character.GetInventory();
        ItemDrop.ItemData ammo = m_character.GetAmmoItem();
        if (ammo != null && (inventory == null || !inventory.ContainsItem(ammo) || ammo.m_shared.m_ammoType != m_weapon.m_shared.m_ammoType))
        {
            ammo = null;
        }
        if (ammo == null && inventory != null)
        {
            foreach (ItemDrop.ItemData candidate in inventory.GetAllItems())
            {
                if (candidate != null && candidate.m_shared != null && candidate.m_shared.m_ammoType == m_weapon.m_shared.m_ammoType
                    && (candidate.m_shared.m_itemType == ItemDrop.ItemData.ItemType.Ammo || candidate.m_shared.m_itemType == ItemDrop.ItemData.ItemType.AmmoNonEquipable || candidate.m_shared.m_itemType == ItemDrop.ItemData.ItemType.Consumable))
                {
                    ammo = candidate;
                    break;
                }
            }
        }
        if (ammo == null)
        {
            m_character.Message(MessageHud.MessageType.Center, "$msg_outof " + m_weapon.m_shared.m_ammoType);
            return false;
        }
        if (ammo.m_shared.m_itemType == ItemDrop.ItemData.ItemType.Consumable)
        {
            bool consumed = m_character.IsPlayer() && ((Player)m_character).ConsumeItem(inventory, ammo);
            if (!consumed)
            {
                return false;
            }
        }
        else if (inventory != null)
        {
            inventory.RemoveItem(ammo, 1);
        }
        m_ammoItem = ammo;
        ammoItem = ammo;
        return true;
    }

    public void Update(float dt)
    {
        m_time += dt;
        OnAttackTrigger();
    }

    public bool IsDone()
    {
        return m_attackDone;
    }

    public void Stop()
    {
        m_attackDone = true;
    }

    public void OnAttackTrigger()
    {
        if (m_wasTriggered || m_character == null)
        {
            return;
        }
        m_wasTriggered = true;
        if (m_triggerEffect != null)
        {
            m_triggerEffect.Create(m_character.transform.position, m_character.transform.rotation, m_character.transform);
        }
        switch (m_attackType)
        {
            case AttackType.Horizontal:
            case AttackType.Vertical:
                DoMeleeAttack(false);
                break;
            case AttackType.Area:
                DoMeleeAttack(true);
                break;
            case AttackType.Projectile:
            case AttackType.TriggerProjectile:
                ProjectileAttackTriggered();
                break;
            default:
                break;
        }
        if (m_spawnOnTrigger != null)
        {
            GameObject go = UnityEngine.Object.Instantiate(m_spawnOnTrigger, m_character.transform.position, m_character.transform.rotation);
            IProjectile projectile = go != null ? go.GetComponent<IProjectile>() : null;
            if (projectile != null)
            {
                projectile.Setup(m_character, m_character.GetLookDir() * m_projectileVel, m_attackHitNoise, null, m_weapon, m_ammoItem);
            }
        }
        m_attackDone = true;
    }

    private HitData BuildHitData()
    {
        HitData hit = new HitData();
        hit.m_toolTier = (short)(m_weapon != null ? m_weapon.m_shared.m_toolTier : 0);
        hit.m_damage = m_weapon != null ? m_weapon.GetDamage() : new HitData.DamageTypes();
        if (m_ammoItem != null)
        {
            hit.m_damage.Add(m_ammoItem.GetDamage());
        }
        hit.m_damage.Modify(m_damageMultiplier * GetLevelDamageFactor());
        hit.m_pushForce = (m_weapon != null ? m_weapon.m_shared.m_attackForce : 0f) * m_forceMultiplier;
        hit.m_backstabBonus = m_weapon != null ? m_weapon.m_shared.m_backstabBonus : 1f;
        hit.m_staggerMultiplier = m_staggerMultiplier;
        hit.m_dodgeable = true;
        hit.m_blockable = true;
        hit.m_skill = m_weapon != null ? m_weapon.m_shared.m_skillType : Skills.SkillType.None;
        hit.m_skillRaiseAmount = m_raiseSkillAmount;
        hit.m_skillLevel = m_character.GetSkillFactor(hit.m_skill) * 100f;
        hit.m_hitType = m_character.IsPlayer() ? HitData.HitType.PlayerHit : HitData.HitType.EnemyHit;
        hit.SetAttacker(m_character);
        m_character.GetSEMan().ModifyAttack(hit.m_skill, ref hit);
        return hit;
    }

    private void DoMeleeAttack(bool area)
    {
        Vector3 origin = m_character.transform.position;
        Vector3 forward = m_character.GetLookDir();
        if (forward.sqrMagnitude < 0.001f)
        {
            forward = m_character.transform.forward;
        }
        bool hitSomething = false;
        // Only living characters within range are struck here. The game's melee attack sweeps
        // physics colliders, so it can also hit objects such as trees and rocks.
        foreach (Character target in new List<Character>(Character.GetAllCharacters()))
        {
            if (target == null || target == m_character || target.IsDead())
            {
                continue;
            }
            Vector3 delta = target.transform.position - origin;
            if (delta.magnitude > m_attackRange + target.GetRadius())
            {
                continue;
            }
            if (!area && delta.sqrMagnitude > 0.0001f && Vector3.Angle(forward, delta) > m_attackAngle * 0.5f)
            {
                continue;
            }
            if (!BaseAI.IsEnemy(m_character, target) && !(target.IsPlayer() && target.IsPVPEnabled()))
            {
                continue;
            }
            HitData hit = BuildHitData();
            hit.m_point = target.GetCenterPoint();
            hit.m_dir = delta.sqrMagnitude > 0.0001f ? delta.normalized : forward;
            target.Damage(hit);
            if (m_hitEffect != null)
            {
                m_hitEffect.Create(hit.m_point, Quaternion.identity);
            }
            hitSomething = true;
        }
        if (hitSomething)
        {
            m_character.AddNoise(m_attackHitNoise);
            m_character.RaiseSkill(m_weapon != null ? m_weapon.m_shared.m_skillType : Skills.SkillType.None, m_raiseSkillAmount);
        }
    }

    private void ProjectileAttackTriggered()
    {
        GameObject prefab = m_attackProjectile;
        if (prefab == null && m_ammoItem != null && m_ammoItem.m_shared.m_attack != null)
        {
            prefab = m_ammoItem.m_shared.m_attack.m_attackProjectile;
        }
        if (prefab == null)
        {
            return;
        }
        Vector3 dir = m_character.GetLookDir();
        if (dir.sqrMagnitude < 0.001f)
        {
            dir = m_character.transform.forward;
        }
        dir = dir.normalized;
        float speed = m_bowDraw ? Mathf.Lerp(m_projectileVelMin, m_projectileVel, m_attackDrawPercentage) : m_projectileVel;
        Vector3 spawnPoint = m_character.GetEyePoint() + dir * 0.5f;
        for (int burst = 0; burst < Mathf.Max(1, m_projectileBursts); burst++)
        {
            for (int i = 0; i < Mathf.Max(1, m_projectiles); i++)
            {
                // Every projectile here flies exactly along dir, and all bursts spawn in this one
                // call. The game turns the shot by m_launchAngle and scatters each projectile by
                // its accuracy settings.
                GameObject go = UnityEngine.Object.Instantiate(prefab, spawnPoint, Quaternion.LookRotation(dir));
                if (go == null)
                {
                    continue;
                }
                HitData hit = BuildHitData();
                hit.m_point = spawnPoint;
                hit.m_dir = dir;
                hit.m_ranged = true;
                IProjectile projectile = go.GetComponent<IProjectile>();
                if (projectile != null)
                {
                    projectile.Setup(m_character, dir * speed, m_attackHitNoise, hit, m_weapon, m_ammoItem);
                }
            }
        }
        m_character.RaiseSkill(m_weapon != null ? m_weapon.m_shared.m_skillType : Skills.SkillType.None, m_raiseSkillAmount);
        if (m_consumeItem)
        {
            ConsumeItem();
        }
    }

    // A thrown or spent weapon leaves the hand: one of a stack, or the item itself.
    private void ConsumeItem()
    {
        if (m_weapon.m_shared.m_maxStackSize > 1 && m_weapon.m_stack > 1)
        {
            m_weapon.m_stack--;
            return;
        }
        m_character.UnequipItem(m_weapon, false);
        m_character.GetInventory().RemoveItem(m_weapon);
    }
}
