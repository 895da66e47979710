/*
 * Builds and runs a full-screen class picker on its own screen-space canvas. It serves two cases:
 * the first class choice, and a respec paid for with a rebirth scroll. Open builds the widget tree
 * once through EnsureBuilt and CreateClassCard, then sets the mode flags, picks a default
 * selection, fills the localized texts and recolors the cards. Clicking a card changes the shared
 * static selection and reruns UpdateSelectionVisuals; Confirm applies the class through
 * RPPlayerClassManager, uses up a scroll in respec mode, and then closes. All state is static, so
 * there is one picker, and UpdateTick must run every frame to keep the cursor free, handle Escape
 * and release an input block left behind.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Jotunn.Managers;

namespace PelroNix
{
    public static class RPClassSelectionUI
    {
        /// <summary>
        /// Keeps references to one card's widgets so that texts, badge and colors can be refreshed
        /// on each Open without rebuilding; ClassType links the card back to s_selectedClass.
        /// </summary>
        private class CardWidgets
        {
            public RPClassType ClassType;
            public Image OuterBorder;
            public Image CardBg;
            public Text TitleText;
            public Text RoleText;
            public Text StatsText;
            public GameObject CurrentBadge;
        }

        /// <summary>
        /// Root of the dedicated canvas; every widget is a descendant, so destroying this object in
        /// DestroyUI removes the whole picker.
        /// </summary>
        private static GameObject s_canvasRootObj;
        private static Canvas s_dedicatedCanvas;
        private static CanvasScaler s_canvasScaler;
        /// <summary>
        /// Dim full-screen backdrop that parents the panel; EnsureBuilt treats a non-null value as
        /// "already built".
        /// </summary>
        private static GameObject s_rootOverlay;
        private static RectTransform s_mainPanelRt;
        private static Text s_headerTitle;
        private static Text s_headerSubtitle;
        private static Button s_confirmButton;
        private static Text s_confirmButtonText;
        private static Button s_skillTreeButton;
        private static Text s_skillTreeButtonText;
        private static Button s_cancelButton;
        private static Text s_cancelButtonText;
        private static bool s_isOpen;
        /// <summary>
        /// True only while this class holds a GUIManager input block, so every BlockInput(true) is
        /// matched by exactly one BlockInput(false).
        /// </summary>
        private static bool s_hasInputBlock;
        /// <summary>
        /// Respec mode: header texts, default selection, Confirm's enabled rule and scroll
        /// consumption all depend on it.
        /// </summary>
        private static bool s_isRespecFromScroll;
        /// <summary>
        /// Decides whether the Cancel button is shown and whether Escape closes the picker.
        /// </summary>
        private static bool s_allowCancel;
        /// <summary>
        /// Card currently highlighted and applied by Confirm; the card click handlers and the skill
        /// tree button all read or write this field.
        /// </summary>
        private static RPClassType s_selectedClass = RPClassType.Warrior;
        /// <summary>
        /// Cards in grid order, filled once by EnsureBuilt and walked by both refresh methods.
        /// </summary>
        private static readonly List<CardWidgets> s_cards = new List<CardWidgets>();

        public static bool IsOpen
        {
            get
            {
                // Needs the flag and an active overlay, so an overlay hidden or destroyed
                // elsewhere reads as closed and UpdateTick can then release the input block.
                return s_isOpen && s_rootOverlay != null && s_rootOverlay.activeSelf;
            }
        }

        public static bool IsMandatoryInitialChoiceActive
        {
            get
            {
                // True while the picker is open without any way to dismiss it.
                return IsOpen && !s_allowCancel;
            }
        }

        public static void Open(bool isRespecFromScroll, bool forceAllowCancel)
        {
            // Headless runs, or a GUIManager that is not ready yet, leave the picker unbuilt and
            // closed.
            if (GUIManager.IsHeadless() || GUIManager.Instance == null || GUIManager.CustomGUIFront == null)
            {
                return;
            }

            EnsureBuilt();
            if (s_rootOverlay == null)
            {
                return;
            }

            s_isRespecFromScroll = isRespecFromScroll;
            // Respec is always cancelable; for the initial pick the caller decides through
            // forceAllowCancel.
            s_allowCancel = isRespecFromScroll ? true : forceAllowCancel;

            Player player = Player.m_localPlayer;
            RPClassType current = player != null ? RPPlayerClassManager.GetPlayerClass(player) : RPClassType.None;
            // Default selection: with no class it is Warrior. On respec it is a class other than
            // the current one, so Confirm starts enabled (current Warrior gives Knight, any other
            // class gives Warrior). Otherwise it is the current class.
            if (current == RPClassType.None)
            {
                s_selectedClass = RPClassType.Warrior;
            }
            else if (isRespecFromScroll)
            {
                s_selectedClass = current == RPClassType.Warrior ? RPClassType.Knight : RPClassType.Warrior;
            }
            else
            {
                s_selectedClass = current;
            }

            // Runs after the flags are set, because RefreshLocalizedTexts reads
            // s_isRespecFromScroll and s_allowCancel to choose titles and the button layout.
            RefreshLocalizedTexts(current);
            UpdateSelectionVisuals(current);

            // Closes the inventory so the picker is the only open window.
            if (InventoryGui.IsVisible() && InventoryGui.instance != null)
            {
                InventoryGui.instance.Hide();
            }

            // The canvas root must be activated as well, since EnsureBuilt and Close deactivate
            // both objects.
            s_canvasRootObj.SetActive(true);
            s_rootOverlay.SetActive(true);
            s_isOpen = true;

            // Forces canvas layout right away, so sizes are computed before the panel is first
            // drawn.
            Canvas.ForceUpdateCanvases();

            // Guarded so that calling Open while already open does not stack a second input block.
            if (!s_hasInputBlock)
            {
                s_hasInputBlock = true;
                GUIManager.BlockInput(true);
            }

            // Frees the cursor so the cards and buttons can be clicked.
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
        }

        public static void Close()
        {
            // Closes any skill tree preview opened from the picker so it is not left on screen
            // alone.
            if (RPClassTreeUI.IsOpen)
            {
                RPClassTreeUI.Close();
            }

            if (s_rootOverlay != null)
            {
                s_rootOverlay.SetActive(false);
            }
            if (s_canvasRootObj != null)
            {
                s_canvasRootObj.SetActive(false);
            }
            s_isOpen = false;

            // Releases the input block only if Open took it.
            if (s_hasInputBlock)
            {
                s_hasInputBlock = false;
                GUIManager.BlockInput(false);
            }
        }

        /// <summary>
        /// Full teardown. Because s_rootOverlay is null afterwards, the next Open rebuilds
        /// everything through EnsureBuilt.
        /// </summary>
        public static void DestroyUI()
        {
            s_isOpen = false;
            if (s_hasInputBlock)
            {
                s_hasInputBlock = false;
                GUIManager.BlockInput(false);
            }
            if (s_canvasRootObj != null)
            {
                UnityEngine.Object.Destroy(s_canvasRootObj);
                s_canvasRootObj = null;
                s_dedicatedCanvas = null;
                s_canvasScaler = null;
                s_rootOverlay = null;
                s_mainPanelRt = null;
            }
            // The card entries point at widgets destroyed along with the canvas, so they are
            // dropped too.
            s_cards.Clear();
        }

        public static void UpdateTick()
        {
            // If the overlay was hidden or destroyed without Close while the block was held, the
            // block is released here so input does not stay blocked.
            if (!IsOpen)
            {
                if (s_hasInputBlock)
                {
                    s_hasInputBlock = false;
                    s_isOpen = false;
                    GUIManager.BlockInput(false);
                }
                return;
            }

            // Reasserted every frame while open, overriding any cursor lock applied elsewhere.
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;

            // While the skill tree preview is open, Escape does nothing here.
            if (RPClassTreeUI.IsOpen)
            {
                return;
            }

            // Escape closes only when cancelling is allowed, so the mandatory first choice cannot
            // be dismissed.
            if (s_allowCancel && Input.GetKeyDown(KeyCode.Escape))
            {
                Close();
            }
        }

        /// <summary>
        /// Returns the raw token unchanged when no localization instance exists yet.
        /// </summary>
        private static string Loc(string token)
        {
            return Localization.instance != null ? Localization.instance.Localize(token) : token;
        }

        /// <summary>
        /// Builds the whole widget tree once and leaves it hidden; later calls return at once until
        /// DestroyUI clears s_rootOverlay.
        /// </summary>
        private static void EnsureBuilt()
        {
            if (s_rootOverlay != null)
            {
                return;
            }

            s_canvasRootObj = new GameObject(
                "Ixdatix_RPClassNativeCanvas",
                typeof(RectTransform), typeof(Canvas), typeof(CanvasScaler), typeof(GraphicRaycaster));
            // Keeps the canvas across scene loads so the built picker is reused.
            UnityEngine.Object.DontDestroyOnLoad(s_canvasRootObj);
            if (GUIManager.CustomGUIFront != null)
            {
                // Puts the canvas on the same layer as GUIManager's front GUI object.
                s_canvasRootObj.layer = GUIManager.CustomGUIFront.layer;
            }

            s_dedicatedCanvas = s_canvasRootObj.GetComponent<Canvas>();
            s_dedicatedCanvas.renderMode = RenderMode.ScreenSpaceOverlay;
            s_dedicatedCanvas.pixelPerfect = true;
            // Sorting order 2500 draws this overlay above any screen-space canvas with a lower
            // order.
            s_dedicatedCanvas.sortingOrder = 2500;

            s_canvasScaler = s_canvasRootObj.GetComponent<CanvasScaler>();
            // Scales against 1920x1080. Shrink takes the smaller of the width and height ratios,
            // so the 1300x964 panel still fits on smaller or oddly shaped screens; at 1280x720
            // both ratios are 2/3.
            s_canvasScaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            s_canvasScaler.referenceResolution = new Vector2(1920f, 1080f);
            s_canvasScaler.screenMatchMode = CanvasScaler.ScreenMatchMode.Shrink;

            s_rootOverlay = new GameObject("Ixdatix_RPClassSelectionOverlay", typeof(RectTransform), typeof(Image));
            s_rootOverlay.transform.SetParent(s_canvasRootObj.transform, false);
            RectTransform overlayRt = s_rootOverlay.GetComponent<RectTransform>();
            overlayRt.anchorMin = Vector2.zero;
            overlayRt.anchorMax = Vector2.one;
            overlayRt.offsetMin = Vector2.zero;
            overlayRt.offsetMax = Vector2.zero;
            Image overlayImg = s_rootOverlay.GetComponent<Image>();
            // Near-black backdrop at 84% opacity; as a full-screen Image it also catches clicks
            // meant for things behind the picker.
            overlayImg.color = new Color(0.03f, 0.02f, 0.02f, 0.84f);

            // Expanded wooden parchment panel canvas
            GameObject mainPanelObj = GUIManager.Instance.CreateWoodpanel(
                s_rootOverlay.transform,
                new Vector2(0.5f, 0.5f),
                new Vector2(0.5f, 0.5f),
                Vector2.zero,
                1300f,
                964f,
                false
            );
            s_mainPanelRt = mainPanelObj.GetComponent<RectTransform>();

            // Each font falls back to another when GUIManager lacks the preferred one: title to
            // AveriaSerifBold, body to the built-in Arial, bold to the body font.
            Font titleFont = GUIManager.Instance.NorseBold != null ? GUIManager.Instance.NorseBold : GUIManager.Instance.AveriaSerifBold;
            Font serifFont = GUIManager.Instance.AveriaSerif != null ? GUIManager.Instance.AveriaSerif : Resources.GetBuiltinResource<Font>("Arial.ttf");
            Font boldFont = GUIManager.Instance.AveriaSerifBold != null ? GUIManager.Instance.AveriaSerifBold : serifFont;

            GameObject titleObj = GUIManager.Instance.CreateText(
                "",
                mainPanelObj.transform,
                new Vector2(0.5f, 1f),
                new Vector2(0.5f, 1f),
                new Vector2(0f, -38f),
                titleFont,
                34,
                new Color(1f, 0.82f, 0.36f, 1f),
                true,
                Color.black,
                1080f,
                46f,
                false
            );
            // Header text is empty here and set by RefreshLocalizedTexts on each Open.
            s_headerTitle = titleObj.GetComponent<Text>();
            s_headerTitle.alignment = TextAnchor.MiddleCenter;

            GameObject subtitleObj = GUIManager.Instance.CreateText(
                "",
                mainPanelObj.transform,
                new Vector2(0.5f, 1f),
                new Vector2(0.5f, 1f),
                new Vector2(0f, -74f),
                serifFont,
                16,
                new Color(0.88f, 0.84f, 0.76f, 1f),
                true,
                Color.black,
                1080f,
                30f,
                false
            );
            s_headerSubtitle = subtitleObj.GetComponent<Text>();
            s_headerSubtitle.alignment = TextAnchor.MiddleCenter;

            // Create 2x3 Grid (3 Columns, 2 Rows)
            s_cards.Clear();
            // Array order fixes grid position: index i goes to column i % 3 and row i / 3, so
            // Hunter at index 3 lands in column 0, row 1.
            RPClassType[] layout = new RPClassType[]
            {
                RPClassType.Warrior, RPClassType.Knight, RPClassType.Thief,
                RPClassType.Hunter, RPClassType.Sorcerer, RPClassType.Beggar
            };

            float cardWidth = 402f;
            float cardHeight = 386f;
            float hGap = 16f;
            float vGap = 14f;

            for (int i = 0; i < layout.Length; i++)
            {
                int col = i % 3;
                int row = i / 3;

                // Center columns offset:
                // Col 0: -418
                // Col 1: 0
                // Col 2: +418
                float posX = (col - 1) * (cardWidth + hGap);
                
                // Row 0: +192 (above center)
                // Row 1: -208 (below center)
                float posY = row == 0 ? (cardHeight * 0.5f + vGap * 0.5f - 8f) : (-cardHeight * 0.5f - vGap * 0.5f - 8f);

                CardWidgets widgets = CreateClassCard(mainPanelObj.transform, layout[i], new Vector2(posX, posY), cardWidth, cardHeight, serifFont, boldFont);
                s_cards.Add(widgets);
            }

            // Padded footer buttons at bottom of panel
            GameObject confirmBtnObj = GUIManager.Instance.CreateButton("Confirm", mainPanelObj.transform, new Vector2(0.5f, 0f), new Vector2(0.5f, 0f), new Vector2(-210f, 38f), 260f, 46f);
            s_confirmButton = confirmBtnObj.GetComponent<Button>();
            s_confirmButtonText = confirmBtnObj.GetComponentInChildren<Text>();
            s_confirmButton.onClick.AddListener(OnConfirmClicked);

            GameObject skillTreeBtnObj = GUIManager.Instance.CreateButton("SkillTree", mainPanelObj.transform, new Vector2(0.5f, 0f), new Vector2(0.5f, 0f), new Vector2(40f, 38f), 220f, 46f);
            s_skillTreeButton = skillTreeBtnObj.GetComponent<Button>();
            s_skillTreeButtonText = skillTreeBtnObj.GetComponentInChildren<Text>();
            // Opens the RPClassTreeUI preview for whichever card is highlighted when clicked, not
            // when built.
            s_skillTreeButton.onClick.AddListener(() => {
                if (s_selectedClass != RPClassType.None)
                {
                    RPClassTreeUI.OpenPreview(s_selectedClass);
                }
            });

            GameObject cancelBtnObj = GUIManager.Instance.CreateButton("Cancel", mainPanelObj.transform, new Vector2(0.5f, 0f), new Vector2(0.5f, 0f), new Vector2(255f, 38f), 180f, 46f);
            s_cancelButton = cancelBtnObj.GetComponent<Button>();
            s_cancelButtonText = cancelBtnObj.GetComponentInChildren<Text>();
            // Cancel just closes and leaves the player's class unchanged.
            s_cancelButton.onClick.AddListener(Close);

            // Built hidden; only Open activates the root and overlay.
            s_rootOverlay.SetActive(false);
            s_canvasRootObj.SetActive(false);
        }

        /// <summary>
        /// Builds one clickable card centered at centerOffset inside the panel. The outer Image
        /// shows as a 3px border around the inner background, which holds the emblem, title, role
        /// line, badge, divider and stats text.
        /// </summary>
        private static CardWidgets CreateClassCard(Transform parent, RPClassType cls, Vector2 centerOffset, float width, float height, Font bodyFont, Font boldFont)
        {
            CardWidgets widgets = new CardWidgets();
            widgets.ClassType = cls;

            // The Button on the outer frame makes the whole card clickable; clicks on its children
            // bubble up to it, and the text widgets set raycastTarget off.
            GameObject frameOuter = new GameObject("Card_" + cls, typeof(RectTransform), typeof(Image), typeof(Button));
            frameOuter.transform.SetParent(parent, false);
            RectTransform outerRt = frameOuter.GetComponent<RectTransform>();
            outerRt.anchorMin = new Vector2(0.5f, 0.5f);
            outerRt.anchorMax = new Vector2(0.5f, 0.5f);
            outerRt.anchoredPosition = centerOffset;
            outerRt.sizeDelta = new Vector2(width, height);
            widgets.OuterBorder = frameOuter.GetComponent<Image>();

            GameObject bgInner = new GameObject("InnerBg", typeof(RectTransform), typeof(Image));
            bgInner.transform.SetParent(frameOuter.transform, false);
            RectTransform innerRt = bgInner.GetComponent<RectTransform>();
            innerRt.anchorMin = Vector2.zero;
            innerRt.anchorMax = Vector2.one;
            // Insets the background 3px on every side, leaving that rim of the outer Image visible
            // as the border.
            innerRt.offsetMin = new Vector2(3f, 3f);
            innerRt.offsetMax = new Vector2(-3f, -3f);
            widgets.CardBg = bgInner.GetComponent<Image>();

            // Header Row:
            // - Square Emblem on left
            // - Title text next to emblem
            GameObject emblemObj = new GameObject("Emblem", typeof(RectTransform), typeof(Image));
            emblemObj.transform.SetParent(bgInner.transform, false);
            RectTransform embRt = emblemObj.GetComponent<RectTransform>();
            embRt.anchorMin = new Vector2(0f, 1f);
            embRt.anchorMax = new Vector2(0f, 1f);
            embRt.pivot = new Vector2(0f, 1f);
            embRt.anchoredPosition = new Vector2(12f, -10f);
            embRt.sizeDelta = new Vector2(52f, 52f);
            Image embImg = emblemObj.GetComponent<Image>();
            embImg.sprite = RPIcons.GetClassIcon(cls);
            embImg.preserveAspect = true;

            // Title in the class color, anchored to the top edge.
            GameObject titleObj = CreateRawText(bgInner.transform, boldFont, 21, RPClassConfig.GetClassColor(cls), TextAnchor.UpperLeft);
            RectTransform titleRt = titleObj.GetComponent<RectTransform>();
            titleRt.anchorMin = new Vector2(0f, 1f);
            titleRt.anchorMax = new Vector2(1f, 1f);
            titleRt.pivot = new Vector2(0f, 1f);
            // Starts 72px from the left to clear the 52px emblem placed 12px in, and spans 10 to
            // 38px below the top.
            titleRt.offsetMin = new Vector2(72f, -38f);
            titleRt.offsetMax = new Vector2(-10f, -10f);
            widgets.TitleText = titleObj.GetComponent<Text>();

            GameObject roleObj = CreateRawText(bgInner.transform, bodyFont, 13, new Color(0.8f, 0.76f, 0.68f, 1f), TextAnchor.UpperLeft);
            RectTransform roleRt = roleObj.GetComponent<RectTransform>();
            roleRt.anchorMin = new Vector2(0f, 1f);
            roleRt.anchorMax = new Vector2(1f, 1f);
            roleRt.pivot = new Vector2(0f, 1f);
            // Role line sits directly under the title, 38 to 60px below the top.
            roleRt.offsetMin = new Vector2(72f, -60f);
            roleRt.offsetMax = new Vector2(-10f, -38f);
            widgets.RoleText = roleObj.GetComponent<Text>();

            // Green Current Badge
            GameObject badgeObj = new GameObject("CurrentBadge", typeof(RectTransform), typeof(Image));
            badgeObj.transform.SetParent(bgInner.transform, false);
            RectTransform badgeRt = badgeObj.GetComponent<RectTransform>();
            badgeRt.anchorMin = new Vector2(1f, 1f);
            badgeRt.anchorMax = new Vector2(1f, 1f);
            badgeRt.pivot = new Vector2(1f, 1f);
            badgeRt.anchoredPosition = new Vector2(-10f, -10f);
            badgeRt.sizeDelta = new Vector2(78f, 22f);
            Image badgeImg = badgeObj.GetComponent<Image>();
            badgeImg.color = new Color(0.22f, 0.44f, 0.22f, 0.92f);

            GameObject badgeTxt = CreateRawText(badgeObj.transform, boldFont, 12, new Color(0.75f, 1f, 0.75f, 1f), TextAnchor.MiddleCenter);
            RectTransform badgeTxtRt = badgeTxt.GetComponent<RectTransform>();
            badgeTxtRt.anchorMin = Vector2.zero;
            badgeTxtRt.anchorMax = Vector2.one;
            badgeTxtRt.offsetMin = Vector2.zero;
            badgeTxtRt.offsetMax = Vector2.zero;
            widgets.CurrentBadge = badgeObj;

            // Separator Line
            GameObject dividerObj = new GameObject("Divider", typeof(RectTransform), typeof(Image));
            dividerObj.transform.SetParent(bgInner.transform, false);
            RectTransform divRt = dividerObj.GetComponent<RectTransform>();
            divRt.anchorMin = new Vector2(0f, 1f);
            divRt.anchorMax = new Vector2(1f, 1f);
            divRt.pivot = new Vector2(0.5f, 1f);
            // A 1px line from 67 to 68px below the top, 12px in from each side.
            divRt.offsetMin = new Vector2(12f, -68f);
            divRt.offsetMax = new Vector2(-12f, -67f);
            Image divImg = dividerObj.GetComponent<Image>();
            divImg.color = new Color(0.65f, 0.52f, 0.28f, 0.45f);

            // Stats Body Text
            GameObject statsObj = CreateRawText(bgInner.transform, bodyFont, 12, new Color(0.92f, 0.90f, 0.86f, 1f), TextAnchor.UpperLeft);
            RectTransform statsRt = statsObj.GetComponent<RectTransform>();
            statsRt.anchorMin = Vector2.zero;
            statsRt.anchorMax = Vector2.one;
            statsRt.offsetMin = new Vector2(12f, 7f);
            // Stats fill the card from 70px below the top to 7px above the bottom.
            statsRt.offsetMax = new Vector2(-10f, -70f);
            widgets.StatsText = statsObj.GetComponent<Text>();
            widgets.StatsText.supportRichText = true;
            widgets.StatsText.lineSpacing = 1.0f;
            widgets.StatsText.horizontalOverflow = HorizontalWrapMode.Wrap;
            // Wrapped text is truncated at the bottom, but best fit shrinks it from 12 down to 10
            // first, so long tooltips lose size before they lose lines.
            widgets.StatsText.verticalOverflow = VerticalWrapMode.Truncate;
            widgets.StatsText.resizeTextForBestFit = true;
            widgets.StatsText.resizeTextMinSize = 10;
            widgets.StatsText.resizeTextMaxSize = 12;

            // The click handler closes over this card's class.
            RPClassType captured = cls;
            Button btn = frameOuter.GetComponent<Button>();
            // No built-in color transition; highlighting comes only from UpdateSelectionVisuals.
            btn.transition = Selectable.Transition.None;
            btn.onClick.AddListener(() =>
            {
                s_selectedClass = captured;
                Player p = Player.m_localPlayer;
                // The current class is read again on each click so Confirm's enabled state matches
                // the player's class at that moment.
                RPClassType currentClass = p != null ? RPPlayerClassManager.GetPlayerClass(p) : RPClassType.None;
                UpdateSelectionVisuals(currentClass);
            });

            return widgets;
        }

        /// <summary>
        /// Creates a plain Text with a thin black outline; raycastTarget is off so text never
        /// blocks clicks meant for the card Button.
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
            txt.raycastTarget = false;

            Outline outline = go.GetComponent<Outline>();
            outline.effectColor = new Color(0f, 0f, 0f, 0.85f);
            outline.effectDistance = new Vector2(1f, -1f);
            return go;
        }

        /// <summary>
        /// Runs on every Open, so the texts follow the active language and mode, the footer layout
        /// follows s_allowCancel, and the badges follow currentClass.
        /// </summary>
        private static void RefreshLocalizedTexts(RPClassType currentClass)
        {
            s_headerTitle.text = Loc(s_isRespecFromScroll ? "$rp_ui_title_respec" : "$rp_ui_title_initial");
            s_headerSubtitle.text = Loc(s_isRespecFromScroll ? "$rp_ui_subtitle_respec" : "$rp_ui_subtitle_initial");
            s_confirmButtonText.text = Loc("$rp_ui_confirm");
            if (s_skillTreeButtonText != null)
            {
                s_skillTreeButtonText.text = Loc("$rp_ui_skill_tree_btn");
            }
            s_cancelButtonText.text = Loc("$rp_ui_cancel");

            // Reposition footer buttons based on whether cancel button is available
            RectTransform confirmRt = s_confirmButton.GetComponent<RectTransform>();
            RectTransform treeRt = s_skillTreeButton != null ? s_skillTreeButton.GetComponent<RectTransform>() : null;
            // With Cancel there are three buttons at -215, 35 and 250; without it, Confirm and
            // SkillTree sit symmetrically at -135 and +135.
            if (s_allowCancel)
            {
                s_cancelButton.gameObject.SetActive(true);
                confirmRt.anchoredPosition = new Vector2(-215f, 36f);
                if (treeRt != null) treeRt.anchoredPosition = new Vector2(35f, 36f);
                s_cancelButton.GetComponent<RectTransform>().anchoredPosition = new Vector2(250f, 36f);
            }
            else
            {
                s_cancelButton.gameObject.SetActive(false);
                confirmRt.anchoredPosition = new Vector2(-135f, 36f);
                if (treeRt != null) treeRt.anchoredPosition = new Vector2(135f, 36f);
            }

            // Populate card texts and badges
            for (int i = 0; i < s_cards.Count; i++)
            {
                CardWidgets w = s_cards[i];
                w.TitleText.text = Loc(RPClassConfig.GetClassToken(w.ClassType));
                w.RoleText.text = Loc(RPClassConfig.GetClassRoleToken(w.ClassType));
                // The stats body is built by RPClassConfig and is not passed through Loc here.
                w.StatsText.text = RPClassConfig.BuildClassTooltip(w.ClassType, false);

                // No badge appears when the player has no class yet.
                bool isCurrent = currentClass != RPClassType.None && w.ClassType == currentClass;
                w.CurrentBadge.SetActive(isCurrent);
                if (isCurrent)
                {
                    Text badgeTxt = w.CurrentBadge.GetComponentInChildren<Text>();
                    if (badgeTxt != null)
                    {
                        badgeTxt.text = Loc("$rp_ui_current");
                    }
                }
            }
        }

        /// <summary>
        /// Recolors every card: the selected one gets a border blended 45% from its class color
        /// toward gold and a lighter background, and all others get a muted border and a darker
        /// background.
        /// </summary>
        private static void UpdateSelectionVisuals(RPClassType currentClass)
        {
            for (int i = 0; i < s_cards.Count; i++)
            {
                CardWidgets w = s_cards[i];
                bool isSelected = w.ClassType == s_selectedClass;
                Color clsCol = RPClassConfig.GetClassColor(w.ClassType);

                if (isSelected)
                {
                    w.OuterBorder.color = Color.Lerp(clsCol, new Color(1.0f, 0.88f, 0.42f, 1f), 0.45f);
                    w.CardBg.color = new Color(0.18f, 0.14f, 0.11f, 0.97f);
                }
                else
                {
                    w.OuterBorder.color = new Color(0.36f, 0.29f, 0.2f, 0.72f);
                    w.CardBg.color = new Color(0.09f, 0.07f, 0.06f, 0.94f);
                }
            }

            // In respec mode the player's own class cannot be confirmed; on the initial pick,
            // confirming the current class is allowed.
            bool matchesCurrent = s_isRespecFromScroll && currentClass == s_selectedClass;
            s_confirmButton.interactable = !matchesCurrent;
        }

        /// <summary>
        /// Applies the highlighted class and closes. In respec mode it first needs a rebirth scroll
        /// in the inventory, and it closes without any change if no scroll is found.
        /// </summary>
        private static void OnConfirmClicked()
        {
            Player player = Player.m_localPlayer;
            if (player == null || s_selectedClass == RPClassType.None)
            {
                return;
            }

            if (s_isRespecFromScroll)
            {
                Inventory inventory = player.GetInventory();
                if (inventory == null)
                {
                    Close();
                    return;
                }

                ItemDrop.ItemData scroll = FindRebirthScrollInInventory(inventory);
                if (scroll == null)
                {
                    // Shows a center-screen notice and closes with the class unchanged.
                    player.Message(MessageHud.MessageType.Center, "Свиток Перерождения не найден в инвентаре!", 0, null, false);
                    Close();
                    return;
                }

                // Exactly one scroll is removed, before the class is set.
                inventory.RemoveOneItem(scroll);
                // The respec and initial paths call SetPlayerClass with a different last argument.
                RPPlayerClassManager.SetPlayerClass(player, s_selectedClass, true, false);

                string className = Loc(RPClassConfig.GetClassToken(s_selectedClass));
                // Two lines: the localized scroll-used text, then the chosen-class text with the
                // localized class name put into its {0}.
                string message = Loc("$msg_rp_rebirth_used") + "\n" + string.Format(Loc("$msg_rp_class_chosen"), className);
                player.Message(MessageHud.MessageType.Center, message, 0, RPIcons.GetClassIcon(s_selectedClass), false);
            }
            else
            {
                RPPlayerClassManager.SetPlayerClass(player, s_selectedClass, true, true);
            }

            Close();
        }

        /// <summary>
        /// Returns the first item whose shared name matches the scroll token, or null when none
        /// matches or the inventory is empty.
        /// </summary>
        private static ItemDrop.ItemData FindRebirthScrollInInventory(Inventory inv)
        {
            List<ItemDrop.ItemData> items = inv.GetAllItems();
            for (int i = 0; i < items.Count; i++)
            {
                ItemDrop.ItemData item = items[i];
                if (item != null && item.m_shared != null && item.m_shared.m_name == "$item_rp_rebirth_scroll")
                {
                    return item;
                }
            }
            return null;
        }
    }
}
