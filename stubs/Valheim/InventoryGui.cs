// Stand-in for the game's crafting and inventory screen (InventoryGui: UpdateRecipeList -> AddRecipeToList, UpdateRecipe -> DoCrafting, OnCraftPressed), with InventoryGrid, InventoryElement and UITooltip: plain UI objects, no rendering.
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public partial class InventoryGui : MonoBehaviour
{
    public static InventoryGui instance;

    // One row of the recipe list; src/ reads its properties by name.
    public partial class RecipeDataPair
    {
        public Recipe Recipe { get; private set; }
        public ItemDrop.ItemData ItemData { get; private set; }
        public GameObject InterfaceElement { get; private set; }
        public bool CanCraft { get; private set; }

        public RecipeDataPair(Recipe recipe, ItemDrop.ItemData data, GameObject element, bool canCraft)
        {
            Recipe = recipe;
            ItemData = data;
            InterfaceElement = element;
            CanCraft = canCraft;
        }
    }

    public RectTransform m_recipeListRoot;
    public float m_recipeListSpace = 30f;
    public GameObject m_recipeElementPrefab;
    public Button m_tabCraft;
    public Button m_tabUpgrade;
    public Image m_craftingStationIcon;
    public TMP_Text m_craftingStationName;
    public TMP_Text m_recipeName;
    public TMP_Text m_recipeDecription;
    public Image m_recipeIcon;
    public TMP_Text m_itemCraftType;
    public TMP_Text m_minStationLevelText;
    public Image m_minStationLevelIcon;
    public GameObject[] m_recipeRequirementList = new GameObject[0];
    public Button m_craftButton;
    public Button m_craftCancelButton;
    public GameObject CraftingVibration;
    public EffectList m_craftItemEffects = new EffectList();
    public float m_craftDuration = 2f;
    public InventoryGrid m_playerGrid;
    public InventoryGrid m_containerGrid;
    public GameObject m_inventoryRoot;

    protected RectTransform m_info;
    private Color m_minStationLevelBasecolor = Color.white;
    private float m_recipeListBaseSize = 300f;
    private List<RecipeDataPair> m_availableRecipes = new List<RecipeDataPair>();
    private RecipeDataPair m_selectedRecipe;
    private Recipe m_craftRecipe;
    private ItemDrop.ItemData m_craftUpgradeItem;
    private int m_craftVariant;
    private bool m_multiCrafting;
    private bool m_touchMultiCrafting;
    private float m_craftTimer = -1f;
    private Container m_currentContainer;
    private bool m_visible;
    private bool m_upgradeTab;

    public virtual void Awake()
    {
        instance = this;
        m_info = NewUi("Info", transform).GetComponent<RectTransform>();
        m_recipeListRoot = NewUi("RecipeList", transform).GetComponent<RectTransform>();
        m_tabCraft = NewUi("TabCraft", transform).AddComponent<Button>();
        m_tabUpgrade = NewUi("TabUpgrade", transform).AddComponent<Button>();
        m_craftingStationIcon = NewUi("StationIcon", transform).AddComponent<Image>();
        m_craftingStationName = NewText("StationName", transform);
        m_recipeName = NewText("RecipeName", transform);
        m_recipeDecription = NewText("RecipeDescription", transform);
        m_recipeIcon = NewUi("RecipeIcon", transform).AddComponent<Image>();
        m_itemCraftType = NewText("ItemCraftType", transform);
        m_minStationLevelText = NewText("MinStationLevel", transform);
        m_minStationLevelIcon = NewUi("MinStationLevelIcon", transform).AddComponent<Image>();
        GameObject craftButton = NewUi("CraftButton", transform);
        m_craftButton = craftButton.AddComponent<Button>();
        craftButton.AddComponent<UITooltip>();
        NewText("Text", craftButton.transform);
        m_craftCancelButton = NewUi("CraftCancelButton", transform).AddComponent<Button>();
        m_recipeRequirementList = new GameObject[4];
        for (int i = 0; i < m_recipeRequirementList.Length; i++)
        {
            GameObject row = NewUi("Requirement" + i, transform);
            NewUi("res_icon", row.transform).AddComponent<Image>();
            NewText("res_name", row.transform);
            NewText("res_amount", row.transform);
            row.AddComponent<UITooltip>();
            m_recipeRequirementList[i] = row;
        }
        m_recipeElementPrefab = NewUi("RecipeElement", null);
        m_recipeElementPrefab.SetActive(false);
        NewUi("icon", m_recipeElementPrefab.transform).AddComponent<Image>();
        NewText("name", m_recipeElementPrefab.transform);
        NewText("QualityLevel", m_recipeElementPrefab.transform);
        NewUi("Durability", m_recipeElementPrefab.transform);
        NewUi("selected", m_recipeElementPrefab.transform);
        m_inventoryRoot = NewUi("Root", transform);
        m_playerGrid = NewUi("PlayerGrid", transform).AddComponent<InventoryGrid>();
        m_containerGrid = NewUi("ContainerGrid", transform).AddComponent<InventoryGrid>();
        m_recipeListBaseSize = 300f;
    }

    internal static GameObject NewUi(string name, Transform parent)
    {
        GameObject go = new GameObject(name, typeof(RectTransform));
        if (parent != null)
        {
            go.transform.SetParent(parent, false);
        }
        return go;
    }

    internal static TMP_Text NewText(string name, Transform parent)
    {
        return NewUi(name, parent).AddComponent<TextMeshProUGUI>();
    }

    public virtual void OnDestroy()
    {
        if (instance == this)
        {
            instance = null;
        }
    }

    public static bool IsVisible()
    {
        return instance != null && instance.m_visible;
    }

    /// <summary>
    /// activeGroup is ignored.
    /// </summary>
    public void Show(Container container, int activeGroup = 1)
    {
        m_visible = true;
        m_currentContainer = container;
        m_upgradeTab = false;
        UpdateCraftingPanel(false);
    }

    public void Hide()
    {
        m_visible = false;
        m_currentContainer = null;
        m_craftTimer = -1f;
    }

    public bool InCraftTab()
    {
        return !m_upgradeTab;
    }

    public bool InUpradeTab()
    {
        return m_upgradeTab;
    }

    public void OnTabUpgradePressed()
    {
        m_upgradeTab = true;
        UpdateCraftingPanel(false);
    }

    public virtual void Update()
    {
        if (!m_visible)
        {
            return;
        }
        Player player = Player.m_localPlayer;
        if (player == null)
        {
            return;
        }
        UpdateRecipe(player, Time.deltaTime);
        if (m_playerGrid != null)
        {
            m_playerGrid.UpdateInventory(player.GetInventory(), player, null);
        }
        if (m_containerGrid != null && m_currentContainer != null)
        {
            m_containerGrid.UpdateInventory(m_currentContainer.GetInventory(), player, null);
        }
    }

    /// <summary>
    /// This lists every enabled recipe whose station name matches, or that needs no station. The
    /// game also requires the player to know the recipe and the station to be of the needed level.
    /// </summary>
    private void UpdateCraftingPanel(bool focusView1 = false)
    {
        Player player = Player.m_localPlayer;
        List<Recipe> recipes = new List<Recipe>();
        if (player != null && ObjectDB.instance != null)
        {
            CraftingStation station = player.GetCurrentCraftingStation();
            foreach (Recipe recipe in ObjectDB.instance.m_recipes)
            {
                if (recipe == null || !recipe.m_enabled || recipe.m_item == null)
                {
                    continue;
                }
                string needed = recipe.m_craftingStation != null ? recipe.m_craftingStation.m_name : null;
                string current = station != null ? station.m_name : null;
                if (needed == null || needed == current)
                {
                    recipes.Add(recipe);
                }
            }
        }
        UpdateRecipeList(recipes);
    }

    public void UpdateRecipeList(List<Recipe> recipes)
    {
        Player player = Player.m_localPlayer;
        foreach (RecipeDataPair pair in m_availableRecipes)
        {
            if (pair.InterfaceElement != null)
            {
                UnityEngine.Object.Destroy(pair.InterfaceElement);
            }
        }
        m_availableRecipes.Clear();
        if (player == null)
        {
            return;
        }
        foreach (Recipe recipe in recipes)
        {
            if (InCraftTab())
            {
                bool canCraft = player.HaveRequirements(recipe, false, 1, 1);
                AddRecipeToList(player, recipe, null, canCraft);
            }
            else
            {
                foreach (ItemDrop.ItemData item in player.GetInventory().GetAllItems())
                {
                    if (item.m_shared.m_name == recipe.m_item.m_itemData.m_shared.m_name
                        && item.m_quality < item.m_shared.m_maxQuality)
                    {
                        bool canCraft = player.HaveRequirements(recipe, false, item.m_quality + 1, 1);
                        AddRecipeToList(player, recipe, item, canCraft);
                    }
                }
            }
        }
        if (m_recipeListRoot != null)
        {
            float size = Mathf.Max(m_recipeListBaseSize, m_availableRecipes.Count * m_recipeListSpace);
            m_recipeListRoot.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, size);
        }
        // The selected recipe stays selected, on its item if that is still listed.
        RecipeDataPair selected = m_selectedRecipe;
        m_selectedRecipe = selected == null ? null
            : m_availableRecipes.Find(p => p.Recipe == selected.Recipe && p.ItemData == selected.ItemData)
            ?? m_availableRecipes.Find(p => p.Recipe == selected.Recipe);
        if (m_selectedRecipe == null && m_availableRecipes.Count > 0)
        {
            m_selectedRecipe = m_availableRecipes[0];
        }
    }

    private void AddRecipeToList(Player player, Recipe recipe, ItemDrop.ItemData item, bool canCraft)
    {
        GameObject element = UnityEngine.Object.Instantiate(m_recipeElementPrefab, m_recipeListRoot);
        element.SetActive(true);
        element.name = recipe.name;
        ItemDrop.ItemData shown = item != null ? item : recipe.m_item.m_itemData;
        Transform icon = element.transform.Find("icon");
        if (icon != null)
        {
            icon.GetComponent<Image>().sprite = shown.GetIcon();
        }
        Transform name = element.transform.Find("name");
        if (name != null)
        {
            string text = Localization.instance != null ? Localization.instance.Localize(shown.m_shared.m_name) : shown.m_shared.m_name;
            name.GetComponent<TMP_Text>().text = text;
        }
        Transform quality = element.transform.Find("QualityLevel");
        if (quality != null)
        {
            quality.GetComponent<TMP_Text>().text = (item != null ? item.m_quality + 1 : 1).ToString();
        }
        m_availableRecipes.Add(new RecipeDataPair(recipe, item, element, canCraft));
    }

    public List<RecipeDataPair> GetAvailableRecipes()
    {
        return m_availableRecipes;
    }

    public void SelectRecipe(Recipe recipe, ItemDrop.ItemData item = null)
    {
        m_selectedRecipe = m_availableRecipes.Find(p => p.Recipe == recipe && (item == null || p.ItemData == item));
    }

    public void UpdateRecipe(Player player, float dt)
    {
        if (m_selectedRecipe != null && m_selectedRecipe.Recipe != null)
        {
            Recipe recipe = m_selectedRecipe.Recipe;
            ItemDrop.ItemData shown = m_selectedRecipe.ItemData != null ? m_selectedRecipe.ItemData : recipe.m_item.m_itemData;
            int quality = m_selectedRecipe.ItemData != null ? m_selectedRecipe.ItemData.m_quality + 1 : 1;
            if (m_recipeName != null)
            {
                m_recipeName.text = Localization.instance.Localize(shown.m_shared.m_name);
            }
            if (m_recipeDecription != null)
            {
                m_recipeDecription.text = ItemDrop.ItemData.GetTooltip(shown, quality, true, shown.m_worldLevel, -1, false);
            }
            int row = 0;
            foreach (Piece.Requirement req in recipe.m_resources)
            {
                if (row >= m_recipeRequirementList.Length)
                {
                    break;
                }
                if (SetupRequirement(m_recipeRequirementList[row].transform, req, player, true, quality, 1))
                {
                    row++;
                }
            }
            for (; row < m_recipeRequirementList.Length; row++)
            {
                HideRequirement(m_recipeRequirementList[row].transform);
            }
            if (m_craftButton != null)
            {
                m_craftButton.interactable = player.HaveRequirements(recipe, false, quality, 1) || player.NoCostCheat();
            }
        }
        if (m_craftTimer >= 0f)
        {
            m_craftTimer += dt;
            if (m_craftTimer > m_craftDuration)
            {
                m_craftTimer = -1f;
                DoCrafting(player);
            }
        }
    }

    public void OnCraftPressed()
    {
        if (m_selectedRecipe == null || m_selectedRecipe.Recipe == null)
        {
            return;
        }
        Player player = Player.m_localPlayer;
        if (player == null)
        {
            return;
        }
        m_craftRecipe = m_selectedRecipe.Recipe;
        m_craftUpgradeItem = m_selectedRecipe.ItemData;
        m_craftVariant = 0;
        m_multiCrafting = false;
        m_craftTimer = 0f;
    }

    public void DoCrafting(Player player)
    {
        Recipe recipe = m_craftRecipe;
        if (recipe == null || player == null || recipe.m_item == null)
        {
            return;
        }
        ItemDrop.ItemData upgrade = m_craftUpgradeItem;
        int quality = upgrade != null ? upgrade.m_quality + 1 : 1;
        bool free = player.NoCostCheat();
        if (!free && !player.HaveRequirements(recipe, false, quality, 1))
        {
            return;
        }
        Inventory inventory = player.GetInventory();
        int variant = m_craftVariant;
        if (upgrade != null)
        {
            // As in the game, an upgrade takes the old item away and makes a new one of the next quality.
            if (!inventory.ContainsItem(upgrade))
            {
                return;
            }
            variant = upgrade.m_variant;
            player.UnequipItem(upgrade);
            inventory.RemoveItem(upgrade);
        }
        string prefabName = recipe.m_item.gameObject.name;
        ItemDrop.ItemData crafted = inventory.AddItem(prefabName, recipe.m_amount, quality, variant, player.GetPlayerID(), player.GetPlayerName(), false, 0);
        if (crafted == null)
        {
            return;
        }
        if (!free)
        {
            player.ConsumeResources(recipe.m_resources, quality, -1, 1);
        }
        player.Message(MessageHud.MessageType.TopLeft, "$msg_crafted " + Localization.instance.Localize(recipe.m_item.m_itemData.m_shared.m_name), 0, null);
        m_craftUpgradeItem = null;
        UpdateCraftingPanel(false);
    }

    /// <summary>
    /// The amount text is always shown in its default colour. The game's version turns the amount
    /// red when the player lacks enough of the resource.
    /// </summary>
    public static bool SetupRequirement(Transform elementRoot, Piece.Requirement req, Player player, bool craft, int quality, int craftMultiplier = 1)
    {
        if (elementRoot == null)
        {
            return false;
        }
        if (req == null || req.m_resItem == null)
        {
            elementRoot.gameObject.SetActive(false);
            return false;
        }
        int amount = req.GetAmount(quality) * craftMultiplier;
        if (amount <= 0)
        {
            elementRoot.gameObject.SetActive(false);
            return false;
        }
        elementRoot.gameObject.SetActive(true);
        Transform icon = elementRoot.Find("res_icon");
        if (icon != null && icon.GetComponent<Image>() != null)
        {
            icon.GetComponent<Image>().sprite = req.m_resItem.m_itemData.GetIcon();
        }
        Transform name = elementRoot.Find("res_name");
        if (name != null && name.GetComponent<TMP_Text>() != null)
        {
            name.GetComponent<TMP_Text>().text = Localization.instance.Localize(req.m_resItem.m_itemData.m_shared.m_name);
        }
        Transform amountText = elementRoot.Find("res_amount");
        if (amountText != null && amountText.GetComponent<TMP_Text>() != null)
        {
            amountText.GetComponent<TMP_Text>().text = amount.ToString();
        }
        return true;
    }

    public static void HideRequirement(Transform elementRoot)
    {
        if (elementRoot != null)
        {
            elementRoot.gameObject.SetActive(false);
        }
    }
}

public partial class InventoryGrid : MonoBehaviour
{
    public Inventory m_inventory;

    private List<InventoryElement> m_elements = new List<InventoryElement>();

    public Inventory GetInventory()
    {
        return m_inventory;
    }

    public void UpdateInventory(Inventory inventory, Player player, ItemDrop.ItemData dragItem)
    {
        m_inventory = inventory;
        UpdateGui(player, dragItem);
    }

    public void UpdateGui(Player player, ItemDrop.ItemData dragItem)
    {
        if (m_inventory == null)
        {
            return;
        }
        while (m_elements.Count < m_inventory.GetWidth() * m_inventory.GetHeight())
        {
            GameObject go = InventoryGui.NewUi("Element", transform);
            InventoryElement element = new InventoryElement();
            element.m_go = go;
            element.m_pos = new Vector2i(m_elements.Count % m_inventory.GetWidth(), m_elements.Count / m_inventory.GetWidth());
            element.m_icon = InventoryGui.NewUi("icon", go.transform).AddComponent<Image>();
            element.m_amount = InventoryGui.NewText("amount", go.transform);
            element.m_quality = InventoryGui.NewText("quality", go.transform);
            element.m_tooltip = go.AddComponent<UITooltip>();
            m_elements.Add(element);
        }
        foreach (InventoryElement element in m_elements)
        {
            element.m_used = false;
            element.m_icon.gameObject.SetActive(false);
        }
        foreach (ItemDrop.ItemData item in m_inventory.GetAllItems())
        {
            InventoryElement element = GetElement(item.m_gridPos.x, item.m_gridPos.y, m_inventory.GetWidth());
            if (element == null)
            {
                continue;
            }
            element.m_used = true;
            element.m_icon.gameObject.SetActive(true);
            element.m_icon.sprite = item.GetIcon();
            element.m_amount.text = item.m_stack > 1 ? item.m_stack.ToString() : "";
            element.m_quality.text = item.m_shared.m_maxQuality > 1 ? item.m_quality.ToString() : "";
            CreateItemTooltip(item, element.m_tooltip);
        }
    }

    private InventoryElement GetElement(int x, int y, int width)
    {
        int index = y * width + x;
        return index >= 0 && index < m_elements.Count ? m_elements[index] : null;
    }

    private void CreateItemTooltip(ItemDrop.ItemData item, UITooltip tooltip)
    {
        if (tooltip != null)
        {
            tooltip.Set(item.m_shared.m_name, item.GetTooltip(-1));
        }
    }
}

// Stand-in for the game's inventory slot element type, read by reflection in src/.
public partial class InventoryElement
{
    public Vector2i m_pos;
    public GameObject m_go;
    public Image m_icon;
    public TMP_Text m_amount;
    public TMP_Text m_quality;
    public UITooltip m_tooltip;
    public bool m_used;
}

public partial class UITooltip : MonoBehaviour
{
    public static UITooltip m_current;

    public string m_topic = "";
    public string m_text = "";
    public RectTransform m_anchor;

    /// <summary>
    /// fixedPosition is ignored and no tooltip is shown. Only the stored topic, text and anchor
    /// change.
    /// </summary>
    public void Set(string topic, string text, RectTransform anchor = null, Vector2 fixedPosition = default(Vector2))
    {
        m_topic = topic;
        m_text = text;
        if (anchor != null)
        {
            m_anchor = anchor;
        }
    }

    /// <summary>
    /// This only clears m_current, because the stub never creates a tooltip object to hide.
    /// </summary>
    public static void HideTooltip()
    {
        m_current = null;
    }
}
