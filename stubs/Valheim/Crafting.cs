// Stand-ins for the game's Recipe, Piece, PieceTable and CraftingStation classes: plain, only what src/ calls.
using System;
using System.Collections.Generic;
using UnityEngine;

public partial class Recipe : ScriptableObject
{
    public ItemDrop m_item;
    public int m_amount = 1;
    public bool m_enabled = true;
    public float m_qualityResultAmountMultiplier = 1f;
    public CraftingStation m_craftingStation;
    public CraftingStation m_repairStation;
    public int m_minStationLevel = 1;
    public bool m_requireOnlyOneIngredient;
    public Piece.Requirement[] m_resources = new Piece.Requirement[0];

    public CraftingStation GetRequiredStation(int quality)
    {
        if (m_craftingStation != null)
        {
            return m_craftingStation;
        }
        return quality > 1 ? m_repairStation : null;
    }

    // Each quality above 1 needs one station level more.
    public int GetRequiredStationLevel(int quality)
    {
        return Mathf.Max(1, m_minStationLevel) + quality - 1;
    }
}

public partial class Piece : MonoBehaviour, Hoverable
{
    public enum PieceCategory
    {
        Misc = 0,
        Crafting = 1,
        Meads = 7
    }

    [Flags]
    public enum UsageTagFlags
    {
        None = 0,
        Food = 1
    }

    [Serializable]
    public partial class Requirement
    {
        public ItemDrop m_resItem;
        public int m_amount = 1;
        public int m_extraAmountOnlyOneIngredient;
        public int m_amountPerLevel = 1;
        public bool m_recover = true;
        public bool m_upgraderResource;

        // An upgrader resource (an idol) costs its flat amount at any quality.
        public int GetAmount(int qualityLevel)
        {
            if (qualityLevel <= 1 || m_upgraderResource)
            {
                return m_amount;
            }
            return (qualityLevel - 1) * m_amountPerLevel;
        }
    }

    public static List<Piece> s_allPieces = new List<Piece>();

    public string m_name = "";
    public string m_description = "";
    public Sprite m_icon;
    public string m_dlc = "";
    public PieceCategory m_category;
    public UsageTagFlags m_usage;
    public bool m_groundPiece;
    public bool m_groundOnly;
    public bool m_cultivatedGroundOnly;
    public bool m_waterPiece;
    public bool m_clipEverything;
    public bool m_noInWater;
    public bool m_notOnWood;
    public bool m_notOnTiltingSurface;
    public bool m_inCeilingOnly;
    public bool m_notOnFloor;
    public bool m_onlyInTeleportArea;
    public bool m_allowedInDungeons;
    public bool m_canBeRemoved = true;
    public bool m_randomInitBuildRotation;
    public CraftingStation m_craftingStation;
    public Requirement[] m_resources = new Requirement[0];

    public virtual void Awake()
    {
        s_allPieces.Add(this);
    }

    public virtual void OnDestroy()
    {
        s_allPieces.Remove(this);
    }

    /// <summary>
    /// This gives only the localized name, whereas the game's hover text also carries the prompt to
    /// use the piece.
    /// </summary>
    public string GetHoverText()
    {
        return GetHoverName();
    }

    public string GetHoverName()
    {
        return Localization.instance != null ? Localization.instance.Localize(m_name) : m_name;
    }
}

public partial class PieceTable : MonoBehaviour
{
    public List<GameObject> m_pieces = new List<GameObject>();
}

public partial class CraftingStation : MonoBehaviour, Hoverable, Interactable
{
    public static List<CraftingStation> m_allStations = new List<CraftingStation>();

    public string m_name = "";
    public Sprite m_icon;
    public float m_discoverRange = 4f;
    public float m_rangeBuild = 10f;
    public float m_useDistance = 2f;
    public bool m_craftRequireRoof = true;
    public bool m_craftRequireFire = true;
    public EffectList m_craftItemEffects = new EffectList();
    public EffectList m_craftItemDoneEffects = new EffectList();
    public EffectList m_craftItemDoneFailEffects = new EffectList();
    public bool m_upgrader;

    public virtual void Start()
    {
        if (!m_allStations.Contains(this))
        {
            m_allStations.Add(this);
        }
    }

    public virtual void OnDestroy()
    {
        m_allStations.Remove(this);
    }

    // As in the game: level 1, plus one for each extension built next to the station.
    public int GetLevel(bool checkExtensions = true)
    {
        return 1 + StationExtension.CountExtensions(this);
    }

    public string GetHoverText()
    {
        return GetHoverName();
    }

    public string GetHoverName()
    {
        return Localization.instance != null ? Localization.instance.Localize(m_name) : m_name;
    }

    public bool Interact(Humanoid user, bool repeat, bool alt)
    {
        // This stub opens crafting at once, with no check of use distance, roof or fire, and
        // always returns true, whereas the game checks m_craftRequireRoof and m_craftRequireFire
        // before opening.
        Player player = user as Player;
        if (player != null && InventoryGui.instance != null)
        {
            player.SetCraftingStation(this);
            InventoryGui.instance.Show(null);
        }
        return true;
    }
}
