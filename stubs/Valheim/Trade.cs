// Stand-ins for the game's Trader, StoreGui and Container classes: plain, only what src/ calls.
using System;
using System.Collections.Generic;
using UnityEngine;

public partial class Trader : MonoBehaviour, Hoverable, Interactable
{
    [Serializable]
    public partial class TradeItem
    {
        public ItemDrop m_prefab;
        public int m_stack = 1;
        public int m_price = 100;
        public string m_requiredGlobalKey = "";
        public string m_name = "";
        public string m_tooltip = "";
        public string m_buyKey = "";
        public string m_incrementKey = "";
        public int m_incrementAmount = 1;
        public EffectList m_buyPlayerEffects = new EffectList();
    }

    public string m_name = "Haldor";
    public List<TradeItem> m_items = new List<TradeItem>();

    public List<TradeItem> GetAvailableItems()
    {
        List<TradeItem> result = new List<TradeItem>();
        foreach (TradeItem item in m_items)
        {
            if (string.IsNullOrEmpty(item.m_requiredGlobalKey)
                || (ZoneSystem.instance != null && ZoneSystem.instance.GetGlobalKey(item.m_requiredGlobalKey)))
            {
                result.Add(item);
            }
        }
        return result;
    }

    public string GetHoverText()
    {
        return Localization.instance.Localize(m_name + "\n[<color=yellow><b>$KEY_Use</b></color>] $raven_interact");
    }

    public string GetHoverName()
    {
        return Localization.instance.Localize(m_name);
    }

    public bool Interact(Humanoid character, bool hold, bool alt)
    {
        if (hold)
        {
            return false;
        }
        if (StoreGui.instance != null)
        {
            StoreGui.instance.Show(this);
        }
        return true;
    }
}

public partial class StoreGui : MonoBehaviour
{
    public static StoreGui instance;

    public float m_hideDistance = 5f;

    private Trader m_trader;
    private List<Trader.TradeItem> m_itemList = new List<Trader.TradeItem>();
    private Trader.TradeItem m_selectedItem;

    public virtual void Awake()
    {
        instance = this;
    }

    // As the game's: the store closes on Escape, or when the player walks away from the trader.
    public virtual void Update()
    {
        if (m_trader == null)
        {
            return;
        }
        Player player = Player.m_localPlayer;
        if (player == null || player.IsDead() || Input.GetKeyDown(KeyCode.Escape)
            || Vector3.Distance(m_trader.transform.position, player.transform.position) > m_hideDistance)
        {
            Hide();
        }
    }

    public static bool IsVisible()
    {
        return instance != null && instance.m_trader != null;
    }

    public void Show(Trader trader)
    {
        m_trader = trader;
        m_itemList = trader.GetAvailableItems();
        m_selectedItem = m_itemList.Count > 0 ? m_itemList[0] : null;
    }

    public void Hide()
    {
        m_trader = null;
        m_selectedItem = null;
    }

    // A click on the item's row in the list.
    public void SelectItem(int index)
    {
        m_selectedItem = index >= 0 && index < m_itemList.Count ? m_itemList[index] : null;
    }

    // The Buy button: the selected item for its price in coins, refused with too few coins.
    public void OnBuyItem()
    {
        Player player = Player.m_localPlayer;
        if (m_trader == null || m_selectedItem == null || player == null)
        {
            return;
        }
        Inventory inventory = player.GetInventory();
        string coins = ObjectDB.instance.GetItemPrefab("Coins").GetComponent<ItemDrop>().m_itemData.m_shared.m_name;
        if (inventory.CountItems(coins) < m_selectedItem.m_price
            || inventory.AddItem(m_selectedItem.m_prefab.name, m_selectedItem.m_stack, m_selectedItem.m_prefab.m_itemData.m_quality, 0, 0L, "") == null)
        {
            return;
        }
        // Buying only moves items and coins here; the game's store also plays its buy effects,
        // shows a pickup message, refreshes its list and can sell valuables, none of which this
        // stub does.
        inventory.RemoveItem(coins, m_selectedItem.m_price);
    }

    public List<Trader.TradeItem> GetItems()
    {
        return m_itemList;
    }
}

public partial class Container : MonoBehaviour, Hoverable, Interactable
{
    public string m_name = "Container";
    public int m_width = 3;
    public int m_height = 2;
    public DropTable m_defaultItems = new DropTable();

    private Inventory m_inventory;
    private ZNetView m_nview;
    private bool m_defaultsAdded;

    public virtual void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        // The inventory starts empty on every Awake and is never read from or written to the ZDO,
        // while the game's Container keeps its items in its ZDO.
        m_inventory = new Inventory(m_name, null, m_width, m_height);
        if (m_nview != null && m_nview.GetZDO() != null && !m_nview.GetZDO().GetBool("addedDefaultItems"))
        {
            AddDefaultItems();
            m_nview.GetZDO().Set("addedDefaultItems", true);
        }
    }

    public Inventory GetInventory()
    {
        return m_inventory;
    }

    private void AddDefaultItems()
    {
        m_defaultsAdded = true;
        if (m_defaultItems == null)
        {
            return;
        }
        foreach (GameObject drop in m_defaultItems.GetDropList())
        {
            if (drop != null)
            {
                m_inventory.AddItem(drop, 1);
            }
        }
    }

    public string GetHoverText()
    {
        return Localization.instance.Localize(m_name + "\n[<color=yellow><b>$KEY_Use</b></color>] $piece_container_open");
    }

    public string GetHoverName()
    {
        return m_name;
    }

    public bool Interact(Humanoid character, bool hold, bool alt)
    {
        if (hold)
        {
            return false;
        }
        if (!m_defaultsAdded && m_nview == null)
        {
            AddDefaultItems();
        }
        // No access check here, while the game's Container turns the user away from a private
        // chest, a guarded area they may not open, or a chest already in use.
        if (InventoryGui.instance != null)
        {
            InventoryGui.instance.Show(this);
        }
        return true;
    }
}
