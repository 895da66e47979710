// Stand-ins for the game's character helpers: CharacterAnimEvent, ZSyncAnimation, VisEquipment, EnemyHud, DamageText and CreatureSpawner: plain, only what src/ calls.
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public partial class CharacterAnimEvent : MonoBehaviour
{
    protected Character m_character;
    protected Animator m_animator;
    protected float m_pauseTimer;

    protected virtual void Awake()
    {
        m_character = GetComponentInParent<Character>();
        m_animator = GetComponent<Animator>();
    }

    public void CustomFixedUpdate(float fixedDeltaTime)
    {
        if (m_character == null || m_animator == null)
        {
            return;
        }
        if (!m_character.InAttack())
        {
            m_animator.speed = 1f;
        }
        if (m_pauseTimer > 0f)
        {
            m_pauseTimer -= fixedDeltaTime;
        }
        // The engine evaluates the animator in the physics step and then calls OnAnimatorMove; the
        // stand-in engine has no animation step, so the character's step does both here.
        m_animator.Update(fixedDeltaTime);
        OnAnimatorMove();
    }

    private void OnAnimatorMove()
    {
        m_character.AddRootMotion(m_animator.velocity);
    }

    public void OnAttackTrigger()
    {
        if (m_character != null)
        {
            m_character.OnAttackTrigger();
        }
    }
}

public partial class ZSyncAnimation : MonoBehaviour
{
    private readonly Dictionary<string, bool> m_bools = new Dictionary<string, bool>();
    private readonly List<string> m_triggers = new List<string>();
    private Animator m_animator;

    protected virtual void Awake()
    {
        m_animator = GetComponentInChildren<Animator>();
    }

    public void SetTrigger(string name)
    {
        m_triggers.Add(name);
        if (m_animator != null)
        {
            m_animator.SetTrigger(name);
        }
    }

    public void SetBool(string name, bool value)
    {
        // Only records the value; the Animator is never told, whereas the game's SetBool sets the
        // animator parameter and syncs it to other clients.
        m_bools[name] = value;
    }
}

public partial class VisEquipment : MonoBehaviour
{
    public SkinnedMeshRenderer m_bodyModel;
}

public partial class EnemyHud : MonoBehaviour
{
    public partial class HudData
    {
        public Character m_character;
        public BaseAI m_ai;
        public GameObject m_gui;
        public TextMeshProUGUI m_name;
    }

    public static EnemyHud instance;

    public float m_maxShowDistance = 10f;

    protected readonly Dictionary<Character, HudData> m_huds = new Dictionary<Character, HudData>();

    protected virtual void Awake()
    {
        instance = this;
    }

    protected virtual void OnDestroy()
    {
        if (instance == this)
        {
            instance = null;
        }
    }

    protected virtual void LateUpdate()
    {
        Player player = Player.m_localPlayer;
        if (player != null)
        {
            foreach (Character c in Character.GetAllCharacters())
            {
                if (c != null && c != player && !c.IsDead() && Vector3.Distance(c.transform.position, player.transform.position) < m_maxShowDistance)
                {
                    ShowHud(c, false);
                }
            }
        }
        UpdateHuds(player, Time.deltaTime);
    }

    public void ShowHud(Character c, bool isHover)
    {
        if (c == null || m_huds.ContainsKey(c))
        {
            return;
        }
        HudData hud = new HudData();
        hud.m_character = c;
        hud.m_ai = c.GetComponent<BaseAI>();
        GameObject gui = new GameObject("EnemyHud_" + c.m_name);
        gui.transform.SetParent(transform);
        hud.m_gui = gui;
        hud.m_name = gui.AddComponent<TextMeshProUGUI>();
        hud.m_name.text = c.GetHoverName();
        m_huds[c] = hud;
    }

    private void UpdateHuds(Player player, float dt)
    {
        List<Character> remove = new List<Character>();
        foreach (KeyValuePair<Character, HudData> pair in m_huds)
        {
            Character c = pair.Key;
            if (c == null || c.IsDead() || player == null || Vector3.Distance(c.transform.position, player.transform.position) > m_maxShowDistance * 1.5f)
            {
                remove.Add(c);
            }
        }
        foreach (Character c in remove)
        {
            HudData hud;
            if (m_huds.TryGetValue(c, out hud) && hud.m_gui != null)
            {
                UnityEngine.Object.Destroy(hud.m_gui);
            }
            m_huds.Remove(c);
        }
    }
}

public partial class DamageText : MonoBehaviour
{
    public enum TextType
    {
        Normal,
        Resistant,
        Weak,
        Immune,
        Heal,
        Bonus = 7
    }

    public static DamageText instance;

    protected virtual void Awake()
    {
        instance = this;
    }

    public void ShowText(HitData.DamageModifier type, Vector3 pos, float dmg, bool player = false)
    {
        TextType textType = TextType.Normal;
        switch (type)
        {
            case HitData.DamageModifier.Resistant:
            case HitData.DamageModifier.VeryResistant:
            case HitData.DamageModifier.SlightlyResistant:
                textType = TextType.Resistant;
                break;
            case HitData.DamageModifier.Weak:
            case HitData.DamageModifier.VeryWeak:
            case HitData.DamageModifier.SlightlyWeak:
                textType = TextType.Weak;
                break;
            case HitData.DamageModifier.Immune:
                textType = TextType.Immune;
                break;
        }
        ShowText(textType, pos, dmg, player);
    }

    public void ShowText(TextType type, Vector3 pos, float dmg, bool player = false)
    {
        ShowText(type, pos, Mathf.RoundToInt(dmg).ToString(), player);
    }

    /// <summary>
    /// Empty body, so no floating text ever appears, whereas the game's DamageText spawns a
    /// floating number or word at pos.
    /// </summary>
    public void ShowText(TextType type, Vector3 pos, string text, bool player = false)
    {
    }
}

public partial class CreatureSpawner : MonoBehaviour
{
    /// <summary>
    /// Only holds settings: nothing here spawns m_creaturePrefab or waits m_respawnTimeMinuts,
    /// whereas the game's spawner creates the creature and respawns it after that delay.
    /// </summary>
    public GameObject m_creaturePrefab;
    public float m_respawnTimeMinuts = 20f;
}

