// Stand-ins for small game components that src/ adds or looks up (Feast, StationExtension, EffectArea, ZSyncTransform, DisableInPlacementGhost, UIInputHandler): plain fields; a feast serves its food when used.
using System;
using System.Collections.Generic;
using UnityEngine;

public partial class Feast : MonoBehaviour, Interactable
{
    public ItemDrop m_foodItem;
    public int m_eatStacks = 1;
    public List<GameObject> m_feastParts = new List<GameObject>();

    // As in the game: the piece's network object keeps the servings left; using the piece eats one
    // by the game's food rules, and the last one takes the piece away.
    public bool Interact(Humanoid user, bool hold, bool alt)
    {
        Player player = user as Player;
        ZNetView nview = GetComponent<ZNetView>();
        if (hold || player == null || nview == null || m_foodItem == null || !player.CanEat(m_foodItem.m_itemData, true))
        {
            return false;
        }
        int servings = nview.GetZDO().GetInt("stack", m_eatStacks);
        if (servings <= 0 || !player.EatFood(m_foodItem.m_itemData))
        {
            return false;
        }
        nview.GetZDO().Set("stack", servings - 1);
        if (servings <= 1)
        {
            nview.Destroy();
        }
        return true;
    }
}

public partial class StationExtension : MonoBehaviour
{
    public static List<StationExtension> m_allExtensions = new List<StationExtension>();

    public CraftingStation m_craftingStation;
    public float m_maxStationDistance = 5f;
    public bool m_stack;

    public virtual void Awake()
    {
        m_allExtensions.Add(this);
    }

    public virtual void OnDestroy()
    {
        m_allExtensions.Remove(this);
    }

    // As in the game: extensions in range whose station has the same name, one per piece name unless m_stack.
    public static int CountExtensions(CraftingStation station)
    {
        List<string> seen = new List<string>();
        int count = 0;
        foreach (StationExtension ext in m_allExtensions)
        {
            if (ext == null || ext.m_craftingStation == null || ext.m_craftingStation.m_name != station.m_name
                || Vector3.Distance(ext.transform.position, station.transform.position) > ext.m_maxStationDistance)
            {
                continue;
            }
            Piece piece = ext.GetComponent<Piece>();
            string name = piece != null ? piece.m_name : ext.name;
            if (!ext.m_stack && seen.Contains(name))
            {
                continue;
            }
            seen.Add(name);
            count++;
        }
        return count;
    }
}

public partial class EffectArea : MonoBehaviour
{
    [Flags]
    public enum Type
    {
        None = 0,
        PlayerBase = 4,
        Burning = 8
    }

    public static List<EffectArea> s_allAreas = new List<EffectArea>();

    public Type m_type = Type.None;
    public float m_radius = 10f;

    public virtual void Awake()
    {
        s_allAreas.Add(this);
    }

    public virtual void OnDestroy()
    {
        s_allAreas.Remove(this);
    }

    public static EffectArea IsPointInsideArea(Vector3 p, Type type, float radius = 0f)
    {
        foreach (EffectArea area in s_allAreas)
        {
            if (area != null && (area.m_type & type) != 0
                && Vector3.Distance(area.transform.position, p) <= area.m_radius + radius)
            {
                return area;
            }
        }
        return null;
    }
}

public partial class ZSyncTransform : MonoBehaviour
{
    public bool m_syncPosition = true;
    public bool m_syncRotation = true;
    public bool m_syncScale;
    public bool m_syncBodyVelocity;
    public bool m_characterParentSync;
}

public partial class DisableInPlacementGhost : MonoBehaviour
{
    public List<GameObject> m_objects = new List<GameObject>();
    public List<Behaviour> m_components = new List<Behaviour>();
}

public partial class UIInputHandler : MonoBehaviour
{
}
