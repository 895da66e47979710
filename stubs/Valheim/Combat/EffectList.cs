// Stand-in for the game's EffectList (visual/audio prefabs spawned on an event): plain, spawns the listed prefabs.
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public partial class EffectList
{
    [Serializable]
    public partial class EffectData
    {
        public GameObject m_prefab;
        public bool m_enabled = true;
        public int m_variant = -1;
        public bool m_attach;
    }

    public EffectData[] m_effectPrefabs = new EffectData[0];

    /// <summary>
    /// scale and parentID are ignored here, whereas the game scales the entries flagged for
    /// scaling.
    /// </summary>
    public GameObject[] Create(Vector3 basePos, Quaternion baseRot, Transform baseParent = null, float scale = 1f, int variant = -1, ZDOID parentID = default(ZDOID))
    {
        List<GameObject> created = new List<GameObject>();
        if (m_effectPrefabs == null)
        {
            return created.ToArray();
        }
        foreach (EffectData data in m_effectPrefabs)
        {
            if (data == null || !data.m_enabled || data.m_prefab == null)
            {
                continue;
            }
            if (variant >= 0 && data.m_variant >= 0 && data.m_variant != variant)
            {
                continue;
            }
            GameObject go = UnityEngine.Object.Instantiate(data.m_prefab, basePos, baseRot);
            if (go != null && data.m_attach && baseParent != null)
            {
                go.transform.SetParent(baseParent);
            }
            created.Add(go);
        }
        return created.ToArray();
    }

    public bool HasEffects()
    {
        if (m_effectPrefabs == null)
        {
            return false;
        }
        foreach (EffectData data in m_effectPrefabs)
        {
            if (data != null && data.m_enabled && data.m_prefab != null)
            {
                return true;
            }
        }
        return false;
    }
}
