// Stand-ins for the game's ObjectDB (item, recipe and status effect registers) and ZNetScene (prefab register): plain, only what src/ calls.
using System;
using System.Collections.Generic;
using UnityEngine;

public partial class ObjectDB : MonoBehaviour
{
    public static ObjectDB instance;

    public List<StatusEffect> m_StatusEffects = new List<StatusEffect>();
    public List<GameObject> m_items = new List<GameObject>();
    public List<Recipe> m_recipes = new List<Recipe>();

    private readonly Dictionary<int, GameObject> m_itemByHash = new Dictionary<int, GameObject>();

    public void Awake()
    {
        instance = this;
        VanillaPrefabs.FillObjectDB(this);
        UpdateRegisters();
    }

    public void UpdateRegisters()
    {
        m_itemByHash.Clear();
        foreach (GameObject item in m_items)
        {
            if (item == null)
            {
                continue;
            }
            m_itemByHash[item.name.GetStableHashCode()] = item;
            ItemDrop drop = item.GetComponent<ItemDrop>();
            if (drop != null && drop.m_itemData.m_dropPrefab == null)
            {
                drop.m_itemData.m_dropPrefab = item;
            }
        }
    }

    public GameObject GetItemPrefab(string name)
    {
        if (string.IsNullOrEmpty(name))
        {
            return null;
        }
        return GetItemPrefab(name.GetStableHashCode());
    }

    public GameObject GetItemPrefab(int hash)
    {
        GameObject go;
        if (m_itemByHash.TryGetValue(hash, out go) && go != null)
        {
            return go;
        }
        // On a table miss this stub scans m_items and caches the hit, so an item added after
        // UpdateRegisters is still found; the game's ObjectDB returns null at once when its table
        // has no entry.
        foreach (GameObject item in m_items)
        {
            if (item != null && item.name.GetStableHashCode() == hash)
            {
                m_itemByHash[hash] = item;
                return item;
            }
        }
        return null;
    }

    public StatusEffect GetStatusEffect(int nameHash)
    {
        foreach (StatusEffect se in m_StatusEffects)
        {
            if (se != null && se.NameHash() == nameHash)
            {
                return se;
            }
        }
        return null;
    }
}

public partial class ZNetScene : MonoBehaviour
{
    public static ZNetScene instance;

    public List<GameObject> m_prefabs = new List<GameObject>();
    public List<GameObject> m_nonNetViewPrefabs = new List<GameObject>();
    public Dictionary<int, GameObject> m_namedPrefabs = new Dictionary<int, GameObject>();
    public Dictionary<ZDO, ZNetView> m_instances = new Dictionary<ZDO, ZNetView>();

    public void Awake()
    {
        instance = this;
        VanillaPrefabs.FillZNetScene(this);
        foreach (GameObject prefab in m_prefabs)
        {
            AddNamed(prefab);
        }
        foreach (GameObject prefab in m_nonNetViewPrefabs)
        {
            AddNamed(prefab);
        }
    }

    private void AddNamed(GameObject prefab)
    {
        if (prefab != null)
        {
            m_namedPrefabs[prefab.name.GetStableHashCode()] = prefab;
        }
    }

    public GameObject GetPrefab(string name)
    {
        if (string.IsNullOrEmpty(name))
        {
            return null;
        }
        return GetPrefab(name.GetStableHashCode());
    }

    public GameObject GetPrefab(int hash)
    {
        GameObject go;
        if (m_namedPrefabs.TryGetValue(hash, out go) && go != null)
        {
            return go;
        }
        // Like ObjectDB here, this also scans m_prefabs (not m_nonNetViewPrefabs) and caches the
        // hit, while the game's ZNetScene answers from m_namedPrefabs alone.
        foreach (GameObject prefab in m_prefabs)
        {
            if (prefab != null && prefab.name.GetStableHashCode() == hash)
            {
                m_namedPrefabs[hash] = prefab;
                return prefab;
            }
        }
        return null;
    }

    public int GetPrefabHash(GameObject go)
    {
        return Utils.GetPrefabName(go).GetStableHashCode();
    }

    public ZNetView FindInstance(ZDO zdo)
    {
        ZNetView view;
        return zdo != null && m_instances.TryGetValue(zdo, out view) ? view : null;
    }

    public GameObject CreateObject(ZDO zdo)
    {
        GameObject prefab = GetPrefab(zdo.GetPrefab());
        if (prefab == null)
        {
            return null;
        }
        ZNetView.s_pendingZdo = zdo;
        GameObject go = UnityEngine.Object.Instantiate(prefab, zdo.GetPosition(), zdo.GetRotation());
        ZNetView.s_pendingZdo = null;
        go.SetActive(true);
        return go;
    }

    public GameObject SpawnObject(Vector3 position, Quaternion rotation, GameObject prefab)
    {
        ZDO zdo = ZDOMan.instance.CreateNewZDO(position, GetPrefabHash(prefab));
        zdo.SetRotation(rotation);
        return CreateObject(zdo);
    }

    public void Destroy(GameObject go)
    {
        if (go == null)
        {
            return;
        }
        ZNetView view = go.GetComponent<ZNetView>();
        if (view != null && view.GetZDO() != null)
        {
            // The ZDO is destroyed whichever peer owns it, while the game's ZNetScene destroys it
            // only when the local peer is the owner.
            m_instances.Remove(view.GetZDO());
            ZDOMan.instance.DestroyZDO(view.GetZDO());
        }
        UnityEngine.Object.Destroy(go);
    }
}
