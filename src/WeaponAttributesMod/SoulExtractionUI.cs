/*
 * Builds a Unity UI overlay through Jotunn's GUIManager for the local player, shows one clickable
 * card per inventory item whose enchant level is above 0, and on Confirm moves that item's enchant
 * into a filled soul crystal. OpenForPlayer checks the inventory first, then builds the canvas
 * once with EnsureBuilt, then refreshes the texts, rebuilds the cards and colours the selection
 * before showing the overlay and blocking game input. State lives in static fields: the canvas
 * objects, the player the screen was opened for, the selected weapon and a flag recording whether
 * this screen holds an input block. Close, DestroyUI and UpdateTick each clear that flag and call
 * BlockInput(false), so one block is released exactly once. UpdateTick, when polled each frame,
 * closes the screen on Escape or when its player is gone or dead. OnConfirmClicked checks the
 * inventory again before it spends a crystal and strips the weapon.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Jotunn.Managers;

namespace WeaponAttributesMod
{
    /// <summary>
    /// Soul Extraction screen, opened by right-clicking an Empty Soul Crystal. It lists the
    /// player's enchanted weapons; confirming moves the chosen weapon's soul (boss and enchant
    /// level) into a Sealed Soul Crystal and breaks the weapon to 0 durability. The canvas is built
    /// once and reused; the weapon cards are rebuilt on every open.
    /// </summary>
    public static class SoulExtractionUI
    {
        /// <summary>
        /// Per-weapon card references that selection changes recolor.
        /// </summary>
        private class WeaponCard
        {
            /// <summary>
            /// The inventory item this card stands for; UpdateSelectionVisuals compares it by
            /// reference with s_selectedWeapon.
            /// </summary>
            public ItemDrop.ItemData Weapon;
            /// <summary>
            /// Destroying Root on the next rebuild also removes the inner background, icon and
            /// labels under it.
            /// </summary>
            public GameObject Root;
            /// <summary>
            /// OuterBorder and CardBg are the two Images whose colours mark the selected card.
            /// </summary>
            public Image OuterBorder;
            public Image CardBg;
        }

        // The soul burns its former wielder for 3 seconds, as the empty crystal's description says.
        private const float ExtractionBacklashSeconds = 3f;

        // The card area below the header and above the warning line and footer buttons.
        private const float PanelWidth = 980f;
        private const float PanelHeight = 760f;
        /// <summary>
        /// Top edge of the card area, measured down from the panel's top, below the subtitle placed
        /// at -86.
        /// </summary>
        private const float ListTop = -128f;
        /// <summary>
        /// Height the rows share. Five rows fit at full height: (470 - 4 × 10) / 5 = 86, so up to
        /// ten weapons get CardMaxHeight and more make every row shorter.
        /// </summary>
        private const float ListHeight = 470f;
        private const int ListColumns = 2;
        private const float CardMaxHeight = 86f;
        private const float CardGap = 10f;

        /// <summary>
        /// Null until EnsureBuilt runs and again after DestroyUI; kept across scene loads.
        /// </summary>
        private static GameObject s_canvasRootObj;
        /// <summary>
        /// EnsureBuilt treats a null overlay as "not built" and rebuilds the whole canvas.
        /// </summary>
        private static GameObject s_rootOverlay;
        private static RectTransform s_listRt;
        private static Text s_headerTitle;
        private static Text s_headerSubtitle;
        private static Text s_warningText;
        private static Button s_confirmButton;
        private static Text s_confirmButtonText;
        private static Text s_cancelButtonText;
        private static Font s_bodyFont;
        private static Font s_boldFont;
        /// <summary>
        /// Raw open flag; IsOpen also requires the overlay to exist and be active.
        /// </summary>
        private static bool s_isOpen;
        /// <summary>
        /// True while this screen holds one GUIManager.BlockInput(true) that has not yet been
        /// released.
        /// </summary>
        private static bool s_hasInputBlock;
        /// <summary>
        /// Player the screen was opened for; UpdateTick and OnConfirmClicked read it, and Close
        /// clears it.
        /// </summary>
        private static Player s_player;
        /// <summary>
        /// Null means nothing is chosen, which keeps the Confirm button non-interactable.
        /// </summary>
        private static ItemDrop.ItemData s_selectedWeapon;
        private static readonly List<WeaponCard> s_cards = new List<WeaponCard>();

        public static bool IsOpen
        {
            get
            {
                // An overlay hidden or destroyed elsewhere reads as closed, so UpdateTick can
                // release the input block.
                return s_isOpen && s_rootOverlay != null && s_rootOverlay.activeSelf;
            }
        }

        /// <summary>
        /// Opens the screen for the local player. With no enchanted weapon or no empty crystal in
        /// the inventory it only shows the matching message.
        /// </summary>
        public static void OpenForPlayer(Player player)
        {
            // Only the local player gets the screen; any other player returns without a message.
            if (player == null || player != Player.m_localPlayer) return;
            // Headless servers and a missing GUI root get no screen.
            if (GUIManager.IsHeadless() || GUIManager.Instance == null || GUIManager.CustomGUIFront == null)
            {
                return;
            }

            Inventory inventory = player.GetInventory();
            if (inventory == null) return;

            // Both checks run before anything is built, so a player with nothing to extract never
            // creates the canvas. With neither weapons nor crystal, only the weapons message
            // shows.
            List<ItemDrop.ItemData> weapons = GetEnchantedWeapons(inventory);
            if (weapons.Count == 0)
            {
                player.Message(MessageHud.MessageType.Center, WeaponAttributesLocalization.Loc("$wa_msg_no_enchanted_weapons"));
                return;
            }
            if (FindEmptyCrystal(inventory) == null)
            {
                player.Message(MessageHud.MessageType.Center, WeaponAttributesLocalization.Loc("$wa_msg_missing_empty_crystal"));
                return;
            }

            // If building still leaves no overlay, the open is abandoned before any state changes.
            EnsureBuilt();
            if (s_rootOverlay == null)
            {
                return;
            }

            s_player = player;
            // Nothing is preselected, so Confirm stays locked until a weapon is clicked.
            s_selectedWeapon = null;
            // Texts are read on every open rather than at build time.
            RefreshLocalizedTexts();
            // Cards come from the weapon list gathered in this call, so they match the inventory
            // at the moment of opening.
            RebuildWeaponCards(weapons);
            UpdateSelectionVisuals();

            if (InventoryGui.IsVisible() && InventoryGui.instance != null)
            {
                InventoryGui.instance.Hide();
            }

            // Both objects must be activated, since EnsureBuilt leaves the canvas root and the
            // overlay inactive.
            s_canvasRootObj.SetActive(true);
            s_rootOverlay.SetActive(true);
            s_isOpen = true;

            // Forces the canvas layout to update now, so the new cards are positioned before the
            // first frame shows.
            Canvas.ForceUpdateCanvases();

            // One BlockInput(true) per open screen, paired with one BlockInput(false) on close.
            if (!s_hasInputBlock)
            {
                s_hasInputBlock = true;
                GUIManager.BlockInput(true);
            }

            // Frees and shows the cursor so the cards and buttons can be clicked.
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
        }

        /// <summary>
        /// Can run when already closed: each object is null-checked, and BlockInput(false) runs
        /// only if a block is held.
        /// </summary>
        public static void Close()
        {
            if (s_rootOverlay != null)
            {
                s_rootOverlay.SetActive(false);
            }
            if (s_canvasRootObj != null)
            {
                s_canvasRootObj.SetActive(false);
            }
            s_isOpen = false;
            // Clearing player and selection makes any later Confirm click return at once until the
            // next open.
            s_player = null;
            s_selectedWeapon = null;

            if (s_hasInputBlock)
            {
                s_hasInputBlock = false;
                GUIManager.BlockInput(false);
            }
        }

        /// <summary>
        /// Releases input before destroying the canvas. The next open rebuilds everything, since
        /// s_rootOverlay is then null.
        /// </summary>
        public static void DestroyUI()
        {
            // Clears the same state as Close, but also destroys the canvas instead of hiding it.
            s_isOpen = false;
            s_player = null;
            s_selectedWeapon = null;
            if (s_hasInputBlock)
            {
                s_hasInputBlock = false;
                GUIManager.BlockInput(false);
            }
            if (s_canvasRootObj != null)
            {
                // Destroying the canvas root takes the overlay, list and cards with it; the
                // references are nulled so EnsureBuilt builds afresh.
                UnityEngine.Object.Destroy(s_canvasRootObj);
                s_canvasRootObj = null;
                s_rootOverlay = null;
                s_listRt = null;
            }
            // The card GameObjects went with the canvas, so only the references remain to drop.
            s_cards.Clear();
        }

        /// <summary>
        /// Keeps the open screen consistent with the game each frame; when closed it only releases
        /// an input block left behind.
        /// </summary>
        public static void UpdateTick()
        {
            if (!IsOpen)
            {
                // Covers the overlay being hidden or destroyed without Close, which would
                // otherwise leave game input blocked.
                if (s_hasInputBlock)
                {
                    s_hasInputBlock = false;
                    s_isOpen = false;
                    GUIManager.BlockInput(false);
                }
                return;
            }

            // The screen belongs to the player it was opened for; it closes once that player is
            // gone, dead or no longer the local player.
            if (s_player == null || s_player != Player.m_localPlayer || s_player.IsDead())
            {
                Close();
                return;
            }

            // Re-asserted every frame so the game cannot re-lock the cursor under the overlay.
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;

            // Escape closes the screen the same way as the Cancel button.
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                Close();
            }
        }

        /// <summary>
        /// Collects every item with enchant level above 0, in inventory order, which becomes the
        /// card order.
        /// </summary>
        private static List<ItemDrop.ItemData> GetEnchantedWeapons(Inventory inventory)
        {
            List<ItemDrop.ItemData> result = new List<ItemDrop.ItemData>();
            List<ItemDrop.ItemData> items = inventory.GetAllItems();
            for (int i = 0; i < items.Count; i++)
            {
                ItemDrop.ItemData item = items[i];
                // A level above 0 means the weapon carries an enchant (GetEnchantLevel reads 0
                // only when there is none).
                if (item != null && item.m_shared != null && WeaponAttributesPlugin.GetEnchantLevel(item) > 0)
                {
                    result.Add(item);
                }
            }
            return result;
        }

        /// <summary>
        /// Returns the first empty soul crystal in inventory order, or null when there is none.
        /// </summary>
        private static ItemDrop.ItemData FindEmptyCrystal(Inventory inventory)
        {
            List<ItemDrop.ItemData> items = inventory.GetAllItems();
            for (int i = 0; i < items.Count; i++)
            {
                if (SoulExtractionSystem.IsEmptySoulCrystal(items[i]))
                {
                    return items[i];
                }
            }
            return null;
        }

        private static void EnsureBuilt()
        {
            if (s_rootOverlay != null)
            {
                return;
            }

            // The canvas root is created together with its Canvas, scaler and raycaster
            // components.
            s_canvasRootObj = new GameObject(
                "Ixdatix_SoulExtractionCanvas",
                typeof(RectTransform), typeof(Canvas), typeof(CanvasScaler), typeof(GraphicRaycaster));
            // Kept across scene loads; only DestroyUI removes it.
            UnityEngine.Object.DontDestroyOnLoad(s_canvasRootObj);
            if (GUIManager.CustomGUIFront != null)
            {
                // Uses the same layer as Jotunn's front GUI root.
                s_canvasRootObj.layer = GUIManager.CustomGUIFront.layer;
            }

            Canvas canvas = s_canvasRootObj.GetComponent<Canvas>();
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            canvas.pixelPerfect = true;
            // Sorting order 2500 draws this overlay above screen-space canvases with a lower
            // order.
            canvas.sortingOrder = 2500;

            CanvasScaler scaler = s_canvasRootObj.GetComponent<CanvasScaler>();
            scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            // With a 1920 × 1080 reference and Shrink, the smaller of the two ratios is used: at
            // 1280 × 720 both are 0.667, so the 980 × 760 panel draws at about 654 × 507 screen
            // pixels.
            scaler.referenceResolution = new Vector2(1920f, 1080f);
            scaler.screenMatchMode = CanvasScaler.ScreenMatchMode.Shrink;

            s_rootOverlay = new GameObject("Ixdatix_SoulExtractionOverlay", typeof(RectTransform), typeof(Image));
            s_rootOverlay.transform.SetParent(s_canvasRootObj.transform, false);
            RectTransform overlayRt = s_rootOverlay.GetComponent<RectTransform>();
            overlayRt.anchorMin = Vector2.zero;
            overlayRt.anchorMax = Vector2.one;
            overlayRt.offsetMin = Vector2.zero;
            overlayRt.offsetMax = Vector2.zero;
            // Full-screen dim backdrop; its Image also stops clicks reaching the UI behind it.
            s_rootOverlay.GetComponent<Image>().color = new Color(0.03f, 0.02f, 0.04f, 0.84f);

            // Wooden panel centred on the screen at PanelWidth by PanelHeight.
            GameObject mainPanelObj = GUIManager.Instance.CreateWoodpanel(
                s_rootOverlay.transform,
                new Vector2(0.5f, 0.5f),
                new Vector2(0.5f, 0.5f),
                Vector2.zero,
                PanelWidth,
                PanelHeight,
                false
            );

            // Each font falls back in turn: title to AveriaSerifBold, body to the built-in Arial,
            // bold to the body font.
            Font titleFont = GUIManager.Instance.NorseBold != null ? GUIManager.Instance.NorseBold : GUIManager.Instance.AveriaSerifBold;
            s_bodyFont = GUIManager.Instance.AveriaSerif != null ? GUIManager.Instance.AveriaSerif : Resources.GetBuiltinResource<Font>("Arial.ttf");
            s_boldFont = GUIManager.Instance.AveriaSerifBold != null ? GUIManager.Instance.AveriaSerifBold : s_bodyFont;

            // Title text starts empty and is filled by RefreshLocalizedTexts; it sits 40 units
            // below the panel top.
            GameObject titleObj = GUIManager.Instance.CreateText(
                "",
                mainPanelObj.transform,
                new Vector2(0.5f, 1f),
                new Vector2(0.5f, 1f),
                new Vector2(0f, -40f),
                titleFont,
                32,
                new Color(0.86f, 0.62f, 1f, 1f),
                true,
                Color.black,
                860f,
                46f,
                false
            );
            s_headerTitle = titleObj.GetComponent<Text>();
            s_headerTitle.alignment = TextAnchor.MiddleCenter;

            GameObject subtitleObj = GUIManager.Instance.CreateText(
                "",
                mainPanelObj.transform,
                new Vector2(0.5f, 1f),
                new Vector2(0.5f, 1f),
                new Vector2(0f, -86f),
                s_bodyFont,
                16,
                new Color(0.88f, 0.84f, 0.76f, 1f),
                true,
                Color.black,
                860f,
                44f,
                false
            );
            s_headerSubtitle = subtitleObj.GetComponent<Text>();
            s_headerSubtitle.alignment = TextAnchor.MiddleCenter;

            // Holder of the weapon cards, rebuilt on every open.
            GameObject listObj = new GameObject("WeaponList", typeof(RectTransform));
            listObj.transform.SetParent(mainPanelObj.transform, false);
            s_listRt = listObj.GetComponent<RectTransform>();
            // Anchored at the top centre with a top pivot; its width of PanelWidth - 80 = 900 is
            // the width RebuildWeaponCards divides.
            s_listRt.anchorMin = new Vector2(0.5f, 1f);
            s_listRt.anchorMax = new Vector2(0.5f, 1f);
            s_listRt.pivot = new Vector2(0.5f, 1f);
            s_listRt.anchoredPosition = new Vector2(0f, ListTop);
            s_listRt.sizeDelta = new Vector2(PanelWidth - 80f, ListHeight);

            // The warning sits 104 units above the panel bottom, over the buttons at 44.
            GameObject warningObj = GUIManager.Instance.CreateText(
                "",
                mainPanelObj.transform,
                new Vector2(0.5f, 0f),
                new Vector2(0.5f, 0f),
                new Vector2(0f, 104f),
                s_bodyFont,
                15,
                new Color(1f, 0.55f, 0.35f, 1f),
                true,
                Color.black,
                860f,
                40f,
                false
            );
            s_warningText = warningObj.GetComponent<Text>();
            s_warningText.alignment = TextAnchor.MiddleCenter;

            // Confirm and Cancel sit 130 units left and right of centre; their labels are replaced
            // with localized text on each open.
            GameObject confirmBtnObj = GUIManager.Instance.CreateButton("Confirm", mainPanelObj.transform, new Vector2(0.5f, 0f), new Vector2(0.5f, 0f), new Vector2(-130f, 44f), 240f, 46f);
            s_confirmButton = confirmBtnObj.GetComponent<Button>();
            s_confirmButtonText = confirmBtnObj.GetComponentInChildren<Text>();
            // Listeners are added only while building, so each build wires the buttons once.
            s_confirmButton.onClick.AddListener(OnConfirmClicked);

            GameObject cancelBtnObj = GUIManager.Instance.CreateButton("Cancel", mainPanelObj.transform, new Vector2(0.5f, 0f), new Vector2(0.5f, 0f), new Vector2(130f, 44f), 200f, 46f);
            s_cancelButtonText = cancelBtnObj.GetComponentInChildren<Text>();
            cancelBtnObj.GetComponent<Button>().onClick.AddListener(Close);

            // Built hidden. Only OpenForPlayer makes it visible.
            s_rootOverlay.SetActive(false);
            s_canvasRootObj.SetActive(false);
        }

        /// <summary>
        /// Header and warning texts are set without null checks, so this runs only after
        /// EnsureBuilt has created them.
        /// </summary>
        private static void RefreshLocalizedTexts()
        {
            s_headerTitle.text = WeaponAttributesLocalization.Loc("$wa_extract_ui_title");
            s_headerSubtitle.text = WeaponAttributesLocalization.Loc("$wa_extract_ui_subtitle");
            s_warningText.text = WeaponAttributesLocalization.Loc("$wa_extract_ui_warning");
            if (s_confirmButtonText != null) s_confirmButtonText.text = WeaponAttributesLocalization.Loc("$wa_extract_ui_confirm");
            if (s_cancelButtonText != null) s_cancelButtonText.text = WeaponAttributesLocalization.Loc("$wa_extract_ui_cancel");
        }

        /// <summary>
        /// Lays the cards out in ListColumns columns. Rows shrink from CardMaxHeight so that every
        /// enchanted weapon fits the list area, whatever the inventory holds.
        /// </summary>
        private static void RebuildWeaponCards(List<ItemDrop.ItemData> weapons)
        {
            // Old cards are destroyed before new ones are made, so cards never pile up across
            // opens.
            for (int i = 0; i < s_cards.Count; i++)
            {
                if (s_cards[i].Root != null) UnityEngine.Object.Destroy(s_cards[i].Root);
            }
            s_cards.Clear();

            // Ceiling division: 5 weapons give (5 + 1) / 2 = 3 rows.
            int rows = (weapons.Count + ListColumns - 1) / ListColumns;
            float listWidth = PanelWidth - 80f;
            // Two columns share 900 units with one 10-unit gap: (900 - 10) / 2 = 445 per card.
            float cardWidth = (listWidth - CardGap * (ListColumns - 1)) / ListColumns;
            // Three rows give min(86, (470 - 20) / 3 = 150) = 86; seven rows give (470 - 60) / 7 ≈
            // 58.6. Max(1, rows) keeps an empty list from dividing by zero.
            float cardHeight = Mathf.Min(CardMaxHeight, (ListHeight - CardGap * (rows - 1)) / Mathf.Max(1, rows));

            for (int i = 0; i < weapons.Count; i++)
            {
                // Cards fill left to right, then down: index 3 at height 86 lands in column 1, row
                // 1, at (455, -96).
                int col = i % ListColumns;
                int row = i / ListColumns;
                // Positions are measured from the list's top-left corner.
                Vector2 topLeft = new Vector2(col * (cardWidth + CardGap), -row * (cardHeight + CardGap));
                s_cards.Add(CreateWeaponCard(s_listRt, weapons[i], topLeft, cardWidth, cardHeight));
            }
        }

        private static WeaponCard CreateWeaponCard(Transform parent, ItemDrop.ItemData weapon, Vector2 topLeft, float width, float height)
        {
            WeaponCard card = new WeaponCard();
            card.Weapon = weapon;

            // The Button sits on the outer frame so the whole card is clickable.
            GameObject frameOuter = new GameObject("WeaponCard", typeof(RectTransform), typeof(Image), typeof(Button));
            frameOuter.transform.SetParent(parent, false);
            RectTransform outerRt = frameOuter.GetComponent<RectTransform>();
            outerRt.anchorMin = new Vector2(0f, 1f);
            outerRt.anchorMax = new Vector2(0f, 1f);
            outerRt.pivot = new Vector2(0f, 1f);
            outerRt.anchoredPosition = topLeft;
            outerRt.sizeDelta = new Vector2(width, height);
            card.Root = frameOuter;
            card.OuterBorder = frameOuter.GetComponent<Image>();

            GameObject bgInner = new GameObject("InnerBg", typeof(RectTransform), typeof(Image));
            bgInner.transform.SetParent(frameOuter.transform, false);
            RectTransform innerRt = bgInner.GetComponent<RectTransform>();
            innerRt.anchorMin = Vector2.zero;
            innerRt.anchorMax = Vector2.one;
            // The 3px inset leaves the outer Image showing as a border.
            innerRt.offsetMin = new Vector2(3f, 3f);
            innerRt.offsetMax = new Vector2(-3f, -3f);
            card.CardBg = bgInner.GetComponent<Image>();

            // Leaves 8 units above and below the icon; a card of height 86 gets a 70-unit icon.
            float iconSize = height - 16f;
            GameObject iconObj = new GameObject("Icon", typeof(RectTransform), typeof(Image));
            iconObj.transform.SetParent(bgInner.transform, false);
            RectTransform iconRt = iconObj.GetComponent<RectTransform>();
            iconRt.anchorMin = new Vector2(0f, 0.5f);
            iconRt.anchorMax = new Vector2(0f, 0.5f);
            iconRt.pivot = new Vector2(0f, 0.5f);
            iconRt.anchoredPosition = new Vector2(8f, 0f);
            iconRt.sizeDelta = new Vector2(iconSize, iconSize);
            Image iconImg = iconObj.GetComponent<Image>();
            iconImg.sprite = weapon.GetIcon();
            iconImg.preserveAspect = true;
            iconImg.raycastTarget = false;

            // Boss and level are read for display only; nothing is changed until Confirm.
            string bossKey = SoulExtractionSystem.InferBossKeyFromWeapon(weapon);
            int level = WeaponAttributesPlugin.GetEnchantLevel(weapon);

            // Weapon name on the upper half, the soul it would yield on the lower half.
            GameObject nameObj = CreateRawText(bgInner.transform, s_boldFont, 17, new Color(1f, 0.9f, 0.7f, 1f), TextAnchor.LowerLeft);
            RectTransform nameRt = nameObj.GetComponent<RectTransform>();
            nameRt.anchorMin = new Vector2(0f, 0.5f);
            nameRt.anchorMax = new Vector2(1f, 1f);
            nameRt.offsetMin = new Vector2(iconSize + 18f, 0f);
            nameRt.offsetMax = new Vector2(-8f, -4f);
            // Falls back to the raw name token when no localization instance exists.
            nameObj.GetComponent<Text>().text = Localization.instance != null ? Localization.instance.Localize(weapon.m_shared.m_name) : weapon.m_shared.m_name;

            GameObject soulObj = CreateRawText(bgInner.transform, s_bodyFont, 14, new Color(0.9f, 0.88f, 0.84f, 1f), TextAnchor.UpperLeft);
            RectTransform soulRt = soulObj.GetComponent<RectTransform>();
            soulRt.anchorMin = new Vector2(0f, 0f);
            soulRt.anchorMax = new Vector2(1f, 0.5f);
            soulRt.offsetMin = new Vector2(iconSize + 18f, 4f);
            soulRt.offsetMax = new Vector2(-8f, 0f);
            Text soulTxt = soulObj.GetComponent<Text>();
            soulTxt.supportRichText = true;
            // Shows the name of the crystal this weapon would yield, built from its boss key and
            // level.
            soulTxt.text = SoulExtractionSystem.GetFilledCrystalDisplayName(bossKey, level, true);

            Button btn = frameOuter.GetComponent<Button>();
            // No button transition, since UpdateSelectionVisuals sets the card colours itself.
            btn.transition = Selectable.Transition.None;
            // A per-card local, so each listener selects its own weapon.
            ItemDrop.ItemData captured = weapon;
            btn.onClick.AddListener(() =>
            {
                s_selectedWeapon = captured;
                UpdateSelectionVisuals();
            });

            return card;
        }

        /// <summary>
        /// Makes a bare label with a dark outline; the caller sets its anchors, offsets and text.
        /// </summary>
        private static GameObject CreateRawText(Transform parent, Font font, int fontSize, Color col, TextAnchor anchor)
        {
            GameObject go = new GameObject("Txt", typeof(RectTransform), typeof(Text), typeof(Outline));
            go.transform.SetParent(parent, false);
            Text txt = go.GetComponent<Text>();
            txt.font = font;
            txt.fontSize = fontSize;
            txt.color = col;
            txt.alignment = anchor;
            // Labels do not take clicks, so clicks fall through to the card Button.
            txt.raycastTarget = false;

            Outline outline = go.GetComponent<Outline>();
            outline.effectColor = new Color(0f, 0f, 0f, 0.85f);
            // The outline is offset one unit right and down, giving a drop-shadow look.
            outline.effectDistance = new Vector2(1f, -1f);
            return go;
        }

        /// <summary>
        /// Compares by reference; if the selected item has no card, every card is drawn in the
        /// plain colours.
        /// </summary>
        private static void UpdateSelectionVisuals()
        {
            for (int i = 0; i < s_cards.Count; i++)
            {
                WeaponCard c = s_cards[i];
                if (c.Weapon == s_selectedWeapon)
                {
                    c.OuterBorder.color = new Color(0.82f, 0.52f, 1f, 1f);
                    c.CardBg.color = new Color(0.17f, 0.11f, 0.2f, 0.97f);
                }
                else
                {
                    c.OuterBorder.color = new Color(0.36f, 0.29f, 0.2f, 0.72f);
                    c.CardBg.color = new Color(0.09f, 0.07f, 0.06f, 0.94f);
                }
            }

            // Confirm is clickable only while a weapon is selected.
            s_confirmButton.interactable = s_selectedWeapon != null;
        }

        private static void OnConfirmClicked()
        {
            // Copied to locals because Close, called on every exit path, clears the statics.
            Player player = s_player;
            ItemDrop.ItemData weapon = s_selectedWeapon;
            if (player == null || weapon == null)
            {
                return;
            }

            Inventory inventory = player.GetInventory();
            if (inventory == null)
            {
                Close();
                return;
            }

            // The weapon may have been dropped or stripped while the screen was open.
            if (!inventory.ContainsItem(weapon) || WeaponAttributesPlugin.GetEnchantLevel(weapon) <= 0)
            {
                player.Message(MessageHud.MessageType.Center, WeaponAttributesLocalization.Loc("$wa_msg_no_enchanted_weapons"));
                Close();
                return;
            }

            // The crystal is looked up again, since the one seen at open may have been used or
            // dropped meanwhile.
            ItemDrop.ItemData crystal = FindEmptyCrystal(inventory);
            if (crystal == null)
            {
                player.Message(MessageHud.MessageType.Center, WeaponAttributesLocalization.Loc("$wa_msg_missing_empty_crystal"));
                Close();
                return;
            }

            // Read before the enchant is taken off the weapon.
            string bossKey = SoulExtractionSystem.InferBossKeyFromWeapon(weapon);
            int level = WeaponAttributesPlugin.GetEnchantLevel(weapon);
            string weaponName = Localization.instance != null ? Localization.instance.Localize(weapon.m_shared.m_name) : weapon.m_shared.m_name;

            // One empty crystal is spent, even from a stack.
            inventory.RemoveOneItem(crystal);

            // The soul leaves the weapon: its enchant data goes into the sealed crystal.
            weapon.m_customData.Remove(WeaponAttributesPlugin.CUSTOM_DATA_KEY);
            weapon.m_customData.Remove(WeaponAttributesPlugin.CUSTOM_DATA_BOSS_KEY);
            weapon.m_customData.Remove(WeaponAttributesPlugin.CUSTOM_DATA_LEVEL_KEY);
            // Broken, but still repairable at a station.
            weapon.m_durability = 0f;

            // The sealed crystal is built from the boss key and level read before the enchant data
            // was removed.
            SoulExtractionSystem.GiveFilledSoulCrystal(player, bossKey, level);
            SoulExtractionSystem.PlayForgeOfPotentialBreakEffect(player, weapon);
            // The backlash lasts ExtractionBacklashSeconds, 3 seconds.
            SoulExtractionSystem.ApplySoulExtractionDebuff(player, bossKey, ExtractionBacklashSeconds);

            string soulName = SoulExtractionSystem.GetFilledCrystalDisplayName(bossKey, level, true);
            // The localized format takes the soul's display name as {0} and the weapon's name as
            // {1}.
            player.Message(MessageHud.MessageType.Center, string.Format(WeaponAttributesLocalization.Loc("$wa_msg_soul_extracted_ok"), soulName, weaponName));

            // The screen closes after one extraction; another extraction needs a new open.
            Close();
        }
    }
}
