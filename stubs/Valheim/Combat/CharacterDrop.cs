// Stand-ins for the game's loot tables: CharacterDrop (what a creature drops on death) and DropTable (what a container or destructible drops): plain, only what src/ calls.
using System;
using System.Collections.Generic;
using UnityEngine;

public partial class CharacterDrop : MonoBehaviour
{
    [Serializable]
    public partial class Drop
    {
        public GameObject m_prefab;
        public int m_amountMin = 1;
        public int m_amountMax = 1;
        public float m_chance = 1f;
        public bool m_levelMultiplier = true;
    }

    public Vector3 m_spawnOffset = Vector3.zero;
    public List<Drop> m_drops = new List<Drop>();

    protected Character m_character;
    protected bool m_dropsEnabled = true;

    protected virtual void Awake()
    {
        m_character = GetComponent<Character>();
    }

    public void OnDeath()
    {
        if (!m_dropsEnabled)
        {
            return;
        }
        DropItems(GenerateDropList(), transform.position + m_spawnOffset, 0.5f);
    }

    public List<KeyValuePair<GameObject, int>> GenerateDropList()
    {
        List<KeyValuePair<GameObject, int>> result = new List<KeyValuePair<GameObject, int>>();
        int level = m_character != null ? Mathf.Max(1, m_character.GetLevel()) : 1;
        foreach (Drop drop in m_drops)
        {
            if (drop == null || drop.m_prefab == null)
            {
                continue;
            }
            float chance = drop.m_chance;
            if (drop.m_levelMultiplier)
            {
                chance *= level;
            }
            if (chance < 1f && UnityEngine.Random.value > chance)
            {
                continue;
            }
            int amount = UnityEngine.Random.Range(drop.m_amountMin, Mathf.Max(drop.m_amountMin, drop.m_amountMax) + 1);
            if (drop.m_levelMultiplier)
            {
                amount *= level;
            }
            if (amount > 0)
            {
                result.Add(new KeyValuePair<GameObject, int>(drop.m_prefab, amount));
            }
        }
        return result;
    }

    public static void DropItems(List<KeyValuePair<GameObject, int>> drops, Vector3 centerPos, float dropArea)
    {
        if (drops == null)
        {
            return;
        }
        foreach (KeyValuePair<GameObject, int> pair in drops)
        {
            for (int i = 0; i < pair.Value; i++)
            {
                Vector3 offset = UnityEngine.Random.insideUnitSphere * dropArea;
                offset.y = Mathf.Abs(offset.y);
                GameObject go = UnityEngine.Object.Instantiate(pair.Key, centerPos + offset, Quaternion.identity);
                ItemDrop itemDrop = go != null ? go.GetComponent<ItemDrop>() : null;
                if (itemDrop != null && itemDrop.m_itemData != null && itemDrop.m_itemData.m_shared != null && pair.Value - i > 1 && itemDrop.m_itemData.m_shared.m_maxStackSize > 1)
                {
                    int stack = Mathf.Min(pair.Value - i, itemDrop.m_itemData.m_shared.m_maxStackSize);
                    itemDrop.m_itemData.m_stack = stack;
                    i += stack - 1;
                }
            }
        }
    }
}

[Serializable]
public partial class DropTable
{
    [Serializable]
    public partial struct DropData
    {
        public GameObject m_item;
        public int m_stackMin;
        public int m_stackMax;
        public float m_weight;
        public bool m_dontScale;
    }

    public List<DropData> m_drops = new List<DropData>();
    public int m_dropMin = 1;
    public int m_dropMax = 1;
    public float m_dropChance = 1f;
    public bool m_oneOfEach;

    public List<GameObject> GetDropList()
    {
        int amount = UnityEngine.Random.Range(m_dropMin, Mathf.Max(m_dropMin, m_dropMax) + 1);
        return GetDropList(amount);
    }

    public List<GameObject> GetDropList(int amount)
    {
        List<GameObject> result = new List<GameObject>();
        if (m_drops.Count == 0 || (m_dropChance < 1f && UnityEngine.Random.value > m_dropChance))
        {
            return result;
        }
        List<DropData> pool = new List<DropData>(m_drops);
        for (int i = 0; i < amount && pool.Count > 0; i++)
        {
            DropData data = PickWeighted(pool);
            int stack = UnityEngine.Random.Range(data.m_stackMin, Mathf.Max(data.m_stackMin, data.m_stackMax) + 1);
            for (int s = 0; s < Mathf.Max(1, stack); s++)
            {
                result.Add(data.m_item);
            }
            if (m_oneOfEach)
            {
                pool.Remove(data);
            }
        }
        return result;
    }

    private static DropData PickWeighted(List<DropData> pool)
    {
        float total = 0f;
        foreach (DropData d in pool)
        {
            total += d.m_weight;
        }
        float roll = UnityEngine.Random.Range(0f, total);
        foreach (DropData d in pool)
        {
            roll -= d.m_weight;
            if (roll <= 0f)
            {
                return d;
            }
        }
        return pool[pool.Count - 1];
    }
}
