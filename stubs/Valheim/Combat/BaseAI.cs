// Stand-ins for the game's creature brains: BaseAI (faction rules, alert state), MonsterAI (targets) and StaticTarget: plain, only what src/ calls.
using System.Collections.Generic;
using UnityEngine;

public partial class BaseAI : MonoBehaviour
{
    protected static readonly List<BaseAI> m_instances = new List<BaseAI>();

    public float m_viewRange = 50f;

    protected Character m_character;
    protected ZNetView m_nview;
    protected bool m_alerted;
    protected bool m_huntPlayer;
    protected Vector3 m_patrolPoint = Vector3.zero;
    protected bool m_patrol;
    protected Vector3 m_spawnPoint = Vector3.zero;

    protected virtual void Awake()
    {
        m_instances.Add(this);
        m_character = GetComponent<Character>();
        m_nview = GetComponent<ZNetView>();
        m_spawnPoint = transform.position;
    }

    protected virtual void OnDestroy()
    {
        m_instances.Remove(this);
    }

    public static bool IsEnemy(Character a, Character b)
    {
        if (a == null || b == null || a == b)
        {
            return false;
        }
        Character.Faction fa = a.GetFaction();
        Character.Faction fb = b.GetFaction();
        bool aTamed = a.IsTamed();
        bool bTamed = b.IsTamed();
        if (aTamed || bTamed)
        {
            if (aTamed && bTamed)
            {
                return false;
            }
            if (aTamed && fb == Character.Faction.Players)
            {
                return false;
            }
            if (bTamed && fa == Character.Faction.Players)
            {
                return false;
            }
            return true;
        }
        if (fa == fb)
        {
            return false;
        }
        if (fa == Character.Faction.PlayerSpawned && fb == Character.Faction.Players || fb == Character.Faction.PlayerSpawned && fa == Character.Faction.Players)
        {
            return false;
        }
        if (fa == Character.Faction.Dverger || fb == Character.Faction.Dverger)
        {
            return false;
        }
        if (fa == Character.Faction.AnimalsVeg || fb == Character.Faction.AnimalsVeg)
        {
            return fa == Character.Faction.Players || fb == Character.Faction.Players;
        }
        return true;
    }

    public bool IsEnemy(Character other)
    {
        return IsEnemy(m_character, other);
    }

    public virtual void OnDamaged(float damage, Character attacker)
    {
        Alert();
    }

    public bool IsAlerted()
    {
        return m_alerted;
    }

    public virtual void Alert()
    {
        if (!m_alerted)
        {
            SetAlerted(true);
        }
    }

    protected virtual void SetAlerted(bool alert)
    {
        m_alerted = alert;
    }

    public void SetHuntPlayer(bool hunt)
    {
        m_huntPlayer = hunt;
    }

    public void SetPatrolPoint()
    {
        SetPatrolPoint(transform.position);
    }

    public void SetPatrolPoint(Vector3 point)
    {
        m_patrol = true;
        m_patrolPoint = point;
    }

    public virtual Character GetTargetCreature()
    {
        return null;
    }
}

public partial class MonsterAI : BaseAI
{
    protected Character m_targetCreature;
    protected StaticTarget m_targetStatic;
    protected float m_updateTargetTimer;

    protected virtual void Update()
    {
        float dt = Time.deltaTime;
        if (m_character == null || m_character.IsDead())
        {
            return;
        }
        bool canHearTarget = false;
        bool canSeeTarget = false;
        UpdateTarget(m_character as Humanoid, dt, out canHearTarget, out canSeeTarget);
    }

    private void UpdateTarget(Humanoid humanoid, float dt, out bool canHearTarget, out bool canSeeTarget)
    {
        canHearTarget = false;
        canSeeTarget = false;
        m_updateTargetTimer -= dt;
        if (m_targetCreature != null && (m_targetCreature.IsDead() || !IsEnemy(m_targetCreature)))
        {
            m_targetCreature = null;
        }
        if (m_updateTargetTimer <= 0f)
        {
            m_updateTargetTimer = 2f;
            if (m_targetCreature == null && m_character != null)
            {
                Character best = null;
                float bestDist = m_viewRange;
                foreach (Character c in Character.GetAllCharacters())
                {
                    if (c == null || c == m_character || c.IsDead() || !IsEnemy(c))
                    {
                        continue;
                    }
                    float d = Vector3.Distance(c.transform.position, m_character.transform.position);
                    if (d < bestDist && CanSenseTarget(c, d))
                    {
                        bestDist = d;
                        best = c;
                    }
                }
                if (best != null)
                {
                    SetTarget(best);
                }
            }
        }
        if (m_targetCreature != null)
        {
            // Sight here is distance alone, with nothing blocking it, and hearing simply copies
            // it; the game's MonsterAI tests line of sight against obstacles and checks hearing on
            // its own.
            canSeeTarget = Vector3.Distance(m_targetCreature.transform.position, transform.position) < m_viewRange;
            canHearTarget = canSeeTarget;
        }
    }

    // As the game's: a sneaking player is seen only within the view range cut by its stealth; any
    // character is heard within the range of the noise it makes.
    private bool CanSenseTarget(Character target, float distance)
    {
        Player player = target as Player;
        float viewRange = player != null ? m_viewRange * player.GetStealthFactor() : m_viewRange;
        return distance < viewRange || distance < target.GetNoiseRange();
    }

    public override Character GetTargetCreature()
    {
        return m_targetCreature;
    }

    public void SetTarget(Character attacker)
    {
        if (attacker != null && attacker != m_character)
        {
            m_targetCreature = attacker;
            m_targetStatic = null;
            Alert();
        }
    }

    public override void OnDamaged(float damage, Character attacker)
    {
        base.OnDamaged(damage, attacker);
        if (attacker != null && m_targetCreature == null && IsEnemy(attacker))
        {
            SetTarget(attacker);
        }
    }
}

public partial class StaticTarget : MonoBehaviour
{
}
