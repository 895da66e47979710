// Stand-in for the game's Inventory class: a grid of ItemData with stacking, counting and removal; plain, only what src/ calls.
using System;
using System.Collections.Generic;
using UnityEngine;

public partial class Inventory
{
    public string m_name = "";
    public Sprite m_bkg;
    public int m_width = 8;
    public int m_height = 4;
    public List<ItemDrop.ItemData> m_inventory = new List<ItemDrop.ItemData>();
    public Action m_onChanged;
    public float m_totalWeight;

    public Inventory(string name, Sprite bkg, int w, int h)
    {
        m_name = name;
        m_bkg = bkg;
        m_width = w;
        m_height = h;
    }

    public int GetWidth()
    {
        return m_width;
    }

    public int GetHeight()
    {
        return m_height;
    }

    public List<ItemDrop.ItemData> GetAllItems()
    {
        return m_inventory;
    }

    public ItemDrop.ItemData GetItemAt(int x, int y)
    {
        foreach (ItemDrop.ItemData item in m_inventory)
        {
            if (item.m_gridPos.x == x && item.m_gridPos.y == y)
            {
                return item;
            }
        }
        return null;
    }

    public float GetTotalWeight()
    {
        float weight = 0f;
        foreach (ItemDrop.ItemData item in m_inventory)
        {
            weight += item.GetWeight();
        }
        m_totalWeight = weight;
        return weight;
    }

    public bool ContainsItem(ItemDrop.ItemData item)
    {
        return m_inventory.Contains(item);
    }

    public int GetEmptySlots()
    {
        return m_width * m_height - m_inventory.Count;
    }

    /// <summary>
    /// topFirst is ignored, so rows are always scanned from the top. The game's Inventory scans
    /// from the bottom row when topFirst is false.
    /// </summary>
    public Vector2i FindEmptySlot(bool topFirst = true)
    {
        for (int y = 0; y < m_height; y++)
        {
            for (int x = 0; x < m_width; x++)
            {
                if (GetItemAt(x, y) == null)
                {
                    return new Vector2i(x, y);
                }
            }
        }
        return new Vector2i(-1, -1);
    }

    private ItemDrop.ItemData FindFreeStack(string name, int quality, int worldLevel)
    {
        foreach (ItemDrop.ItemData item in m_inventory)
        {
            if (item.m_shared.m_name == name && item.m_quality == quality && item.m_worldLevel == worldLevel
                && item.m_stack < item.m_shared.m_maxStackSize)
            {
                return item;
            }
        }
        return null;
    }

    private int FreeStackSpace(string name, int quality, int worldLevel)
    {
        int space = 0;
        foreach (ItemDrop.ItemData item in m_inventory)
        {
            if (item.m_shared.m_name == name && item.m_quality == quality && item.m_worldLevel == worldLevel)
            {
                space += Mathf.Max(0, item.m_shared.m_maxStackSize - item.m_stack);
            }
        }
        return space;
    }

    public bool CanAddItem(ItemDrop.ItemData item, int stack = -1)
    {
        if (stack <= 0)
        {
            stack = item.m_stack;
        }
        int space = FreeStackSpace(item.m_shared.m_name, item.m_quality, item.m_worldLevel);
        space += GetEmptySlots() * Mathf.Max(1, item.m_shared.m_maxStackSize);
        return space >= stack;
    }

    public bool CanAddItem(GameObject prefab, int stack = -1)
    {
        ItemDrop drop = prefab != null ? prefab.GetComponent<ItemDrop>() : null;
        if (drop == null)
        {
            return false;
        }
        return CanAddItem(drop.m_itemData, stack);
    }

    public bool AddItem(ItemDrop.ItemData item)
    {
        if (item == null)
        {
            return false;
        }
        bool added = AddItemInternal(item);
        if (added)
        {
            Changed();
        }
        return added;
    }

    private bool AddItemInternal(ItemDrop.ItemData item)
    {
        if (!CanAddItem(item))
        {
            return false;
        }
        int left = item.m_stack;
        if (item.m_shared.m_maxStackSize > 1)
        {
            ItemDrop.ItemData stackTo;
            while (left > 0 && (stackTo = FindFreeStack(item.m_shared.m_name, item.m_quality, item.m_worldLevel)) != null)
            {
                int move = Mathf.Min(left, stackTo.m_shared.m_maxStackSize - stackTo.m_stack);
                stackTo.m_stack += move;
                left -= move;
            }
        }
        if (left <= 0)
        {
            return true;
        }
        if (left != item.m_stack)
        {
            ItemDrop.ItemData rest = item.Clone();
            rest.m_stack = left;
            item = rest;
        }
        item.m_gridPos = FindEmptySlot();
        m_inventory.Add(item);
        return true;
    }

    public bool AddItem(ItemDrop.ItemData item, int amount, int x, int y)
    {
        ItemDrop.ItemData copy = item.Clone();
        copy.m_stack = amount;
        copy.m_gridPos = new Vector2i(x, y);
        if (GetItemAt(x, y) != null)
        {
            return AddItem(copy);
        }
        m_inventory.Add(copy);
        Changed();
        return true;
    }

    public bool AddItem(GameObject prefab, int amount)
    {
        ItemDrop drop = prefab != null ? prefab.GetComponent<ItemDrop>() : null;
        if (drop == null)
        {
            return false;
        }
        ItemDrop.ItemData item = drop.m_itemData.Clone();
        item.m_dropPrefab = prefab;
        item.m_stack = Mathf.Min(amount, Mathf.Max(1, item.m_shared.m_maxStackSize));
        item.m_durability = item.GetMaxDurability();
        ItemDrop.ItemData result = null;
        int left = amount;
        while (left > 0)
        {
            ItemDrop.ItemData part = item.Clone();
            part.m_stack = Mathf.Min(left, Mathf.Max(1, item.m_shared.m_maxStackSize));
            if (!AddItemInternal(part))
            {
                break;
            }
            result = part;
            left -= part.m_stack;
        }
        Changed();
        return result != null;
    }

    /// <summary>
    /// worldLevel is dropped, so the new item keeps the prefab's world level instead of the value
    /// passed.
    /// </summary>
    public ItemDrop.ItemData AddItem(string name, int stack, int quality, int variant, long crafterID, string crafterName, bool pickedUp = false, int worldLevel = 0)
    {
        return AddItem(name, stack, quality, variant, crafterID, crafterName, new Vector2i(-1, -1), pickedUp, false, false);
    }

    public ItemDrop.ItemData AddItem(string name, int stack, int quality, int variant, long crafterID, string crafterName, Vector2i position, bool pickedUp, bool a, bool b)
    {
        GameObject prefab = ObjectDB.instance != null ? ObjectDB.instance.GetItemPrefab(name) : null;
        ItemDrop drop = prefab != null ? prefab.GetComponent<ItemDrop>() : null;
        if (drop == null)
        {
            return null;
        }
        ItemDrop.ItemData item = drop.m_itemData.Clone();
        item.m_dropPrefab = prefab;
        item.m_stack = Mathf.Max(1, stack);
        item.m_quality = Mathf.Max(1, quality);
        item.m_variant = variant;
        item.m_crafterID = crafterID;
        item.m_crafterName = crafterName;
        item.m_pickedUp = pickedUp;
        item.m_durability = item.GetMaxDurability();
        if (position.x >= 0 && GetItemAt(position.x, position.y) == null)
        {
            item.m_gridPos = position;
            m_inventory.Add(item);
            Changed();
            return item;
        }
        if (!AddItemInternal(item))
        {
            return null;
        }
        Changed();
        return item;
    }

    public bool RemoveItem(ItemDrop.ItemData item)
    {
        bool removed = m_inventory.Remove(item);
        if (removed)
        {
            Changed();
        }
        return removed;
    }

    public bool RemoveItem(ItemDrop.ItemData item, int amount)
    {
        if (!m_inventory.Contains(item))
        {
            return false;
        }
        item.m_stack -= amount;
        if (item.m_stack <= 0)
        {
            m_inventory.Remove(item);
        }
        Changed();
        return true;
    }

    public bool RemoveOneItem(ItemDrop.ItemData item)
    {
        return RemoveItem(item, 1);
    }

    /// <summary>
    /// worldLevelBased is ignored, so stacks of every world level are taken.
    /// </summary>
    public void RemoveItem(string name, int amount, int itemQuality = -1, bool worldLevelBased = true)
    {
        for (int i = m_inventory.Count - 1; i >= 0 && amount > 0; i--)
        {
            ItemDrop.ItemData item = m_inventory[i];
            if (item.m_shared.m_name != name || (itemQuality >= 0 && item.m_quality != itemQuality))
            {
                continue;
            }
            int take = Mathf.Min(item.m_stack, amount);
            item.m_stack -= take;
            amount -= take;
            if (item.m_stack <= 0)
            {
                m_inventory.RemoveAt(i);
            }
        }
        Changed();
    }

    /// <summary>
    /// matchWorldLevel is ignored, so items are counted whatever their world level.
    /// </summary>
    public int CountItems(string name, int quality = -1, bool matchWorldLevel = true)
    {
        int count = 0;
        foreach (ItemDrop.ItemData item in m_inventory)
        {
            if ((name == null || item.m_shared.m_name == name) && (quality < 0 || item.m_quality == quality))
            {
                count += item.m_stack;
            }
        }
        return count;
    }

    public void Changed()
    {
        GetTotalWeight();
        if (m_onChanged != null)
        {
            m_onChanged();
        }
    }
}
