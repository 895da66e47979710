// Stand-in for the game's Humanoid (a character that carries an inventory, equipment and attacks): plain, only what src/ calls.
using System.Collections.Generic;
using UnityEngine;

public partial class Humanoid : Character
{
    public ItemDrop.ItemData m_unarmedWeapon;
    public EffectList m_consumeItemEffects = new EffectList();
    public EffectList m_perfectBlockEffect = new EffectList();

    protected Inventory m_inventory;
    protected VisEquipment m_visEquipment;
    protected Attack m_currentAttack;
    protected bool m_currentAttackIsSecondary;
    protected Attack m_previousAttack;
    protected float m_timeSinceLastAttack = 1000f;
    protected float m_attackDrawTime;
    protected float m_blockTimer = 9999f;
    protected bool m_blocking;
    protected ItemDrop.ItemData m_rightItem;
    protected ItemDrop.ItemData m_leftItem;
    protected ItemDrop.ItemData m_chestItem;
    protected ItemDrop.ItemData m_legItem;
    protected ItemDrop.ItemData m_helmetItem;
    protected ItemDrop.ItemData m_shoulderItem;
    protected ItemDrop.ItemData m_utilityItem;
    protected ItemDrop.ItemData m_trinketItem;
    protected ItemDrop.ItemData m_ammoItem;

    protected override void Awake()
    {
        base.Awake();
        m_visEquipment = GetComponent<VisEquipment>();
        if (m_inventory == null)
        {
            m_inventory = new Inventory("Inventory", null, 8, 4);
        }
    }

    public Inventory GetInventory()
    {
        return m_inventory;
    }

    public ItemDrop.ItemData GetAmmoItem()
    {
        return m_ammoItem;
    }

    public ItemDrop.ItemData GetCurrentWeapon()
    {
        if (m_rightItem != null && m_rightItem.IsWeapon())
        {
            return m_rightItem;
        }
        if (m_leftItem != null && m_leftItem.IsWeapon() && m_leftItem.m_shared.m_itemType != ItemDrop.ItemData.ItemType.Shield)
        {
            return m_leftItem;
        }
        return m_unarmedWeapon;
    }

    protected ItemDrop.ItemData GetCurrentBlocker()
    {
        if (m_leftItem != null)
        {
            return m_leftItem;
        }
        return GetCurrentWeapon();
    }

    /// <summary>
    /// Does not check that the item is in m_inventory, and triggerEquipEffects is ignored, whereas
    /// the game refuses items not in the inventory and, when the flag is true, plays equip effects
    /// and updates the worn visuals.
    /// </summary>
    public virtual bool EquipItem(ItemDrop.ItemData item, bool triggerEquipEffects = true)
    {
        if (item == null || item.m_shared == null)
        {
            return false;
        }
        switch (item.m_shared.m_itemType)
        {
            case ItemDrop.ItemData.ItemType.OneHandedWeapon:
            case ItemDrop.ItemData.ItemType.Torch:
            case ItemDrop.ItemData.ItemType.Tool:
                UnequipItem(m_rightItem, false);
                m_rightItem = item;
                break;
            case ItemDrop.ItemData.ItemType.TwoHandedWeapon:
            case ItemDrop.ItemData.ItemType.TwoHandedWeaponLeft:
            case ItemDrop.ItemData.ItemType.Bow:
            case ItemDrop.ItemData.ItemType.Attach_Atgeir:
                UnequipItem(m_rightItem, false);
                UnequipItem(m_leftItem, false);
                if (item.m_shared.m_itemType == ItemDrop.ItemData.ItemType.Bow || item.m_shared.m_itemType == ItemDrop.ItemData.ItemType.TwoHandedWeaponLeft)
                {
                    m_leftItem = item;
                }
                else
                {
                    m_rightItem = item;
                }
                break;
            case ItemDrop.ItemData.ItemType.Shield:
                UnequipItem(m_leftItem, false);
                m_leftItem = item;
                break;
            case ItemDrop.ItemData.ItemType.Chest:
                UnequipItem(m_chestItem, false);
                m_chestItem = item;
                break;
            case ItemDrop.ItemData.ItemType.Legs:
                UnequipItem(m_legItem, false);
                m_legItem = item;
                break;
            case ItemDrop.ItemData.ItemType.Helmet:
                UnequipItem(m_helmetItem, false);
                m_helmetItem = item;
                break;
            case ItemDrop.ItemData.ItemType.Shoulder:
                UnequipItem(m_shoulderItem, false);
                m_shoulderItem = item;
                break;
            case ItemDrop.ItemData.ItemType.Utility:
                UnequipItem(m_utilityItem, false);
                m_utilityItem = item;
                break;
            case ItemDrop.ItemData.ItemType.Trinket:
                UnequipItem(m_trinketItem, false);
                m_trinketItem = item;
                break;
            case ItemDrop.ItemData.ItemType.Ammo:
                UnequipItem(m_ammoItem, false);
                m_ammoItem = item;
                break;
            default:
                return false;
        }
        item.m_equipped = true;
        if (item.m_shared.m_equipStatusEffect != null)
        {
            m_seman.AddStatusEffect(item.m_shared.m_equipStatusEffect);
        }
        UpdateSetStatusEffect(item.m_shared);
        return true;
    }

    public virtual void UnequipItem(ItemDrop.ItemData item, bool triggerEquipEffects = true)
    {
        if (item == null)
        {
            return;
        }
        if (m_rightItem == item) m_rightItem = null;
        if (m_leftItem == item) m_leftItem = null;
        if (m_chestItem == item) m_chestItem = null;
        if (m_legItem == item) m_legItem = null;
        if (m_helmetItem == item) m_helmetItem = null;
        if (m_shoulderItem == item) m_shoulderItem = null;
        if (m_utilityItem == item) m_utilityItem = null;
        if (m_trinketItem == item) m_trinketItem = null;
        if (m_ammoItem == item) m_ammoItem = null;
        item.m_equipped = false;
        if (item.m_shared != null && item.m_shared.m_equipStatusEffect != null)
        {
            m_seman.RemoveStatusEffect(item.m_shared.m_equipStatusEffect, true);
        }
        UpdateSetStatusEffect(item.m_shared);
    }

    // As the game's UpdateEquipmentStatusEffects: a set's effect is on while at least its set size of pieces
    // with its set name are worn.
    private void UpdateSetStatusEffect(ItemDrop.ItemData.SharedData shared)
    {
        if (shared == null || shared.m_setStatusEffect == null || string.IsNullOrEmpty(shared.m_setName) || shared.m_setSize <= 1)
        {
            return;
        }
        int count = 0;
        foreach (ItemDrop.ItemData worn in new[] { m_rightItem, m_leftItem, m_chestItem, m_legItem, m_helmetItem, m_shoulderItem, m_utilityItem, m_trinketItem })
        {
            if (worn != null && worn.m_shared != null && worn.m_shared.m_setName == shared.m_setName)
            {
                count++;
            }
        }
        if (count < shared.m_setSize)
        {
            m_seman.RemoveStatusEffect(shared.m_setStatusEffect.NameHash(), true);
        }
        else if (!m_seman.HaveStatusEffect(shared.m_setStatusEffect.NameHash()))
        {
            m_seman.AddStatusEffect(shared.m_setStatusEffect);
        }
    }

    public virtual bool StartAttack(Character target, bool secondaryAttack)
    {
        if (InAttack() && !HaveQueuedChain())
        {
            return false;
        }
        ItemDrop.ItemData weapon = GetCurrentWeapon();
        if (weapon == null || weapon.m_shared == null)
        {
            return false;
        }
        Attack template = secondaryAttack ? weapon.m_shared.m_secondaryAttack : weapon.m_shared.m_attack;
        if (template == null)
        {
            return false;
        }
        Attack attack = template.Clone();
        if (attack.Start(this, m_body, m_zanim, m_animEvent, m_visEquipment, weapon, m_previousAttack, m_timeSinceLastAttack, GetAttackDrawPercentage()))
        {
            m_currentAttack = attack;
            m_currentAttackIsSecondary = secondaryAttack;
            m_previousAttack = attack;
            m_timeSinceLastAttack = 0f;
            return true;
        }
        return false;
    }

    /// <summary>
    /// Fixed at false here, so StartAttack always refuses while an attack runs, whereas the game
    /// lets a queued chain attack start before the current one ends.
    /// </summary>
    protected bool HaveQueuedChain()
    {
        return false;
    }

    public virtual bool IsWeaponLoaded()
    {
        return false;
    }

    public virtual void ResetLoadedWeapon()
    {
    }

    public override bool InAttack()
    {
        return m_currentAttack != null;
    }

    public override void CustomFixedUpdate(float dt)
    {
        base.CustomFixedUpdate(dt);
        m_timeSinceLastAttack += dt;
        if (m_blocking)
        {
            m_blockTimer += dt;
        }
        if (m_currentAttack != null)
        {
            m_currentAttack.Update(dt);
            if (m_currentAttack != null && m_currentAttack.IsDone())
            {
                m_currentAttack.Stop();
                m_currentAttack = null;
            }
        }
    }

    public override void OnAttackTrigger()
    {
        if (m_currentAttack != null)
        {
            m_currentAttack.OnAttackTrigger();
        }
    }

    /// <summary>
    /// m_attackDrawTime is never increased in this stub, so this always returns 0, whereas the game
    /// grows the draw time while a bow is held drawn.
    /// </summary>
    public float GetAttackDrawPercentage()
    {
        ItemDrop.ItemData weapon = GetCurrentWeapon();
        if (weapon == null || weapon.m_shared == null || weapon.m_shared.m_attack == null)
        {
            return 0f;
        }
        Attack attack = weapon.m_shared.m_attack;
        if (!attack.m_bowDraw || attack.m_drawDurationMin <= 0f || m_attackDrawTime <= 0f)
        {
            return 0f;
        }
        return Mathf.Clamp01(m_attackDrawTime / attack.m_drawDurationMin);
    }

    public void SetBlocking(bool blocking)
    {
        if (blocking && !m_blocking)
        {
            m_blockTimer = 0f;
        }
        m_blocking = blocking;
    }

    public override bool IsBlocking()
    {
        return m_blocking && !InAttack() && !IsStaggering();
    }

    protected override bool BlockAttack(HitData hit, Character attacker)
    {
        if (hit == null)
        {
            return false;
        }
        if (Vector3.Dot(hit.m_dir, transform.forward) > 0.5f)
        {
            return false;
        }
        ItemDrop.ItemData blocker = GetCurrentBlocker();
        if (blocker == null || blocker.m_shared == null)
        {
            return false;
        }
        bool timedBlock = blocker.m_shared.m_timedBlockBonus > 1f && m_blockTimer != -1f && m_blockTimer < 0.25f;
        float skillFactor = GetSkillFactor(Skills.SkillType.Blocking);
        float blockPower = blocker.GetBlockPower(skillFactor);
        if (timedBlock)
        {
            blockPower *= blocker.m_shared.m_timedBlockBonus;
        }
        float total = hit.GetTotalDamage();
        if (total <= 0f)
        {
            return true;
        }
        float blocked = Mathf.Min(total, blockPower);
        float stamina = 10f * blocked / Mathf.Max(1f, blockPower);
        m_seman.ModifyBlockStaminaUsage(stamina, ref stamina);
        UseStamina(stamina);
        hit.ApplyModifier((total - blocked) / total);
        if (blocker.m_shared.m_useDurability && IsPlayer())
        {
            blocker.m_durability -= blocker.m_shared.m_useDurabilityDrain;
        }
        RaiseSkill(Skills.SkillType.Blocking, timedBlock ? 2f : 1f);
        if (timedBlock)
        {
            m_perfectBlockEffect.Create(hit.m_point, Quaternion.identity);
            if (attacker != null)
            {
                attacker.Stagger(-hit.m_dir);
            }
        }
        m_blockTimer = -1f;
        return true;
    }

    public override float GetBodyArmor()
    {
        float armor = 0f;
        foreach (ItemDrop.ItemData item in new[] { m_chestItem, m_legItem, m_helmetItem, m_shoulderItem })
        {
            if (item != null)
            {
                armor += item.GetArmor();
            }
        }
        return armor;
    }
}
