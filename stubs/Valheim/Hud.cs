// Stand-ins for the game's HUD pieces (Hud, HotkeyBar, TextsDialog, MessageHud, Chat, Minimap): plain UI objects; messages print to standard output.
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public partial class Hud : MonoBehaviour
{
    public static Hud instance;

    public GameObject m_rootObject;
    public RectTransform m_healthPanel;
    public RectTransform m_healthBarRoot;
    public RectTransform m_staminaBar2Root;
    public RectTransform m_eitrBarRoot;
    public RectTransform m_adrenalineBarRoot;
    public Image m_foodIcon;
    public TMP_Text m_healthText;
    public RectTransform m_gpRoot;
    public TMP_Text m_gpName;
    public TMP_Text m_gpCooldown;
    public Image m_gpIcon;
    public RectTransform m_statusEffectListRoot;

    private float m_staminaFlashTimer;
    private float m_eitrFlashTimer;

    public virtual void Awake()
    {
        instance = this;
        m_rootObject = InventoryGui.NewUi("hudroot", transform);
        m_healthPanel = InventoryGui.NewUi("HealthPanel", m_rootObject.transform).GetComponent<RectTransform>();
        m_healthBarRoot = InventoryGui.NewUi("HealthBar", m_healthPanel).GetComponent<RectTransform>();
        m_staminaBar2Root = InventoryGui.NewUi("StaminaBar", m_rootObject.transform).GetComponent<RectTransform>();
        m_eitrBarRoot = InventoryGui.NewUi("EitrBar", m_rootObject.transform).GetComponent<RectTransform>();
        m_adrenalineBarRoot = InventoryGui.NewUi("AdrenalineBar", m_rootObject.transform).GetComponent<RectTransform>();
        m_foodIcon = InventoryGui.NewUi("FoodIcon", m_healthPanel).AddComponent<Image>();
        m_healthText = InventoryGui.NewText("HealthText", m_healthPanel);
        m_gpRoot = InventoryGui.NewUi("GuardianPower", m_rootObject.transform).GetComponent<RectTransform>();
        m_gpName = InventoryGui.NewText("Name", m_gpRoot);
        m_gpCooldown = InventoryGui.NewText("TimeText", m_gpRoot);
        m_gpIcon = InventoryGui.NewUi("Icon", m_gpRoot).AddComponent<Image>();
        m_statusEffectListRoot = InventoryGui.NewUi("StatusEffects", m_rootObject.transform).GetComponent<RectTransform>();
        GameObject hotkeyBar = InventoryGui.NewUi("HotKeyBar", m_rootObject.transform);
        hotkeyBar.AddComponent<HotkeyBar>();
    }

    public virtual void OnDestroy()
    {
        if (instance == this)
        {
            instance = null;
        }
    }

    public virtual void Update()
    {
        Player player = Player.m_localPlayer;
        if (player == null)
        {
            return;
        }
        m_staminaFlashTimer = Mathf.Max(0f, m_staminaFlashTimer - Time.deltaTime);
        m_eitrFlashTimer = Mathf.Max(0f, m_eitrFlashTimer - Time.deltaTime);
        UpdateHealth(player);
        UpdateGuardianPower(player);
        List<StatusEffect> effects = new List<StatusEffect>();
        if (player.GetSEMan() != null)
        {
            player.GetSEMan().GetHUDStatusEffects(effects);
        }
        UpdateStatusEffects(effects);
    }

    private void UpdateHealth(Player player)
    {
        if (m_healthText != null)
        {
            m_healthText.text = Mathf.CeilToInt(player.GetHealth()).ToString();
        }
    }

    /// <summary>
    /// The body is empty, so the guardian power panel built in Awake is never filled in. The game's
    /// HUD shows the power's name, icon and cooldown here.
    /// </summary>
    private void UpdateGuardianPower(Player player)
    {
    }

    /// <summary>
    /// The body is empty, so the list Update gathers is dropped and no status effect icons appear.
    /// The game's HUD draws one entry per effect.
    /// </summary>
    private void UpdateStatusEffects(List<StatusEffect> statusEffects)
    {
    }

    public void StaminaBarEmptyFlash()
    {
        m_staminaFlashTimer = 1f;
    }

    public void EitrBarEmptyFlash()
    {
        m_eitrFlashTimer = 1f;
    }
}

public partial class HotkeyBar : MonoBehaviour
{
    private partial class ElementData
    {
        public GameObject m_go;
        public Image m_icon;
        public TMP_Text m_amount;
    }

    private List<ElementData> m_elements = new List<ElementData>();

    public virtual void Update()
    {
        Player player = Player.m_localPlayer;
        if (player == null)
        {
            return;
        }
        while (m_elements.Count < 8)
        {
            ElementData element = new ElementData();
            element.m_go = InventoryGui.NewUi("Element" + m_elements.Count, transform);
            element.m_icon = InventoryGui.NewUi("icon", element.m_go.transform).AddComponent<Image>();
            element.m_amount = InventoryGui.NewText("amount", element.m_go.transform);
            m_elements.Add(element);
        }
    }
}

public partial class TextsDialog : MonoBehaviour
{
    public partial class TextInfo
    {
        public string m_topic;
        public string m_text;
        public Sprite m_icon;

        public TextInfo(string topic, string text, Sprite icon = null)
        {
            m_topic = topic;
            m_text = text;
            m_icon = icon;
        }
    }

    public static TextsDialog instance;

    private List<TextInfo> m_texts = new List<TextInfo>();

    public virtual void Awake()
    {
        instance = this;
    }

    public void Setup(Player player)
    {
        m_texts.Clear();
        AddActiveEffects(player);
    }

    private void AddActiveEffects(Player player)
    {
        System.Text.StringBuilder sb = new System.Text.StringBuilder();
        if (player != null && player.GetSEMan() != null)
        {
            foreach (StatusEffect se in player.GetSEMan().GetStatusEffects())
            {
                sb.Append("<color=orange>" + se.m_name + "</color>\n");
                sb.Append(se.GetTooltipString());
                sb.Append("\n\n");
            }
        }
        m_texts.Insert(0, new TextInfo("$inventory_activeeffects", sb.ToString()));
    }
}

public partial class MessageHud : MonoBehaviour
{
    public enum MessageType
    {
        TopLeft = 1,
        Center = 2
    }

    public static MessageHud instance;

    public virtual void Awake()
    {
        instance = this;
    }

    public void ShowMessage(MessageType type, string text, int amount = 0, Sprite icon = null, bool showVolumeZero = false, bool forceShow = false)
    {
        string shown = Localization.instance != null ? Localization.instance.Localize(text) : text;
        if (amount > 1)
        {
            shown += " x" + amount;
        }
        System.Console.WriteLine("[Message " + type + "] " + shown);
    }
}

public partial class Chat : Terminal
{
    public static Chat instance;

    private bool m_hasFocus;

    public override void Awake()
    {
        base.Awake();
        instance = this;
    }

    public bool HasFocus()
    {
        // Nothing in this stub ever sets m_hasFocus, so this always returns false. The game's Chat
        // reports whether its input field has focus.
        return m_hasFocus;
    }
}

public partial class Minimap : MonoBehaviour
{
    public enum PinType
    {
        Icon0,
        Icon2 = 2,
        Boss = 9,
        Player
    }

    public enum MapMode
    {
        None,
        Small,
        Large
    }

    public partial class PinData
    {
        public string m_name;
        public PinType m_type;
        public Sprite m_icon;
        public Vector3 m_pos;
        public bool m_save;
        public bool m_checked;
        public long m_ownerID;
        public Splatform.PlatformUserID m_author;
    }

    public static Minimap instance;

    public GameObject m_smallRoot;
    public TMP_Text m_biomeNameSmall;
    public Image m_mapImageSmall;
    public GameObject m_largeRoot;
    public RectTransform m_pinRootSmall;
    public RectTransform m_pinRootLarge;
    private List<PinData> m_pins = new List<PinData>();
    private MapMode m_mode = MapMode.Small;

    public virtual void Awake()
    {
        instance = this;
        m_smallRoot = InventoryGui.NewUi("small", transform);
        m_largeRoot = InventoryGui.NewUi("large", transform);
        m_largeRoot.SetActive(false);
        m_biomeNameSmall = InventoryGui.NewText("biome", m_smallRoot.transform);
        m_mapImageSmall = InventoryGui.NewUi("map", m_smallRoot.transform).AddComponent<Image>();
        m_pinRootSmall = InventoryGui.NewUi("pins", m_smallRoot.transform).GetComponent<RectTransform>();
        m_pinRootLarge = InventoryGui.NewUi("pins", m_largeRoot.transform).GetComponent<RectTransform>();
    }

    public virtual void OnDestroy()
    {
        if (instance == this)
        {
            instance = null;
        }
    }

    /// <summary>
    /// The body is empty and nothing else assigns m_mode, so the map stays Small and IsOpen always
    /// returns false. The game's Minimap switches between small and large on input.
    /// </summary>
    public virtual void Update()
    {
    }

    public static bool IsOpen()
    {
        return instance != null && instance.m_mode == MapMode.Large;
    }

    public PinData AddPin(Vector3 pos, PinType type, string name, bool save, bool isChecked, long ownerID = 0L, Splatform.PlatformUserID author = default(Splatform.PlatformUserID))
    {
        PinData pin = new PinData();
        pin.m_pos = pos;
        pin.m_type = type;
        pin.m_name = name;
        pin.m_save = save;
        pin.m_checked = isChecked;
        pin.m_ownerID = ownerID;
        pin.m_author = author;
        m_pins.Add(pin);
        return pin;
    }

    public void RemovePin(PinData pin)
    {
        m_pins.Remove(pin);
    }

    /// <summary>
    /// showMap is ignored and the pin is always added. In the game, passing true also opens the
    /// large map.
    /// </summary>
    public void DiscoverLocation(Vector3 pos, PinType type, string name, bool showMap)
    {
        AddPin(pos, type, name, true, false, 0L);
    }
}
