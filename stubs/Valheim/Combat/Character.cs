// Stand-in for the game's Character (any living creature or player) and WeakSpot: plain, only what src/ calls.
// Damage chain: Damage -> RPC_Damage -> ApplyDamage -> SetHealth / CheckDeath -> OnDeath.
using System;
using System.Collections.Generic;
using UnityEngine;

public partial class Character : MonoBehaviour, IDestructible
{
    public enum Faction
    {
        Players,
        AnimalsVeg,
        ForestMonsters,
        Undead,
        Demon,
        MountainMonsters,
        SeaMonsters,
        PlainsMonsters,
        Boss,
        MistlandsMonsters,
        Dverger,
        PlayerSpawned,
        TrainingDummy
    }

    protected static readonly List<Character> s_characters = new List<Character>();

    public string m_name = "";
    public Faction m_faction = Faction.AnimalsVeg;
    public bool m_boss;
    public string m_defeatSetGlobalKey = "";
    public float m_health = 10f;
    public HitData.DamageModifiers m_damageModifiers;
    public EffectList m_hitEffects = new EffectList();
    public EffectList m_deathEffects = new EffectList();
    public float m_walkSpeed = 1f;
    public float m_speed = 4f;
    public float m_runSpeed = 7f;
    public float m_jumpForce = 10f;
    public float m_jumpStaminaUsage = 10f;
    public float m_staggerDamageFactor;
    public Transform m_eye;
    public Action<float, Character> m_onDamaged;
    public Action m_onDeath;
    public Action<int> m_onLevelSet;

    protected ZNetView m_nview;
    protected SEMan m_seman;
    protected BaseAI m_baseAI;
    protected ZSyncAnimation m_zanim;
    protected Animator m_animator;
    protected Rigidbody m_body;
    protected Collider m_collider;
    protected CharacterAnimEvent m_animEvent;
    protected float m_staggerDamage;
    protected float m_staggerTimer;
    protected HitData m_lastHit;
    protected bool m_dead;
    protected int m_level = 1;
    protected bool m_tamed;
    protected float m_currentHealth = -1f;
    protected float m_maxHealthValue = -1f;
    protected float m_currentEitr;
    protected float m_currentStamina;
    protected Vector3 m_moveDir = Vector3.zero;
    protected Vector3 m_rootMotion = Vector3.zero;
    protected float m_noiseRange;
    protected Vector3 m_lookDir = Vector3.forward;
    protected bool m_run;
    protected bool m_walk;
    protected bool m_crouchToggled;
    protected float m_lastDamageTime = -1000f;

    public static List<Character> GetAllCharacters()
    {
        s_characters.RemoveAll(c => c == null);
        return s_characters;
    }

    protected virtual void Awake()
    {
        if (!s_characters.Contains(this))
        {
            s_characters.Add(this);
        }
        m_nview = GetComponent<ZNetView>();
        m_body = GetComponent<Rigidbody>();
        m_collider = GetComponent<Collider>();
        m_zanim = GetComponent<ZSyncAnimation>();
        m_animator = GetComponentInChildren<Animator>();
        m_animEvent = GetComponentInChildren<CharacterAnimEvent>();
        m_baseAI = GetComponent<BaseAI>();
        m_seman = new SEMan(this, m_nview);
        if (m_maxHealthValue < 0f)
        {
            m_maxHealthValue = m_health;
        }
        if (m_currentHealth < 0f)
        {
            m_currentHealth = m_maxHealthValue;
        }
        if (m_nview != null && m_nview.IsValid())
        {
            m_nview.Register<HitData>("RPC_Damage", RPC_Damage);
        }
    }

    protected virtual void OnDestroy()
    {
        s_characters.Remove(this);
    }

    protected virtual void Update()
    {
    }

    protected virtual void FixedUpdate()
    {
        float dt = Time.fixedDeltaTime > 0f ? Time.fixedDeltaTime : Time.deltaTime;
        CustomFixedUpdate(dt);
    }

    public virtual void CustomFixedUpdate(float dt)
    {
        if (m_dead)
        {
            return;
        }
        m_seman.Update(dt);
        if (m_staggerTimer > 0f)
        {
            m_staggerTimer -= dt;
        }
        if (m_staggerDamage > 0f)
        {
            m_staggerDamage = Mathf.Max(0f, m_staggerDamage - GetMaxHealth() * 0.05f * dt);
        }
        if (m_animEvent != null)
        {
            m_animEvent.CustomFixedUpdate(dt);
        }
        UpdateWalking(dt);
        m_noiseRange = Mathf.Max(0f, m_noiseRange - dt * 4f);
    }

    // As the game's: the move direction at the speed of the gait, or the animation's root motion when
    // that is faster. The stand-in has no physics, so the body is moved here by its velocity.
    private void UpdateWalking(float dt)
    {
        float speed = m_run ? m_runSpeed : (m_walk ? m_walkSpeed : m_speed);
        speed *= m_run ? GetRunSpeedFactor() : GetJogSpeedFactor();
        m_seman.ApplyStatusEffectSpeedMods(ref speed, m_moveDir);
        Vector3 vel = m_moveDir * speed;
        if (m_rootMotion.magnitude > vel.magnitude)
        {
            vel = m_rootMotion;
        }
        m_rootMotion = Vector3.zero;
        if (m_body == null)
        {
            return;
        }
        m_body.velocity = vel;
        transform.position += vel * dt;
    }

    public SEMan GetSEMan()
    {
        return m_seman;
    }

    public BaseAI GetBaseAI()
    {
        return m_baseAI;
    }

    public virtual bool IsPlayer()
    {
        return false;
    }

    public virtual Faction GetFaction()
    {
        return m_faction;
    }

    public virtual string GetHoverName()
    {
        return m_name;
    }

    public virtual string GetHoverText()
    {
        return m_name;
    }

    public bool IsBoss()
    {
        return m_boss;
    }

    public bool IsTamed()
    {
        return m_tamed;
    }

    public void SetTamed(bool tamed)
    {
        m_tamed = tamed;
    }

    public int GetLevel()
    {
        return m_level;
    }

    public virtual void SetLevel(int level)
    {
        if (level < 1)
        {
            return;
        }
        m_level = level;
        SetMaxHealth(m_health * level);
        SetHealth(GetMaxHealth());
        if (m_onLevelSet != null)
        {
            m_onLevelSet(level);
        }
    }

    /// <summary>
    /// This is a fixed one metre above the pivot here, while the game's Character takes the centre
    /// of its collider's bounds.
    /// </summary>
    public Vector3 GetCenterPoint()
    {
        return transform.position + Vector3.up;
    }

    /// <summary>
    /// Fixed two metres above the pivot here; the game's Character derives the top point from its
    /// collider's bounds.
    /// </summary>
    public Vector3 GetTopPoint()
    {
        return transform.position + Vector3.up * 2f;
    }

    public Vector3 GetEyePoint()
    {
        if (m_eye != null)
        {
            return m_eye.position;
        }
        return transform.position + Vector3.up * 1.6f;
    }

    /// <summary>
    /// Always 0.5 here, whatever the body's size; the game's Character returns its collider's
    /// radius.
    /// </summary>
    public float GetRadius()
    {
        return 0.5f;
    }

    public Vector3 GetLookDir()
    {
        return m_lookDir;
    }

    /// <summary>
    /// Never true in this stub, unlike the game, where it depends on the character's depth in
    /// water.
    /// </summary>
    public bool IsSwimming()
    {
        return false;
    }

    public virtual bool IsRunning()
    {
        return m_run;
    }

    public virtual bool InAttack()
    {
        return false;
    }

    public virtual bool IsBlocking()
    {
        return false;
    }

    public virtual bool IsDodgeInvincible()
    {
        return false;
    }

    public virtual bool InDodge()
    {
        return false;
    }

    public virtual bool IsStaggering()
    {
        return m_staggerTimer > 0f;
    }

    public virtual bool InGodMode()
    {
        return false;
    }

    public virtual bool InGhostMode()
    {
        return false;
    }

    public virtual bool IsPVPEnabled()
    {
        return false;
    }

    public virtual bool IsTeleporting()
    {
        return false;
    }

    public virtual bool IsEncumbered()
    {
        return false;
    }

    // Health

    public float GetHealth()
    {
        return m_currentHealth;
    }

    public float GetMaxHealth()
    {
        return m_maxHealthValue;
    }

    public float GetHealthPercentage()
    {
        float max = GetMaxHealth();
        return max > 0f ? GetHealth() / max : 0f;
    }

    public virtual void SetMaxHealth(float health)
    {
        m_maxHealthValue = health;
        if (m_currentHealth > health)
        {
            m_currentHealth = health;
        }
    }

    public void SetHealth(float health)
    {
        if (health < 0f)
        {
            health = 0f;
        }
        float max = GetMaxHealth();
        if (max > 0f && health > max)
        {
            health = max;
        }
        m_currentHealth = health;
    }

    public bool IsDead()
    {
        return m_dead;
    }

    public void Heal(float hp, bool showText = true)
    {
        if (hp <= 0f || m_dead)
        {
            return;
        }
        float before = GetHealth();
        SetHealth(before + hp);
        if (showText && DamageText.instance != null)
        {
            DamageText.instance.ShowText(DamageText.TextType.Heal, GetTopPoint(), GetHealth() - before, IsPlayer());
        }
    }

    public virtual void UseHealth(float hp)
    {
        if (hp <= 0f)
        {
            return;
        }
        SetHealth(Mathf.Max(1f, GetHealth() - hp));
    }

    // Stamina and eitr: plain values; the player keeps the real pools.

    public virtual float GetStamina()
    {
        return m_currentStamina;
    }

    public virtual float GetMaxStamina()
    {
        return 0f;
    }

    public virtual void UseStamina(float stamina)
    {
    }

    public virtual bool HaveStamina(float amount = 0f)
    {
        return true;
    }

    public virtual void AddStamina(float v)
    {
    }

    public virtual float GetEitr()
    {
        return m_currentEitr;
    }

    public virtual float GetMaxEitr()
    {
        return 0f;
    }

    // Player overrides this and calls it back, so a patch here sees every character's eitr use.
    public virtual void UseEitr(float eitr)
    {
        ApplyEitrUse(eitr);
    }

    protected virtual void ApplyEitrUse(float eitr)
    {
    }

    public virtual bool HaveEitr(float amount = 0f)
    {
        return true;
    }

    public bool TryUseEitr(float eitrUse = 0f)
    {
        if (eitrUse <= 0f)
        {
            return true;
        }
        if (!HaveEitr(eitrUse))
        {
            Message(MessageHud.MessageType.Center, "$hud_eitrrequired");
            return false;
        }
        return true;
    }

    public virtual void AddEitr(float v)
    {
    }

    // Speed

    public virtual float GetJogSpeedFactor()
    {
        return 1f;
    }

    public virtual float GetRunSpeedFactor()
    {
        return 1f;
    }

    public void AddRootMotion(Vector3 vel)
    {
        if (InDodge() || InAttack())
        {
            m_rootMotion += vel;
        }
    }

    public virtual void Jump(bool force = false)
    {
        // No ground check is made here, so a jump works in mid-air; the game's Character jumps
        // only when on the ground.
        if (InAttack() || IsEncumbered() || InDodge())
        {
            return;
        }
        if (IsPlayer())
        {
            float stamina = m_jumpStaminaUsage;
            m_seman.ModifyJumpStaminaUsage(stamina, ref stamina);
            if (!HaveStamina(stamina))
            {
                return;
            }
            UseStamina(stamina);
        }
        if (m_body != null)
        {
            Vector3 v = m_body.velocity;
            v.y = m_jumpForce;
            m_body.velocity = v;
        }
    }

    // Noise that creatures hear, fading by 4 m a second; a player's goes through its status effects.
    public void AddNoise(float range)
    {
        if (IsPlayer())
        {
            m_seman.ModifyNoise(range, ref range);
        }
        m_noiseRange = Mathf.Max(m_noiseRange, range);
    }

    public float GetNoiseRange()
    {
        return m_noiseRange;
    }

    // Damage

    public HitData.DamageModifiers GetDamageModifiers(WeakSpot weakspot = null)
    {
        // The weakspot argument is ignored here; in the game a given weak spot's own modifiers
        // stand in for the character's.
        HitData.DamageModifiers mods = m_damageModifiers.Clone();
        ApplyArmorDamageMods(ref mods);
        m_seman.ApplyDamageMods(ref mods);
        return mods;
    }

    public virtual void ApplyArmorDamageMods(ref HitData.DamageModifiers mods)
    {
    }

    public virtual float GetBodyArmor()
    {
        return 0f;
    }

    public void Damage(HitData hit)
    {
        if (hit == null)
        {
            return;
        }
        // This runs the handler directly on the local object; the game's Character sends the hit
        // through its network view's RPC, so it lands on the owner.
        RPC_Damage(0L, hit);
    }

    protected virtual bool BlockAttack(HitData hit, Character attacker)
    {
        return false;
    }

    protected virtual void DamageArmorDurability(HitData hit)
    {
    }

    private void RPC_Damage(long sender, HitData hit)
    {
        if (hit == null || m_dead || GetHealth() <= 0f)
        {
            return;
        }
        if (hit.m_dodgeable && IsDodgeInvincible())
        {
            return;
        }
        if (InGodMode() || InGhostMode())
        {
            return;
        }
        Character attacker = hit.GetAttacker();
        if (attacker != null && attacker.IsPlayer() && IsPlayer() && attacker != this && !IsPVPEnabled() && !hit.m_ignorePVP)
        {
            return;
        }
        if (IsTeleporting())
        {
            return;
        }
        m_lastDamageTime = Time.time;
        if (hit.m_blockable && IsBlocking())
        {
            BlockAttack(hit, attacker);
        }
        m_seman.OnDamaged(hit, attacker);
        if (m_baseAI != null && attacker != null)
        {
            m_baseAI.OnDamaged(hit.GetTotalDamage(), attacker);
        }
        HitData.DamageModifier mod;
        hit.ApplyResistance(GetDamageModifiers(), out mod);
        if (IsPlayer())
        {
            float armor = GetBodyArmor();
            hit.ApplyArmor(armor);
            DamageArmorDurability(hit);
        }
        float staggerBefore = hit.m_damage.GetTotalPhysicalDamage() + hit.m_damage.m_lightning;
        ApplyDamage(hit, true, true, mod);
        if (hit.m_statusEffectHash != 0 && !m_dead)
        {
            m_seman.AddStatusEffect(hit.m_statusEffectHash, true, 0, hit.m_skillLevel);
        }
        AddStaggerDamage(staggerBefore * hit.m_staggerMultiplier, hit.m_dir, hit);
        m_lastHit = hit;
    }

    protected void ApplyDamage(HitData hit, bool showDamageText, bool triggerEffects, HitData.DamageModifier mod = HitData.DamageModifier.Normal)
    {
        if (m_dead || GetHealth() <= 0f)
        {
            return;
        }
        float total = hit.GetTotalDamage();
        if (showDamageText && DamageText.instance != null)
        {
            DamageText.instance.ShowText(mod, hit.m_point, total, IsPlayer() || IsTamed());
        }
        if (total <= 0f)
        {
            return;
        }
        SetHealth(GetHealth() - total);
        if (triggerEffects && m_hitEffects != null)
        {
            m_hitEffects.Create(hit.m_point, Quaternion.identity, transform);
        }
        if (m_onDamaged != null)
        {
            m_onDamaged(total, hit.GetAttacker());
        }
        CheckDeath();
    }

    protected void CheckDeath()
    {
        if (m_dead)
        {
            return;
        }
        if (GetHealth() <= 0f)
        {
            OnDeath();
        }
    }

    protected void OnDeath()
    {
        if (m_dead)
        {
            return;
        }
        m_dead = true;
        if (m_deathEffects != null)
        {
            m_deathEffects.Create(transform.position, transform.rotation, transform);
        }
        CharacterDrop drop = GetComponent<CharacterDrop>();
        if (drop != null)
        {
            drop.OnDeath();
        }
        if (m_onDeath != null)
        {
            m_onDeath();
        }
        OnDied();
    }

    // What each kind of character does once dead: creatures are removed.
    protected virtual void OnDied()
    {
        s_characters.Remove(this);
        if (m_nview != null && m_nview.IsValid())
        {
            m_nview.Destroy();
        }
        else
        {
            UnityEngine.Object.Destroy(gameObject);
        }
    }

    public void AddStaggerDamage(float damage, Vector3 forceDirection, HitData hit = null)
    {
        if (m_staggerDamageFactor <= 0f && !IsPlayer())
        {
            return;
        }
        m_staggerDamage += damage;
        float limit = GetStaggerTreshold();
        if (limit > 0f && m_staggerDamage >= limit)
        {
            m_staggerDamage = 0f;
            Stagger(forceDirection);
        }
    }

    public float GetStaggerTreshold()
    {
        float factor = m_staggerDamageFactor > 0f ? m_staggerDamageFactor : 0.4f;
        return GetMaxHealth() * factor;
    }

    public void Stagger(Vector3 forceDirection)
    {
        m_staggerTimer = 1f;
        if (m_zanim != null)
        {
            m_zanim.SetTrigger("stagger");
        }
    }

    public HitData GetLastHit()
    {
        return m_lastHit;
    }

    public virtual void Message(MessageHud.MessageType type, string msg, int amount = 0, Sprite icon = null, bool logOnly = false)
    {
    }

    public virtual void RaiseSkill(Skills.SkillType skill, float value = 1f)
    {
    }

    public virtual float GetSkillFactor(Skills.SkillType skill)
    {
        return 0f;
    }

    public virtual void OnAttackTrigger()
    {
    }
}

public partial class WeakSpot : MonoBehaviour
{
}
