// Stand-ins for the game's breakable things: IDestructible, DestructibleType, Destructible, DropOnDestroyed, WearNTear, TreeBase, TreeLog, MineRock, MineRock5 and Pickable: plain, only what src/ calls.
using System;
using UnityEngine;

[Flags]
public enum DestructibleType
{
    None = 0,
    Default = 1,
    Tree = 2
}

public partial interface IDestructible
{

    void Damage(HitData hit);
}

// Shared plain damage rule for static objects: resistances, tool tier, then health.
internal static class StaticDamage
{
    public static float Apply(HitData hit, HitData.DamageModifiers mods, int minToolTier, bool usesChopOrPickaxe)
    {
        // A tool tier below the minimum yields 0 here with no feedback, whereas the game's
        // destructibles show a "too hard" damage text before ignoring the hit.
        if (hit == null || hit.m_toolTier < minToolTier)
        {
            return 0f;
        }
        HitData.DamageModifier significant;
        hit.ApplyResistance(mods, out significant);
        float total = hit.GetTotalDamage();
        if (usesChopOrPickaxe)
        {
            total += hit.m_damage.m_chop + hit.m_damage.m_pickaxe;
        }
        return total;
    }

    // Takes the hit off the object's health; at zero the object breaks with its effect and drops.
    public static void Hit(MonoBehaviour target, HitData hit, ref float currentHealth, float health, HitData.DamageModifiers mods, int minToolTier, EffectList hitEffect, EffectList destroyedEffect, DropTable drops)
    {
        if (currentHealth < 0f)
        {
            currentHealth = health;
        }
        float damage = Apply(hit, mods, minToolTier, true);
        if (damage <= 0f)
        {
            return;
        }
        currentHealth -= damage;
        Transform t = target.transform;
        hitEffect.Create(hit.m_point, Quaternion.identity, t);
        if (currentHealth > 0f)
        {
            return;
        }
        destroyedEffect.Create(t.position, t.rotation, t);
        foreach (GameObject go in drops.GetDropList())
        {
            if (go != null)
            {
                UnityEngine.Object.Instantiate(go, t.position + Vector3.up, Quaternion.identity);
            }
        }
        UnityEngine.Object.Destroy(target.gameObject);
    }
}

public partial class Destructible : MonoBehaviour, IDestructible
{
    public DestructibleType m_destructibleType = DestructibleType.Default;
    public float m_health = 1f;
    public HitData.DamageModifiers m_damages;
    public float m_minDamageTreshold;
    public int m_minToolTier;
    public EffectList m_hitEffect = new EffectList();
    public EffectList m_destroyedEffect = new EffectList();
    public GameObject m_spawnWhenDestroyed;

    protected bool m_destroyed;
    /// <summary>
    /// Health lives only in this field, starting at -1 until the first hit, whereas the game keeps
    /// a destructible's health in its networked object data so all clients share it.
    /// </summary>
    protected float m_currentHealth = -1f;

    public DestructibleType GetDestructibleType()
    {
        return m_destructibleType;
    }

    public void Damage(HitData hit)
    {
        if (m_destroyed)
        {
            return;
        }
        if (m_currentHealth < 0f)
        {
            m_currentHealth = m_health;
        }
        float damage = StaticDamage.Apply(hit, m_damages, m_minToolTier, true);
        if (damage <= m_minDamageTreshold)
        {
            return;
        }
        m_currentHealth -= damage;
        m_hitEffect.Create(hit.m_point, Quaternion.identity, transform);
        if (m_currentHealth <= 0f)
        {
            Destroy(hit);
        }
    }

    private void Destroy(HitData hit)
    {
        m_destroyed = true;
        m_destroyedEffect.Create(transform.position, transform.rotation, transform);
        if (m_spawnWhenDestroyed != null)
        {
            UnityEngine.Object.Instantiate(m_spawnWhenDestroyed, transform.position, transform.rotation);
        }
        DropOnDestroyed drops = GetComponent<DropOnDestroyed>();
        if (drops != null)
        {
            drops.OnDestroyed();
        }
        UnityEngine.Object.Destroy(gameObject);
    }
}

public partial class DropOnDestroyed : MonoBehaviour
{
    public DropTable m_dropWhenDestroyed = new DropTable();

    public void OnDestroyed()
    {
        foreach (GameObject go in m_dropWhenDestroyed.GetDropList())
        {
            if (go != null)
            {
                UnityEngine.Object.Instantiate(go, transform.position + Vector3.up * 0.5f, Quaternion.identity);
            }
        }
    }
}

public partial class WearNTear : MonoBehaviour, IDestructible
{
    public float m_health = 100f;
    public HitData.DamageModifiers m_damages;
    public int m_minToolTier;
    public bool m_noRoofWear = true;
    public bool m_noSupportWear = true;
    public bool m_supports = true;
    public GameObject m_new;
    public GameObject m_worn;
    public GameObject m_broken;
    public EffectList m_destroyedEffect = new EffectList();
    public EffectList m_hitEffect = new EffectList();

    protected float m_currentHealth = -1f;

    public void Damage(HitData hit)
    {
        if (m_currentHealth < 0f)
        {
            m_currentHealth = m_health;
        }
        float damage = StaticDamage.Apply(hit, m_damages, m_minToolTier, false);
        if (damage <= 0f)
        {
            return;
        }
        m_currentHealth -= damage;
        m_hitEffect.Create(hit.m_point, Quaternion.identity, transform);
        if (m_currentHealth <= 0f)
        {
            Remove();
        }
    }

    /// <summary>
    /// blockDrop is ignored and nothing drops, whereas the game's Remove drops the piece's build
    /// resources unless blockDrop is true.
    /// </summary>
    public void Remove(bool blockDrop = false)
    {
        m_destroyedEffect.Create(transform.position, transform.rotation, transform);
        UnityEngine.Object.Destroy(gameObject);
    }
}

public partial class TreeBase : MonoBehaviour, IDestructible
{
    public float m_health = 1f;
    public HitData.DamageModifiers m_damageModifiers;
    public int m_minToolTier;
    public EffectList m_hitEffect = new EffectList();
    public EffectList m_destroyedEffect = new EffectList();
    public GameObject m_stubPrefab;
    public GameObject m_logPrefab;

    protected float m_currentHealth = -1f;

    public void Damage(HitData hit)
    {
        if (m_currentHealth < 0f)
        {
            m_currentHealth = m_health;
        }
        float damage = StaticDamage.Apply(hit, m_damageModifiers, m_minToolTier, true);
        if (damage <= 0f)
        {
            return;
        }
        m_currentHealth -= damage;
        m_hitEffect.Create(hit.m_point, Quaternion.identity, transform);
        if (m_currentHealth <= 0f)
        {
            m_destroyedEffect.Create(transform.position, transform.rotation, transform);
            if (m_stubPrefab != null)
            {
                UnityEngine.Object.Instantiate(m_stubPrefab, transform.position, transform.rotation);
            }
            if (m_logPrefab != null)
            {
                UnityEngine.Object.Instantiate(m_logPrefab, transform.position + Vector3.up, transform.rotation);
            }
            UnityEngine.Object.Destroy(gameObject);
        }
    }
}

public partial class TreeLog : MonoBehaviour, IDestructible
{
    public float m_health = 60f;
    public HitData.DamageModifiers m_damages;
    public int m_minToolTier;
    public EffectList m_hitEffect = new EffectList();
    public EffectList m_destroyedEffect = new EffectList();
    public DropTable m_dropWhenDestroyed = new DropTable();

    protected float m_currentHealth = -1f;

    public void Damage(HitData hit)
    {
        StaticDamage.Hit(this, hit, ref m_currentHealth, m_health, m_damages, m_minToolTier, m_hitEffect, m_destroyedEffect, m_dropWhenDestroyed);
    }
}

public partial class MineRock : MonoBehaviour, IDestructible
{
    public float m_health = 2f;
    public HitData.DamageModifiers m_damageModifiers;
    public int m_minToolTier;
    public EffectList m_hitEffect = new EffectList();
    public EffectList m_destroyedEffect = new EffectList();
    public DropTable m_dropItems = new DropTable();

    protected float m_currentHealth = -1f;

    public void Damage(HitData hit)
    {
        StaticDamage.Hit(this, hit, ref m_currentHealth, m_health, m_damageModifiers, m_minToolTier, m_hitEffect, m_destroyedEffect, m_dropItems);
    }
}

public partial class MineRock5 : MonoBehaviour, IDestructible
{
    public float m_health = 2f;
    public HitData.DamageModifiers m_damageModifiers;
    public int m_minToolTier;
    public EffectList m_hitEffect = new EffectList();
    public EffectList m_destroyedEffect = new EffectList();
    public DropTable m_dropItems = new DropTable();

    /// <summary>
    /// A single health pool for the whole rock, whereas the game's MineRock5 splits the rock into
    /// hit areas, each with its own health, breaking off piece by piece.
    /// </summary>
    protected float m_currentHealth = -1f;

    public void Damage(HitData hit)
    {
        StaticDamage.Hit(this, hit, ref m_currentHealth, m_health, m_damageModifiers, m_minToolTier, m_hitEffect, m_destroyedEffect, m_dropItems);
    }
}

public partial class Pickable : MonoBehaviour
{
    public GameObject m_itemPrefab;
    public int m_amount = 1;
    public bool m_picked;

    /// <summary>
    /// Each call on an unpicked object spawns m_amount copies at once; nothing ever clears
    /// m_picked, whereas the game's Pickable regrows after its respawn time.
    /// </summary>
    public bool Interact(Humanoid character, bool repeat, bool alt)
    {
        if (m_picked)
        {
            return false;
        }
        m_picked = true;
        if (m_itemPrefab != null)
        {
            for (int i = 0; i < m_amount; i++)
            {
                UnityEngine.Object.Instantiate(m_itemPrefab, transform.position + Vector3.up * 0.2f, Quaternion.identity);
            }
        }
        return true;
    }
}
