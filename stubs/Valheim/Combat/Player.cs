// Stand-ins for the game's Player (the local human-controlled character) and PlayerController (its input):
// plain, only what src/ calls. Max health/stamina/eitr come from base values plus foods; Update runs every
// frame; the fixed step takes the attack input, the stamina of running and sneaking, and stealth.
using System;
using System.Collections.Generic;
using UnityEngine;

public partial class Player : Humanoid
{
    [Serializable]
    public partial class Food
    {
        public string m_name = "";
        public ItemDrop.ItemData m_item;
        public float m_time;
        public float m_health;
        public float m_stamina;
        public float m_eitr;

        public bool CanEatAgain()
        {
            return m_item == null || m_time < m_item.m_shared.m_foodBurnTime / 2f;
        }
    }

    public partial class MinorActionData
    {
        public enum ActionType
        {
            Equip,
            Unequip,
            Reload
        }

        public ActionType m_type;
        public ItemDrop.ItemData m_item;
        public string m_progressText = "";
        public float m_time;
        public float m_duration;
        public string m_animation = "";
    }

    public static Player m_localPlayer;
    public static readonly List<Player> s_players = new List<Player>();

    public float m_baseHP = 25f;
    public float m_baseStamina = 75f;
    public float m_staminaRegen = 6f;
    public float m_staminaRegenDelay = 1f;
    public float m_eitrRegen = 2f;
    public float m_eitrRegenDelay = 1f;
    public float m_dodgeStaminaUsage = 10f;
    public float m_runStaminaDrain = 10f;
    public float m_sneakStaminaDrain = 5f;
    public float m_maxCarryWeight = 300f;
    public float m_guardianPowerCooldown;
    public StatusEffect m_guardianSE;
    public int m_maxFoods = 3;

    protected Skills m_skills;
    protected readonly List<Food> m_foods = new List<Food>();
    protected readonly List<MinorActionData> m_actionQueue = new List<MinorActionData>();
    protected readonly HashSet<string> m_trophies = new HashSet<string>();
    protected readonly HashSet<string> m_knownMaterial = new HashSet<string>();
    protected readonly HashSet<string> m_knownRecipes = new HashSet<string>();
    public Dictionary<string, string> m_customData = new Dictionary<string, string>();
    protected string m_playerName = "Stranger";
    protected long m_playerID = 1L;
    protected float m_maxStamina = 75f;
    protected float m_maxEitr;
    protected float m_staminaRegenTimer;
    protected float m_eitrRegenTimer;
    protected float m_healthRegenTimer;
    protected bool m_attack;
    protected bool m_attackHold;
    protected bool m_secondaryAttack;
    protected bool m_secondaryAttackHold;
    protected ItemDrop.ItemData m_weaponLoaded;
    protected float m_stealthFactor = 1f;
    protected float m_stealthFactorTarget = 1f;
    protected float m_stealthFactorUpdateTimer;
    protected bool m_blockHold;
    protected bool m_godMode;
    protected bool m_ghostMode;
    protected bool m_pvp;
    protected bool m_inDodge;
    protected float m_dodgeTimer;
    protected Vector3 m_dodgeDir;
    protected bool m_noPlacementCost;
    protected CraftingStation m_currentStation;

    protected override void Awake()
    {
        base.Awake();
        if (!s_players.Contains(this))
        {
            s_players.Add(this);
        }
        m_faction = Faction.Players;
        m_skills = GetComponent<Skills>();
        if (m_skills == null)
        {
            m_skills = gameObject.AddComponent<Skills>();
        }
        m_skills.m_player = this;
        m_inventory.m_onChanged += OnInventoryChanged;
        float hp;
        float stamina;
        float eitr;
        GetTotalFoodValue(out hp, out stamina, out eitr);
        SetMaxHealth(hp);
        m_currentHealth = hp;
        m_maxStamina = stamina;
        m_currentStamina = stamina;
        m_maxEitr = eitr;
        m_currentEitr = eitr;
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        s_players.Remove(this);
        if (m_localPlayer == this)
        {
            m_localPlayer = null;
        }
    }

    public void SetLocalPlayer()
    {
        m_localPlayer = this;
    }

    public virtual void OnSpawned(bool spawnValkyrie = false)
    {
        // Only the local player is set here and spawnValkyrie is ignored. In the game, a true
        // value starts the player's arrival carried by a Valkyrie, with its intro.
        m_localPlayer = this;
    }

    public static List<Player> GetAllPlayers()
    {
        s_players.RemoveAll(p => p == null);
        return s_players;
    }

    public static void GetPlayersInRange(Vector3 point, float range, List<Player> players)
    {
        foreach (Player p in GetAllPlayers())
        {
            if (Vector3.Distance(p.transform.position, point) < range)
            {
                players.Add(p);
            }
        }
    }

    public static Player GetClosestPlayer(Vector3 point, float maxRange)
    {
        Player best = null;
        float bestDist = float.MaxValue;
        foreach (Player p in GetAllPlayers())
        {
            float d = Vector3.Distance(p.transform.position, point);
            if (d < bestDist && d < maxRange)
            {
                bestDist = d;
                best = p;
            }
        }
        return best;
    }

    public override bool IsPlayer()
    {
        return true;
    }

    public string GetPlayerName()
    {
        return m_playerName;
    }

    public long GetPlayerID()
    {
        return m_playerID;
    }

    public override string GetHoverName()
    {
        return m_playerName;
    }

    public override float GetSkillFactor(Skills.SkillType skill)
    {
        return m_skills != null ? m_skills.GetSkillFactor(skill) : 0f;
    }

    public override void RaiseSkill(Skills.SkillType skill, float value = 1f)
    {
        if (m_skills != null)
        {
            m_skills.RaiseSkill(skill, value);
        }
    }

    public override void Message(MessageHud.MessageType type, string msg, int amount = 0, Sprite icon = null, bool logOnly = false)
    {
        if (MessageHud.instance != null && this == m_localPlayer)
        {
            MessageHud.instance.ShowMessage(type, msg, amount, icon);
        }
        else
        {
            // This stub prints to the console when the message is for a player other than the
            // local one or when there is no HUD. The game sends a message meant for another player
            // to that player's own client instead.
            System.Console.WriteLine(msg);
        }
    }

    // Frame update

    protected override void Update()
    {
        base.Update();
        float dt = Time.deltaTime;
        if (m_dead)
        {
            return;
        }
        UpdateFood(dt, false);
        UpdateStats(dt);
        UpdateActionQueue(dt);
        if (m_guardianPowerCooldown > 0f)
        {
            m_guardianPowerCooldown = Mathf.Max(0f, m_guardianPowerCooldown - dt);
        }
        if (m_inDodge)
        {
            m_dodgeTimer -= dt;
            if (m_dodgeTimer <= 0f)
            {
                m_inDodge = false;
            }
        }
    }

    public override void CustomFixedUpdate(float dt)
    {
        // The roll: about 3 m along the dodge direction over its half second.
        if (m_inDodge)
        {
            AddRootMotion(m_dodgeDir * 6f);
        }
        base.CustomFixedUpdate(dt);
        if (m_dead)
        {
            return;
        }
        PlayerAttackInput(dt);
        UpdateMovementStamina(dt);
        UpdateStealth(dt);
    }

    // As the game's: a drawn weapon fires when its button is let go; others attack while it is pressed.
    private void PlayerAttackInput(float dt)
    {
        ItemDrop.ItemData weapon = GetCurrentWeapon();
        UpdateWeaponLoading(weapon);
        if (weapon != null && weapon.m_shared.m_attack != null && weapon.m_shared.m_attack.m_bowDraw)
        {
            UpdateAttackBowDraw(weapon, dt);
            return;
        }
        if (m_attack || m_attackHold)
        {
            StartAttack(null, false);
        }
        if (m_secondaryAttack || m_secondaryAttackHold)
        {
            StartAttack(null, true);
        }
    }

    // A weapon that needs reloading reloads on its own while it is in hand and not loaded.
    private void UpdateWeaponLoading(ItemDrop.ItemData weapon)
    {
        if (weapon == null || weapon.m_shared.m_attack == null || !weapon.m_shared.m_attack.m_requiresReload || IsWeaponLoaded() || InAttack())
        {
            return;
        }
        if (!m_actionQueue.Exists(a => a.m_type == MinorActionData.ActionType.Reload))
        {
            QueueReloadAction();
        }
    }

    public override bool IsWeaponLoaded()
    {
        return m_weaponLoaded != null && m_weaponLoaded == GetCurrentWeapon();
    }

    public override void ResetLoadedWeapon()
    {
        m_weaponLoaded = null;
    }

    private void UpdateMovementStamina(float dt)
    {
        if (m_moveDir.magnitude < 0.1f)
        {
            return;
        }
        if (m_run)
        {
            float drain = m_runStaminaDrain;
            m_seman.ModifyRunStaminaDrain(drain, ref drain, m_moveDir);
            if (HaveStamina())
            {
                UseStamina(drain * dt);
            }
            else
            {
                m_run = false;
            }
        }
        else if (IsCrouching())
        {
            float drain = m_sneakStaminaDrain;
            m_seman.ModifySneakStaminaUsage(drain, ref drain);
            UseStamina(drain * dt);
            if (!HaveStamina())
            {
                m_crouchToggled = false;
            }
        }
    }

    // As the game's: twice a second a crouching player's stealth target is set from the sneak skill
    // (the stand-in world is unlit) and its status effects; stealth moves towards it.
    private void UpdateStealth(float dt)
    {
        m_stealthFactorUpdateTimer += dt;
        if (m_stealthFactorUpdateTimer > 0.5f)
        {
            m_stealthFactorUpdateTimer = 0f;
            m_stealthFactorTarget = 1f;
            if (IsCrouching())
            {
                m_stealthFactorTarget = Mathf.Lerp(0.5f, 0.2f, GetSkillFactor(Skills.SkillType.Sneak));
                m_seman.ModifyStealth(m_stealthFactorTarget, ref m_stealthFactorTarget);
                m_stealthFactorTarget = Mathf.Clamp01(m_stealthFactorTarget);
            }
        }
        m_stealthFactor = Mathf.MoveTowards(m_stealthFactor, m_stealthFactorTarget, dt / 4f);
    }

    public float GetStealthFactor()
    {
        return m_stealthFactor;
    }

    public bool IsCrouching()
    {
        return m_crouchToggled;
    }

    private void UpdateStats(float dt)
    {
        m_staminaRegenTimer -= dt;
        if (m_staminaRegenTimer <= 0f && m_currentStamina < m_maxStamina)
        {
            float mult = 1f;
            m_seman.ModifyStaminaRegen(ref mult);
            m_currentStamina = Mathf.Min(m_maxStamina, m_currentStamina + m_staminaRegen * mult * dt);
        }
        m_eitrRegenTimer -= dt;
        if (m_eitrRegenTimer <= 0f && m_currentEitr < m_maxEitr)
        {
            float mult = GetEquipmentEitrRegenModifier() + 1f;
            m_seman.ModifyEitrRegen(ref mult);
            m_currentEitr = Mathf.Min(m_maxEitr, m_currentEitr + m_eitrRegen * mult * dt);
        }
        m_healthRegenTimer += dt;
        if (m_healthRegenTimer >= 10f)
        {
            m_healthRegenTimer = 0f;
            float regen = 0f;
            foreach (Food food in m_foods)
            {
                if (food.m_item != null && food.m_item.m_shared != null)
                {
                    regen += food.m_item.m_shared.m_foodRegen;
                }
            }
            float mult = 1f;
            m_seman.ModifyHealthRegen(ref mult);
            if (regen > 0f)
            {
                Heal(regen * mult, false);
            }
        }
    }

    private void UpdateActionQueue(float dt)
    {
        if (m_actionQueue.Count == 0)
        {
            return;
        }
        MinorActionData action = m_actionQueue[0];
        action.m_time += dt;
        if (action.m_time >= action.m_duration)
        {
            m_actionQueue.RemoveAt(0);
            if (action.m_type == MinorActionData.ActionType.Equip)
            {
                EquipItem(action.m_item);
            }
            else if (action.m_type == MinorActionData.ActionType.Unequip)
            {
                UnequipItem(action.m_item);
            }
            else if (action.m_type == MinorActionData.ActionType.Reload)
            {
                m_weaponLoaded = action.m_item;
            }
        }
    }

    public int GetActionQueueCount()
    {
        return m_actionQueue.Count;
    }

    public bool InMinorAction()
    {
        return m_actionQueue.Count > 0;
    }

    public void QueueReloadAction()
    {
        ItemDrop.ItemData weapon = GetCurrentWeapon();
        if (weapon == null || weapon.m_shared == null || weapon.m_shared.m_attack == null || !weapon.m_shared.m_attack.m_requiresReload)
        {
            return;
        }
        MinorActionData action = new MinorActionData();
        action.m_item = weapon;
        action.m_type = MinorActionData.ActionType.Reload;
        action.m_duration = weapon.m_shared.m_attack.m_reloadTime;
        action.m_progressText = "$hud_reloading " + weapon.m_shared.m_name;
        action.m_animation = weapon.m_shared.m_attack.m_reloadAnimation;
        m_actionQueue.Add(action);
    }

    protected void UpdateAttackBowDraw(ItemDrop.ItemData weapon, float dt)
    {
        if (m_blocking || InMinorAction())
        {
            m_attackDrawTime = -1f;
            return;
        }
        float stamina = weapon.GetDrawStaminaDrain();
        float eitr = weapon.GetDrawEitrDrain();
        bool haveStamina = stamina <= 0f || HaveStamina();
        bool haveEitr = eitr <= 0f || HaveEitr();
        if (m_attackDrawTime < 0f)
        {
            if (!m_attackHold)
            {
                m_attackDrawTime = 0f;
            }
        }
        else if (m_attackHold && haveStamina)
        {
            m_attackDrawTime += dt;
            UseStamina(stamina * dt);
            UseEitr(eitr * dt);
        }
        else if (m_attackDrawTime > 0f)
        {
            if (haveStamina && haveEitr)
            {
                StartAttack(null, false);
            }
            m_attackDrawTime = 0f;
        }
    }

    // Controls

    public bool TakeInput()
    {
        // This stub always returns true, so input is never blocked and the empty-controls branch
        // in PlayerController never runs. In the game, TakeInput turns false while a menu, the
        // inventory, chat, the console or a text box is open.
        return true;
    }

    // The move direction is turned to where the player looks; attacks are taken in the fixed step.
    public void SetControls(Vector3 movedir, bool attack, bool attackHold, bool secondaryAttack, bool secondaryAttackHold, bool block, bool blockHold, bool jump, bool crouch, bool run, bool autoRun, bool dodge = false)
    {
        // The autoRun argument is ignored here. In the game it keeps the player moving forward
        // until it is cancelled.
        Vector3 look = m_lookDir;
        look.y = 0f;
        look.Normalize();
        m_moveDir = movedir.z * look + movedir.x * Vector3.Cross(Vector3.up, look);
        m_attack = attack;
        m_attackHold = attackHold;
        m_secondaryAttack = secondaryAttack;
        m_secondaryAttackHold = secondaryAttackHold;
        m_blockHold = blockHold;
        SetBlocking(blockHold);
        m_run = run;
        if (crouch)
        {
            m_crouchToggled = !m_crouchToggled;
        }
        if (jump)
        {
            Jump();
        }
        if (dodge)
        {
            Dodge(m_moveDir.sqrMagnitude > 0f ? m_moveDir : -look);
        }
    }

    // As the game's: a roll in the given direction, not while rolling or attacking.
    protected void Dodge(Vector3 dodgeDir)
    {
        if (m_inDodge || InAttack())
        {
            return;
        }
        float stamina = m_dodgeStaminaUsage;
        m_seman.ModifyDodgeStaminaUsage(m_dodgeStaminaUsage, ref stamina);
        if (!HaveStamina(stamina))
        {
            return;
        }
        UseStamina(stamina);
        m_inDodge = true;
        m_dodgeTimer = 0.5f;
        m_dodgeDir = dodgeDir.normalized;
    }

    public override bool InDodge()
    {
        return m_inDodge;
    }

    public override bool IsDodgeInvincible()
    {
        return m_inDodge;
    }

    public override bool InGodMode()
    {
        return m_godMode;
    }

    public override bool InGhostMode()
    {
        return m_ghostMode;
    }

    public override bool IsPVPEnabled()
    {
        return m_pvp;
    }

    public bool TeleportTo(Vector3 pos, Quaternion rot, bool distantTeleport)
    {
        // This stub moves the player at once and always returns true. The game's TeleportTo
        // returns false while a teleport is already under way. Otherwise it moves the player after
        // a short delay, and when distantTeleport is set it first loads the area around the
        // destination.
        transform.position = pos;
        transform.rotation = rot;
        return true;
    }

    public bool InIntro()
    {
        // This stub always returns false. In the game, InIntro is true while the intro sequence
        // plays.
        return false;
    }

    public bool InCutscene()
    {
        return false;
    }

    public bool InInterior()
    {
        return transform.position.y > 3000f;
    }

    public bool NoCostCheat()
    {
        return m_noPlacementCost;
    }

    // Stamina and eitr pools

    public override float GetStamina()
    {
        return m_currentStamina;
    }

    public override float GetMaxStamina()
    {
        return m_maxStamina;
    }

    public void SetMaxStamina(float stamina, bool flashBar = false)
    {
        // The flashBar argument is ignored here. In the game, raising the maximum with flashBar
        // set flashes the stamina bar on the HUD.
        m_maxStamina = stamina;
        m_currentStamina = Mathf.Min(m_currentStamina, stamina);
    }

    public override void UseStamina(float v)
    {
        if (v <= 0f || m_godMode)
        {
            return;
        }
        m_currentStamina = Mathf.Max(0f, m_currentStamina - v);
        m_staminaRegenTimer = m_staminaRegenDelay;
    }

    public override bool HaveStamina(float amount = 0f)
    {
        return m_godMode || m_currentStamina > amount;
    }

    public override void AddStamina(float v)
    {
        m_currentStamina = Mathf.Clamp(m_currentStamina + v, 0f, m_maxStamina);
    }

    public override float GetEitr()
    {
        return m_currentEitr;
    }

    public override float GetMaxEitr()
    {
        return m_maxEitr;
    }

    public void SetMaxEitr(float eitr, bool flashBar = false)
    {
        m_maxEitr = eitr;
        m_currentEitr = Mathf.Min(m_currentEitr, eitr);
    }

    public override void UseEitr(float v)
    {
        if (v <= 0f || m_godMode)
        {
            return;
        }
        base.UseEitr(v);
    }

    protected override void ApplyEitrUse(float eitr)
    {
        m_currentEitr = Mathf.Max(0f, m_currentEitr - eitr);
        m_eitrRegenTimer = m_eitrRegenDelay;
    }

    public override bool HaveEitr(float amount = 0f)
    {
        return m_godMode || m_currentEitr > amount;
    }

    public override void AddEitr(float v)
    {
        m_currentEitr = Mathf.Clamp(m_currentEitr + v, 0f, m_maxEitr);
    }

    // Foods

    public List<Food> GetFoods()
    {
        return m_foods;
    }

    public float GetBaseFoodHP()
    {
        return m_baseHP;
    }

    public void GetTotalFoodValue(out float hp, out float stamina, out float eitr)
    {
        hp = m_baseHP;
        stamina = m_baseStamina;
        eitr = 0f;
        foreach (Food food in m_foods)
        {
            hp += food.m_health;
            stamina += food.m_stamina;
            eitr += food.m_eitr;
        }
    }

    private void UpdateFood(float dt, bool forceUpdate)
    {
        bool changed = forceUpdate;
        for (int i = m_foods.Count - 1; i >= 0; i--)
        {
            Food food = m_foods[i];
            food.m_time -= dt;
            if (food.m_time <= 0f)
            {
                m_foods.RemoveAt(i);
                changed = true;
                continue;
            }
            float burn = food.m_item != null && food.m_item.m_shared != null && food.m_item.m_shared.m_foodBurnTime > 0f ? food.m_item.m_shared.m_foodBurnTime : 1f;
            float factor = Mathf.Clamp01(food.m_time / burn);
            float scale = Mathf.Pow(factor, 0.3f);
            if (food.m_item != null && food.m_item.m_shared != null)
            {
                food.m_health = food.m_item.m_shared.m_food * scale;
                food.m_stamina = food.m_item.m_shared.m_foodStamina * scale;
                food.m_eitr = food.m_item.m_shared.m_foodEitr * scale;
            }
            changed = true;
        }
        if (changed)
        {
            float hp;
            float stamina;
            float eitr;
            GetTotalFoodValue(out hp, out stamina, out eitr);
            SetMaxHealth(hp);
            SetMaxStamina(stamina);
            SetMaxEitr(eitr);
        }
    }

    public bool CanEat(ItemDrop.ItemData item, bool showMessages)
    {
        foreach (Food food in m_foods)
        {
            if (food.m_item != null && food.m_item.m_shared.m_name == item.m_shared.m_name)
            {
                if (food.CanEatAgain())
                {
                    return true;
                }
                if (showMessages)
                {
                    Message(MessageHud.MessageType.Center, "$msg_nomore " + item.m_shared.m_name);
                }
                return false;
            }
        }
        foreach (Food food in m_foods)
        {
            if (food.CanEatAgain())
            {
                return true;
            }
        }
        if (m_foods.Count >= m_maxFoods)
        {
            if (showMessages)
            {
                Message(MessageHud.MessageType.Center, "$msg_isfull");
            }
            return false;
        }
        return true;
    }

    public bool EatFood(ItemDrop.ItemData item)
    {
        if (item == null || item.m_shared == null)
        {
            return false;
        }
        if (!CanEat(item, false))
        {
            return false;
        }
        Food target = null;
        foreach (Food food in m_foods)
        {
            if (food.m_item != null && food.m_item.m_shared.m_name == item.m_shared.m_name)
            {
                target = food;
                break;
            }
        }
        if (target == null)
        {
            if (m_foods.Count >= m_maxFoods)
            {
                Food oldest = null;
                foreach (Food food in m_foods)
                {
                    if (food.CanEatAgain() && (oldest == null || food.m_time < oldest.m_time))
                    {
                        oldest = food;
                    }
                }
                if (oldest == null)
                {
                    return false;
                }
                m_foods.Remove(oldest);
            }
            target = new Food();
            m_foods.Add(target);
        }
        target.m_name = item.m_dropPrefab != null ? item.m_dropPrefab.name : item.m_shared.m_name;
        target.m_item = item;
        target.m_time = item.m_shared.m_foodBurnTime;
        target.m_health = item.m_shared.m_food;
        target.m_stamina = item.m_shared.m_foodStamina;
        target.m_eitr = item.m_shared.m_foodEitr;
        UpdateFood(0f, true);
        Message(MessageHud.MessageType.Center, "$msg_ate " + item.m_shared.m_name);
        return true;
    }

    public bool ConsumeItem(Inventory inventory, ItemDrop.ItemData item, bool checkWorldLevel = false)
    {
        if (item == null || item.m_shared == null)
        {
            return false;
        }
        StatusEffect consumeEffect = item.m_shared.m_consumeStatusEffect;
        if (consumeEffect != null && m_seman.HaveStatusEffect(consumeEffect.NameHash()) && item.m_shared.m_food <= 0f && item.m_shared.m_foodStamina <= 0f && item.m_shared.m_foodEitr <= 0f)
        {
            Message(MessageHud.MessageType.Center, "$msg_cantconsume");
            return false;
        }
        bool isFood = item.m_shared.m_food > 0f || item.m_shared.m_foodStamina > 0f || item.m_shared.m_foodEitr > 0f;
        if (isFood && !CanEat(item, true))
        {
            return false;
        }
        if (consumeEffect != null)
        {
            m_seman.AddStatusEffect(consumeEffect, true);
        }
        if (isFood)
        {
            EatFood(item);
        }
        if (inventory != null)
        {
            inventory.RemoveOneItem(item);
        }
        m_consumeItemEffects.Create(transform.position, Quaternion.identity);
        return true;
    }

    // Equipment modifiers

    private IEnumerable<ItemDrop.ItemData> EquippedItems()
    {
        foreach (ItemDrop.ItemData item in new[] { m_rightItem, m_leftItem, m_chestItem, m_legItem, m_helmetItem, m_shoulderItem, m_utilityItem, m_trinketItem })
        {
            if (item != null && item.m_shared != null)
            {
                yield return item;
            }
        }
    }

    public float GetEquipmentMovementModifier()
    {
        float total = 0f;
        foreach (ItemDrop.ItemData item in EquippedItems())
        {
            total += item.m_shared.m_movementModifier;
        }
        return total;
    }

    public float GetEquipmentEitrRegenModifier()
    {
        float total = 0f;
        foreach (ItemDrop.ItemData item in EquippedItems())
        {
            total += item.m_shared.m_eitrRegenModifier;
        }
        return total;
    }

    public float GetMaxCarryWeight()
    {
        float limit = m_maxCarryWeight;
        m_seman.ModifyMaxCarryWeight(limit, ref limit);
        return limit;
    }

    public override bool IsEncumbered()
    {
        return m_inventory.GetTotalWeight() > GetMaxCarryWeight();
    }

    public override float GetBodyArmor()
    {
        float armor = base.GetBodyArmor();
        m_seman.ModifyArmorMods(ref armor);
        return armor;
    }

    public override void ApplyArmorDamageMods(ref HitData.DamageModifiers mods)
    {
        foreach (ItemDrop.ItemData item in new[] { m_chestItem, m_legItem, m_helmetItem, m_shoulderItem })
        {
            if (item != null && item.m_shared != null)
            {
                mods.Apply(item.m_shared.m_damageModifiers);
            }
        }
    }

    // As the game: a hit taken wears one worn armour piece, picked at random, by its physical and elemental damage.
    protected override void DamageArmorDurability(HitData hit)
    {
        List<ItemDrop.ItemData> worn = new List<ItemDrop.ItemData>();
        foreach (ItemDrop.ItemData item in new[] { m_chestItem, m_legItem, m_helmetItem, m_shoulderItem })
        {
            if (item != null)
            {
                worn.Add(item);
            }
        }
        float damage = hit.m_damage.GetTotalPhysicalDamage() + hit.m_damage.GetTotalElementalDamage();
        if (worn.Count == 0 || damage <= 0f)
        {
            return;
        }
        ItemDrop.ItemData piece = worn[UnityEngine.Random.Range(0, worn.Count)];
        piece.m_durability = Mathf.Max(0f, piece.m_durability - damage);
    }

    public override float GetJogSpeedFactor()
    {
        return 1f + GetEquipmentMovementModifier();
    }

    public override float GetRunSpeedFactor()
    {
        return 1f + GetEquipmentMovementModifier();
    }

    // Guardian power

    public bool ActivateGuardianPower()
    {
        if (m_guardianPowerCooldown > 0f || m_guardianSE == null)
        {
            return false;
        }
        List<Player> players = new List<Player>();
        GetPlayersInRange(transform.position, 10f, players);
        foreach (Player p in players)
        {
            p.GetSEMan().AddStatusEffect(m_guardianSE, true);
        }
        m_guardianPowerCooldown = m_guardianSE.m_cooldown;
        return true;
    }

    // Trophies and known things

    public List<string> GetTrophies()
    {
        return new List<string>(m_trophies);
    }

    public bool IsKnownMaterial(string name)
    {
        return m_knownMaterial.Contains(name);
    }

    // As in the game: what enters the inventory becomes a known material, and each recipe not yet
    // known is checked in discover mode.
    private void OnInventoryChanged()
    {
        foreach (ItemDrop.ItemData item in m_inventory.GetAllItems())
        {
            m_knownMaterial.Add(item.m_shared.m_name);
        }
        if (ObjectDB.instance == null)
        {
            return;
        }
        foreach (Recipe recipe in ObjectDB.instance.m_recipes)
        {
            if (recipe != null && recipe.m_enabled && recipe.m_item != null && !m_knownRecipes.Contains(recipe.m_item.m_itemData.m_shared.m_name) && HaveRequirements(recipe, true, 0))
            {
                m_knownRecipes.Add(recipe.m_item.m_itemData.m_shared.m_name);
            }
        }
    }

    // Requirements

    public bool HaveRequirements(Recipe recipe, bool discover, int qualityLevel, int amount = 1)
    {
        if (recipe == null)
        {
            return false;
        }
        if (m_noPlacementCost)
        {
            return true;
        }
        if (!discover && !RequiredCraftingStation(recipe, qualityLevel))
        {
            return false;
        }
        return HaveRequirementItems(recipe, discover, qualityLevel, amount);
    }

    // At a station of the recipe's kind, of the level the quality needs. An upgrader station
    // (the Forge of Potential) has no levels: its idols decide what it can upgrade.
    private bool RequiredCraftingStation(Recipe recipe, int qualityLevel)
    {
        CraftingStation required = recipe.GetRequiredStation(qualityLevel);
        if (required == null)
        {
            return true;
        }
        if (m_currentStation == null || m_currentStation.m_name != required.m_name)
        {
            return false;
        }
        return m_currentStation.m_upgrader || m_currentStation.GetLevel() >= recipe.GetRequiredStationLevel(qualityLevel);
    }

    public bool HaveRequirementItems(Recipe piece, bool discover, int qualityLevel, int amount = 1)
    {
        if (piece == null || piece.m_resources == null)
        {
            return true;
        }
        foreach (Piece.Requirement req in piece.m_resources)
        {
            if (req == null || req.m_resItem == null)
            {
                continue;
            }
            int need = req.GetAmount(qualityLevel) * amount;
            if (need <= 0)
            {
                continue;
            }
            string name = req.m_resItem.m_itemData.m_shared.m_name;
            if (discover)
            {
                if (!IsKnownMaterial(name) && m_inventory.CountItems(name) <= 0)
                {
                    return false;
                }
            }
            else if (m_inventory.CountItems(name) < need)
            {
                return false;
            }
        }
        return true;
    }

    // Crafting

    public CraftingStation GetCurrentCraftingStation()
    {
        return m_currentStation;
    }

    public void SetCraftingStation(CraftingStation station)
    {
        m_currentStation = station;
    }

    public void ConsumeResources(Piece.Requirement[] requirements, int qualityLevel, int itemQuality = -1, int multiplier = 1)
    {
        if (requirements == null || m_inventory == null)
        {
            return;
        }
        foreach (Piece.Requirement req in requirements)
        {
            if (req == null || req.m_resItem == null)
            {
                continue;
            }
            int amount = req.GetAmount(qualityLevel) * multiplier;
            if (amount > 0)
            {
                m_inventory.RemoveItem(req.m_resItem.m_itemData.m_shared.m_name, amount, itemQuality);
            }
        }
    }

    // A fixed roll in [0, 1) for this player and seed, so the same upgrade gives the same result.
    public float GetItemUpgradeChance(int seed)
    {
        System.Random rng = new System.Random(seed ^ (int)m_playerID);
        return (float)rng.NextDouble();
    }

    // Death

    protected override void OnDied()
    {
        // Death here only clears the foods, runs the skills' death handling, removes the status
        // effects and shows the message. The game's death also leaves a tombstone holding the
        // player's inventory.
        m_foods.Clear();
        if (m_skills != null)
        {
            m_skills.OnDeath();
        }
        m_seman.RemoveAllStatusEffects(true);
        Message(MessageHud.MessageType.Center, "$msg_youdied");
    }
}

// Reads the player's controls each fixed step and hands them to the player, as the game's does.
public partial class PlayerController : MonoBehaviour
{
    private Player m_character;

    protected virtual void Awake()
    {
        m_character = GetComponent<Player>();
    }

    protected virtual void FixedUpdate()
    {
        if (m_character == null || m_character != Player.m_localPlayer)
        {
            return;
        }
        if (!m_character.TakeInput())
        {
            m_character.SetControls(Vector3.zero, false, false, false, false, false, false, false, false, false, false);
            return;
        }
        Vector3 movedir = Vector3.zero;
        movedir.z += (ZInput.GetButton("Forward") ? 1f : 0f) - (ZInput.GetButton("Backward") ? 1f : 0f);
        movedir.x += (ZInput.GetButton("Right") ? 1f : 0f) - (ZInput.GetButton("Left") ? 1f : 0f);
        // As the game's: jump with the block button held dodges instead.
        bool blockHold = ZInput.GetButton("Block");
        bool jump = ZInput.GetButtonDown("Jump");
        m_character.SetControls(movedir.normalized, ZInput.GetButtonDown("Attack"), ZInput.GetButton("Attack"), ZInput.GetButtonDown("SecondaryAttack"), ZInput.GetButton("SecondaryAttack"),
            ZInput.GetButtonDown("Block"), blockHold, jump && !blockHold, ZInput.GetButtonDown("Crouch"), ZInput.GetButton("Run"), false, jump && blockHold);
    }
}
