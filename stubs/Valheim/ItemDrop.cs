// Stand-in for the game's ItemDrop class with its ItemData and SharedData: plain, only what src/ calls.
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public partial class ItemDrop : MonoBehaviour, Hoverable, Interactable
{
    public static List<ItemDrop> s_instances = new List<ItemDrop>();

    public ItemData m_itemData = new ItemData();
    public ZNetView m_nview;
    public GameObject m_pieceEnableObj;
    public GameObject m_pieceDisabledObj;

    [Serializable]
    public partial class ItemData
    {
        public enum ItemType
        {
            None = 0,
            Material = 1,
            Consumable = 2,
            OneHandedWeapon = 3,
            Bow = 4,
            Shield = 5,
            Helmet = 6,
            Chest = 7,
            Ammo = 9,
            Legs = 11,
            Trophy = 13,
            TwoHandedWeapon = 14,
            Torch = 15,
            Misc = 16,
            Shoulder = 17,
            Utility = 18,
            Tool = 19,
            Attach_Atgeir = 20,
            TwoHandedWeaponLeft = 22,
            AmmoNonEquipable = 23,
            Trinket = 24
        }

        public enum AnimationState
        {
            Unarmed,
            OneHanded,
            Bow = 3,
            Torch = 5,
            TwoHandedAxe = 8,
            Crossbow = 10,
            Staves = 12
        }

        [Serializable]
        public partial class SharedData
        {
            public string m_name = "";
            public string m_dlc = "";
            public ItemType m_itemType = ItemType.Misc;
            public ItemType m_attachOverride;
            public Sprite[] m_icons = new Sprite[0];
            public string m_description = "";
            public int m_maxStackSize = 1;
            public bool m_autoStack = true;
            public int m_maxQuality = 1;
            public float m_scaleByQuality;
            public float m_weight = 1f;
            public float m_scaleWeightByQuality;
            public int m_value;
            public bool m_teleportable = true;
            public PieceTable m_buildPieces;
            public string m_setName = "";
            public int m_setSize;
            public StatusEffect m_setStatusEffect;
            public StatusEffect m_equipStatusEffect;
            public float m_eitrRegenModifier;
            public float m_movementModifier;
            public float m_food;
            public float m_foodStamina;
            public float m_foodEitr;
            public float m_foodBurnTime;
            public float m_foodRegen;
            public bool m_isDrink;
            public float m_foodEatAnimTime = 1f;
            public Material m_armorMaterial;
            public float m_upgradeChance = 1f;
            public int m_successUpgradeSteps = 1;
            public float m_breakChance;
            public EffectList m_destroyEffect = new EffectList();
            public StatusEffect m_consumeStatusEffect;
            public float m_armor;
            public float m_armorPerLevel = 1f;
            public List<HitData.DamageModPair> m_damageModifiers = new List<HitData.DamageModPair>();
            public float m_blockPower = 10f;
            public float m_blockPowerPerLevel;
            public float m_deflectionForce;
            public float m_deflectionForcePerLevel;
            public float m_timedBlockBonus = 1.5f;
            public AnimationState m_animationState = AnimationState.OneHanded;
            public Skills.SkillType m_skillType = Skills.SkillType.Swords;
            public int m_toolTier;
            public HitData.DamageTypes m_damages;
            public HitData.DamageTypes m_damagesPerLevel;
            public float m_attackForce = 30f;
            public float m_backstabBonus = 4f;
            public bool m_tamedOnly;
            public StatusEffect m_attackStatusEffect;
            public float m_attackStatusEffectChance = 1f;
            public bool m_projectileToolTip = true;
            public bool m_useDurability;
            public float m_useDurabilityDrain = 1f;
            public float m_maxDurability = 100f;
            public float m_durabilityPerLevel = 50f;
            public EffectList m_hitEffect = new EffectList();
            public EffectList m_blockEffect = new EffectList();
            public EffectList m_startEffect = new EffectList();
            public EffectList m_triggerEffect = new EffectList();
            public Attack m_attack;
            public Attack m_secondaryAttack;
            public string m_ammoType = "";
        }

        public int m_stack = 1;
        public float m_durability = 100f;
        public int m_quality = 1;
        public int m_variant;
        public int m_worldLevel;
        public bool m_pickedUp;
        public SharedData m_shared = new SharedData();
        public GameObject m_dropPrefab;
        public bool m_equipped;
        public Vector2i m_gridPos = Vector2i.zero;
        public long m_crafterID;
        public string m_crafterName = "";
        public Dictionary<string, string> m_customData = new Dictionary<string, string>();

        public ItemData Clone()
        {
            ItemData copy = (ItemData)MemberwiseClone();
            copy.m_customData = new Dictionary<string, string>(m_customData);
            return copy;
        }

        public bool IsWeapon()
        {
            ItemType t = m_shared.m_itemType;
            return t == ItemType.OneHandedWeapon || t == ItemType.Bow || t == ItemType.TwoHandedWeapon
                || t == ItemType.TwoHandedWeaponLeft || t == ItemType.Torch;
        }

        public float GetWeight(int stackOverride = -1)
        {
            int stack = stackOverride >= 0 ? stackOverride : m_stack;
            return (m_shared.m_weight + m_shared.m_scaleWeightByQuality * (m_quality - 1)) * stack;
        }

        public float GetMaxDurability()
        {
            return GetMaxDurability(m_quality);
        }

        public float GetMaxDurability(int quality)
        {
            return m_shared.m_maxDurability + Mathf.Max(0, quality - 1) * m_shared.m_durabilityPerLevel;
        }

        public float GetArmor()
        {
            return GetArmor(m_quality, m_worldLevel);
        }

        /// <summary>
        /// worldLevel is ignored here, as it is in GetDamage below; the game adds a bonus per world
        /// level to both armor and damage.
        /// </summary>
        public float GetArmor(int quality, float worldLevel)
        {
            return m_shared.m_armor + Mathf.Max(0, quality - 1) * m_shared.m_armorPerLevel;
        }

        public HitData.DamageTypes GetDamage()
        {
            return GetDamage(m_quality, m_worldLevel);
        }

        public HitData.DamageTypes GetDamage(int quality, float worldLevel)
        {
            HitData.DamageTypes result = m_shared.m_damages.Clone();
            if (quality > 1)
            {
                result.Add(m_shared.m_damagesPerLevel, quality - 1);
            }
            return result;
        }

        public float GetBaseBlockPower(int quality)
        {
            return m_shared.m_blockPower + Mathf.Max(0, quality - 1) * m_shared.m_blockPowerPerLevel;
        }

        public float GetBlockPower(float skillFactor)
        {
            return GetBlockPower(m_quality, skillFactor);
        }

        public float GetBlockPower(int quality, float skillFactor)
        {
            float basePower = GetBaseBlockPower(quality);
            return basePower + basePower * skillFactor * 0.5f;
        }

        public float GetDrawStaminaDrain()
        {
            Attack attack = m_shared.m_attack;
            return attack != null ? attack.m_drawStaminaDrain : 0f;
        }

        public float GetDrawEitrDrain()
        {
            Attack attack = m_shared.m_attack;
            return attack != null ? attack.m_drawEitrDrain : 0f;
        }

        /// <summary>
        /// Clamps the variant into range and gives null when there are no icons; the game indexes
        /// the icon array by the variant directly.
        /// </summary>
        public Sprite GetIcon()
        {
            Sprite[] icons = m_shared.m_icons;
            if (icons == null || icons.Length == 0)
            {
                return null;
            }
            return icons[Mathf.Clamp(m_variant, 0, icons.Length - 1)];
        }

        public string GetTooltip(int stackOverride = -1)
        {
            return GetTooltip(this, m_quality, false, m_worldLevel, stackOverride, false);
        }

        /// <summary>
        /// Lists only the description, weight, quality, durability and damage; the game's tooltip
        /// shows many more stats, such as armor, block, food and set effects.
        /// </summary>
        public static string GetTooltip(ItemData item, int qualityLevel, bool crafting, float worldLevel, int stackOverride = -1, bool noDescription = false)
        {
            StringBuilder sb = new StringBuilder();
            if (!noDescription)
            {
                sb.Append(item.m_shared.m_description);
                sb.Append("\n");
            }
            sb.AppendFormat("\n$item_weight: {0:0.0}", item.GetWeight(stackOverride));
            if (item.m_shared.m_maxQuality > 1 && !crafting)
            {
                sb.AppendFormat("\n$item_quality: {0}", qualityLevel);
            }
            if (item.m_shared.m_useDurability)
            {
                sb.AppendFormat("\n$item_durability: {0:0}/{1:0}", item.m_durability, item.GetMaxDurability(qualityLevel));
            }
            HitData.DamageTypes damage = item.GetDamage(qualityLevel, worldLevel);
            if (damage.HaveDamage())
            {
                sb.Append("\n");
                sb.Append(damage.ToString());
            }
            string text = sb.ToString();
            return Localization.instance != null ? Localization.instance.Localize(text) : text;
        }
    }

    /// <summary>
    /// Reads no item state from the network object and registers no RPCs, unlike the game's Awake,
    /// so a drop carries only the item data it was given.
    /// </summary>
    public virtual void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        // A copy's reference to its own prefab points at the copy: the game sets it back to the prefab.
        GameObject prefab = ObjectDB.instance != null ? ObjectDB.instance.GetItemPrefab(Utils.GetPrefabName(gameObject)) : null;
        if (prefab != null)
        {
            m_itemData.m_dropPrefab = prefab;
        }
        s_instances.Add(this);
    }

    public virtual void OnDestroy()
    {
        s_instances.Remove(this);
    }

    public string GetHoverText()
    {
        string text = GetHoverName();
        if (m_itemData.m_stack > 1)
        {
            text += " x" + m_itemData.m_stack;
        }
        return text + "\n[<color=yellow><b>$KEY_Use</b></color>] $inventory_pickup";
    }

    public string GetHoverName()
    {
        string name = m_itemData.m_shared.m_name;
        return Localization.instance != null ? Localization.instance.Localize(name) : name;
    }

    public bool Interact(Humanoid character, bool repeat, bool alt)
    {
        return Pickup(character);
    }

    /// <summary>
    /// Adds the whole stack and destroys the drop in one step; the game goes through the
    /// character's own pickup handling and network ownership first.
    /// </summary>
    public bool Pickup(Humanoid character)
    {
        if (character == null)
        {
            return false;
        }
        Inventory inventory = character.GetInventory();
        if (inventory == null || !inventory.CanAddItem(m_itemData))
        {
            return false;
        }
        inventory.AddItem(m_itemData);
        if (m_nview != null)
        {
            m_nview.Destroy();
        }
        else
        {
            UnityEngine.Object.Destroy(gameObject);
        }
        return true;
    }

    public void SetStack(int stack)
    {
        m_itemData.m_stack = Mathf.Clamp(stack, 1, Mathf.Max(1, m_itemData.m_shared.m_maxStackSize));
    }

    /// <summary>
    /// Writes nothing to the new drop's network object; the game saves the item data there so that
    /// peers and later loads see it.
    /// </summary>
    public static ItemDrop DropItem(ItemData item, int amount, Vector3 position, Quaternion rotation)
    {
        if (item == null || item.m_dropPrefab == null)
        {
            return null;
        }
        GameObject go = UnityEngine.Object.Instantiate(item.m_dropPrefab, position, rotation);
        go.SetActive(true);
        ItemDrop drop = go.GetComponent<ItemDrop>();
        if (drop == null)
        {
            return null;
        }
        drop.m_itemData = item.Clone();
        drop.m_itemData.m_equipped = false;
        if (amount > 0)
        {
            drop.m_itemData.m_stack = amount;
        }
        return drop;
    }
}
