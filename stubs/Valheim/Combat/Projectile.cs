// Stand-ins for the game's projectile family: IProjectile, Projectile (flies and hits), Aoe (area hit) and SpawnAbility (spawns things): plain, only what src/ calls.
// No physics: a projectile moves by its velocity each fixed step and hits the first character it comes near.
using System.Collections.Generic;
using UnityEngine;

public partial interface IProjectile
{
    void Setup(Character owner, Vector3 velocity, float hitNoise, HitData hitData, ItemDrop.ItemData item, ItemDrop.ItemData ammo);
}

public partial class Projectile : MonoBehaviour, IProjectile
{
    public HitData.DamageTypes m_damage;
    public float m_aoe;
    public bool m_dodgeable;
    public bool m_blockable;
    public float m_attackForce;
    public float m_backstabBonus = 4f;
    public string m_statusEffect = "";
    public float m_healthReturn;
    public float m_ttl = 4f;
    public float m_gravity;
    public float m_rayRadius;
    public float m_hitNoise = 50f;
    public bool m_respawnItemOnHit;
    public bool m_spawnOnTtl;
    public GameObject m_spawnOnHit;
    public float m_spawnOnHitChance = 1f;
    public int m_spawnCount = 1;
    public EffectList m_hitEffects = new EffectList();
    public EffectList m_hitWaterEffects = new EffectList();
    public Skills.SkillType m_skill;
    public float m_raiseSkillAmount = 1f;

    protected ZNetView m_nview;
    protected Vector3 m_vel = Vector3.zero;
    protected Character m_owner;
    protected ItemDrop.ItemData m_weapon;
    protected ItemDrop.ItemData m_ammo;
    protected ItemDrop.ItemData m_spawnItem;
    protected HitData m_originalHitData;
    protected bool m_didHit;
    protected float m_time;
    private Character m_pendingTarget;

    protected virtual void Awake()
    {
        m_nview = GetComponent<ZNetView>();
    }

    public virtual void Setup(Character owner, Vector3 velocity, float hitNoise, HitData hitData, ItemDrop.ItemData item, ItemDrop.ItemData ammo)
    {
        m_owner = owner;
        m_vel = velocity;
        m_ammo = ammo;
        m_weapon = item;
        if (hitNoise >= 0f)
        {
            m_hitNoise = hitNoise;
        }
        if (hitData != null)
        {
            m_originalHitData = hitData;
            m_damage = hitData.m_damage;
            m_blockable = hitData.m_blockable;
            m_dodgeable = hitData.m_dodgeable;
            m_attackForce = hitData.m_pushForce;
            m_backstabBonus = hitData.m_backstabBonus;
            m_healthReturn = hitData.m_healthReturn;
            m_skill = hitData.m_skill;
            m_raiseSkillAmount = hitData.m_skillRaiseAmount;
        }
        if (m_respawnItemOnHit)
        {
            m_spawnItem = item;
        }
        if (velocity.sqrMagnitude > 0.0001f)
        {
            transform.rotation = Quaternion.LookRotation(velocity);
        }
    }

    /// <summary>
    /// Awake caches m_nview, but this step never checks it and always runs the flight and hit code
    /// on the local instance. In the game, the projectile's FixedUpdate returns early unless its
    /// network view is valid and owned, so only the owning client moves it and applies hits.
    /// </summary>
    protected virtual void FixedUpdate()
    {
        if (m_didHit)
        {
            return;
        }
        float dt = Time.fixedDeltaTime > 0f ? Time.fixedDeltaTime : Time.deltaTime;
        m_time += dt;
        if (m_time > m_ttl)
        {
            if (m_spawnOnTtl)
            {
                SpawnOnHit(null, null, -m_vel.normalized);
            }
            UnityEngine.Object.Destroy(gameObject);
            return;
        }
        Vector3 start = transform.position;
        m_vel += Vector3.down * m_gravity * dt;
        Vector3 end = start + m_vel * dt;
        transform.position = end;
        Character target = FindTargetNear(start, end);
        if (target != null)
        {
            m_pendingTarget = target;
            Collider collider = target.GetComponent<Collider>();
            OnHit(collider, target.GetCenterPoint(), false, -m_vel.normalized);
            m_pendingTarget = null;
        }
    }

    private Character FindTargetNear(Vector3 start, Vector3 end)
    {
        Vector3 seg = end - start;
        float len = seg.magnitude;
        foreach (Character c in Character.GetAllCharacters())
        {
            if (c == null || c == m_owner || c.IsDead())
            {
                continue;
            }
            Vector3 center = c.GetCenterPoint();
            float t = len > 0.0001f ? Mathf.Clamp01(Vector3.Dot(center - start, seg) / (len * len)) : 0f;
            Vector3 closest = start + seg * t;
            if (Vector3.Distance(closest, center) <= c.GetRadius() + m_rayRadius + 0.5f)
            {
                return c;
            }
        }
        return null;
    }

    public static GameObject FindHitObject(Collider collider)
    {
        if (collider == null)
        {
            return null;
        }
        IDestructible destructible = collider.gameObject.GetComponentInParent<IDestructible>();
        if (destructible is Component component && component != null)
        {
            return component.gameObject;
        }
        return collider.gameObject;
    }

    private void OnHit(Collider collider, Vector3 hitPoint, bool water, Vector3 normal)
    {
        if (m_didHit)
        {
            return;
        }
        GameObject go = collider != null ? FindHitObject(collider) : (m_pendingTarget != null ? m_pendingTarget.gameObject : null);
        m_didHit = true;
        transform.position = hitPoint;
        if (water)
        {
            m_hitWaterEffects.Create(hitPoint, Quaternion.identity);
        }
        else
        {
            m_hitEffects.Create(hitPoint, Quaternion.identity);
        }
        if (go != null && !water)
        {
            IDestructible destructible = go.GetComponent<IDestructible>();
            if (destructible == null && m_pendingTarget != null)
            {
                destructible = m_pendingTarget;
            }
            if (destructible != null)
            {
                Character character = destructible as Character;
                bool canHit = character == null || m_owner == null || BaseAI.IsEnemy(m_owner, character) || (character.IsPlayer() && character.IsPVPEnabled());
                if (canHit)
                {
                    HitData hit = new HitData();
                    hit.m_hitCollider = collider;
                    hit.m_damage = m_damage;
                    hit.m_pushForce = m_attackForce;
                    hit.m_backstabBonus = m_backstabBonus;
                    hit.m_healthReturn = m_healthReturn;
                    hit.m_point = hitPoint;
                    hit.m_dir = m_vel.sqrMagnitude > 0.0001f ? m_vel.normalized : transform.forward;
                    hit.m_dodgeable = m_dodgeable;
                    hit.m_blockable = m_blockable;
                    hit.m_ranged = true;
                    hit.m_skill = m_skill;
                    hit.m_skillRaiseAmount = m_raiseSkillAmount;
                    hit.m_hitType = m_owner != null && m_owner.IsPlayer() ? HitData.HitType.PlayerHit : HitData.HitType.EnemyHit;
                    hit.SetAttacker(m_owner);
                    if (!string.IsNullOrEmpty(m_statusEffect))
                    {
                        hit.m_statusEffectHash = m_statusEffect.GetStableHashCode();
                    }
                    destructible.Damage(hit);
                    if (m_owner != null && character != null)
                    {
                        m_owner.RaiseSkill(m_skill, m_raiseSkillAmount);
                    }
                }
            }
        }
        if (m_spawnOnHit != null && (m_spawnOnHitChance >= 1f || Random.value < m_spawnOnHitChance))
        {
            SpawnOnHit(go, collider, normal);
        }
        if (m_spawnItem != null)
        {
            ItemDrop.DropItem(m_spawnItem, 0, hitPoint, transform.rotation);
        }
        UnityEngine.Object.Destroy(gameObject);
    }

    private void SpawnOnHit(GameObject go, Collider collider, Vector3 normal)
    {
        if (m_spawnOnHit == null)
        {
            return;
        }
        for (int i = 0; i < Mathf.Max(1, m_spawnCount); i++)
        {
            GameObject spawned = UnityEngine.Object.Instantiate(m_spawnOnHit, transform.position, transform.rotation);
            if (spawned == null)
            {
                continue;
            }
            IProjectile projectile = spawned.GetComponent<IProjectile>();
            if (projectile != null)
            {
                projectile.Setup(m_owner, m_vel, m_hitNoise, m_originalHitData, m_weapon, m_ammo);
            }
        }
    }
}

public partial class Aoe : MonoBehaviour, IProjectile
{
    public HitData.DamageTypes m_damage;
    public float m_radius = 4f;
    public float m_ttl = 4f;
    public float m_hitInterval = 1f;
    public bool m_hitOwner;
    public bool m_hitSame;
    public bool m_hitFriendly = true;
    public bool m_hitEnemy = true;
    public bool m_dodgeable;
    public bool m_blockable;
    public float m_attackForce;
    public float m_backstabBonus = 4f;
    public string m_statusEffect = "";
    public Skills.SkillType m_skill;
    public int m_toolTier;
    public EffectList m_hitEffects = new EffectList();

    protected Character m_owner;
    protected ItemDrop.ItemData m_itemData;
    protected ItemDrop.ItemData m_ammo;
    protected HitData m_hitData;
    protected float m_time;
    protected float m_hitTimer;
    private readonly List<GameObject> m_hitList = new List<GameObject>();

    public virtual void Setup(Character owner, Vector3 velocity, float hitNoise, HitData hitData, ItemDrop.ItemData item, ItemDrop.ItemData ammo)
    {
        m_owner = owner;
        m_itemData = item;
        m_ammo = ammo;
        m_hitData = hitData;
        if (hitData != null)
        {
            m_damage = hitData.m_damage;
            m_skill = hitData.m_skill;
            m_attackForce = hitData.m_pushForce;
        }
    }

    protected virtual void FixedUpdate()
    {
        float dt = Time.fixedDeltaTime > 0f ? Time.fixedDeltaTime : Time.deltaTime;
        m_time += dt;
        m_hitTimer -= dt;
        if (m_hitTimer <= 0f)
        {
            m_hitTimer = m_hitInterval;
            if (!m_hitSame)
            {
                CheckHits();
            }
            else
            {
                m_hitList.Clear();
                CheckHits();
            }
        }
        if (m_ttl > 0f && m_time > m_ttl)
        {
            UnityEngine.Object.Destroy(gameObject);
        }
    }

    /// <summary>
    /// Only characters are tested here, by the distance between their transform and this object.
    /// The game's Aoe overlaps a sphere against colliders instead, so destructibles such as trees,
    /// rocks and built pieces can be hit too; m_toolTier only matters for those.
    /// </summary>
    private void CheckHits()
    {
        foreach (Character c in new List<Character>(Character.GetAllCharacters()))
        {
            if (c == null || c.IsDead() || m_hitList.Contains(c.gameObject))
            {
                continue;
            }
            if (c == m_owner && !m_hitOwner)
            {
                continue;
            }
            if (Vector3.Distance(c.transform.position, transform.position) > m_radius)
            {
                continue;
            }
            if (m_owner != null && c != m_owner)
            {
                bool enemy = BaseAI.IsEnemy(m_owner, c);
                if ((enemy && !m_hitEnemy) || (!enemy && !m_hitFriendly))
                {
                    continue;
                }
            }
            m_hitList.Add(c.gameObject);
            HitData hit = new HitData();
            hit.m_damage = m_damage;
            hit.m_point = c.GetCenterPoint();
            hit.m_dir = (c.transform.position - transform.position).normalized;
            hit.m_pushForce = m_attackForce;
            hit.m_backstabBonus = m_backstabBonus;
            hit.m_dodgeable = m_dodgeable;
            hit.m_blockable = m_blockable;
            hit.m_skill = m_skill;
            hit.m_toolTier = (short)m_toolTier;
            if (!string.IsNullOrEmpty(m_statusEffect))
            {
                hit.m_statusEffectHash = m_statusEffect.GetStableHashCode();
            }
            hit.SetAttacker(m_owner);
            c.Damage(hit);
            m_hitEffects.Create(hit.m_point, Quaternion.identity);
        }
    }
}

public partial class SpawnAbility : MonoBehaviour, IProjectile
{
    public GameObject[] m_spawnPrefab = new GameObject[0];
    public int m_minToSpawn = 1;
    public int m_maxToSpawn = 1;
    public int m_maxSpawned = 3;
    public float m_spawnRadius = 3f;
    public float m_projectileVelocity = 10f;
    public EffectList m_spawnEffects = new EffectList();

    protected Character m_owner;
    protected ItemDrop.ItemData m_weapon;
    protected ItemDrop.ItemData m_ammo;
    protected HitData m_hitData;
    protected Vector3 m_velocity;

    public void Setup(Character owner, Vector3 velocity, float hitNoise, HitData hitData, ItemDrop.ItemData item, ItemDrop.ItemData ammo)
    {
        m_owner = owner;
        m_velocity = velocity;
        m_hitData = hitData;
        m_weapon = item;
        m_ammo = ammo;
        Spawn();
    }

    private void Spawn()
    {
        Vector3 targetPoint = transform.position;
        int count = Random.Range(m_minToSpawn, m_maxToSpawn + 1);
        for (int i = 0; i < count; i++)
        {
            foreach (GameObject prefab in m_spawnPrefab)
            {
                if (prefab == null)
                {
                    continue;
                }
                Vector3 offset = m_spawnRadius > 0f ? Random.insideUnitSphere * m_spawnRadius : Vector3.zero;
                offset.y = 0f;
                GameObject go = UnityEngine.Object.Instantiate(prefab, targetPoint + offset, Quaternion.identity);
                if (go == null)
                {
                    continue;
                }
                Projectile projectile = go.GetComponent<Projectile>();
                if (projectile != null)
                {
                    SetupProjectile(projectile, targetPoint);
                }
                Aoe aoe = go.GetComponent<Aoe>();
                if (aoe != null)
                {
                    aoe.Setup(m_owner, m_velocity, -1f, m_hitData, m_weapon, m_ammo);
                }
                Character character = go.GetComponent<Character>();
                if (character != null)
                {
                    SetupAoe(character, targetPoint);
                }
                m_spawnEffects.Create(go.transform.position, Quaternion.identity);
            }
        }
        UnityEngine.Object.Destroy(gameObject);
    }

    private void SetupProjectile(Projectile projectile, Vector3 targetPoint)
    {
        Vector3 dir = targetPoint - projectile.transform.position;
        dir = dir.sqrMagnitude > 0.0001f ? dir.normalized : Vector3.down;
        projectile.Setup(m_owner, dir * m_projectileVelocity, -1f, m_hitData, m_weapon, m_ammo);
    }

    // Sets up a spawned creature as the owner's: same faction, tamed when the owner is a player.
    private void SetupAoe(Character owner, Vector3 targetPoint)
    {
        if (owner == null || m_owner == null)
        {
            return;
        }
        if (m_owner.IsPlayer())
        {
            owner.SetTamed(true);
            owner.m_faction = Character.Faction.PlayerSpawned;
        }
        else
        {
            owner.m_faction = m_owner.GetFaction();
        }
    }
}
