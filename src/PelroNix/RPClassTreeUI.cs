/*
 * Builds and drives a class evolution tree overlay on its own screen-space canvas. It also adds
 * three in-game extras through Harmony postfixes: a tree button beside the inventory info panel, a
 * relic ability slot cloned from the HUD guardian power element, and an XP bar above the hotbar.
 * Open or OpenPreview builds the overlay once through EnsureBuilt, then RefreshAllVisuals repaints
 * the header, medallions, conduits and inspector from the evolution and progression managers;
 * every click handler calls it again after acting. UpdateTick, when called each frame, animates
 * pulses, frees the cursor and handles Escape. All of this shares the static fields below, so only
 * one overlay exists at a time.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Jotunn.Managers;

namespace PelroNix
{
    public static class RPClassTreeUI
    {
        /// <summary>
        /// Top-level object that owns the dedicated canvas. Open activates it, Close deactivates
        /// it, and DestroyUI destroys it, taking the whole overlay hierarchy with it.
        /// </summary>
        private static GameObject s_canvasRootObj;
        private static Canvas s_dedicatedCanvas;
        private static CanvasScaler s_canvasScaler;
        /// <summary>
        /// Full-screen dim layer that holds the window. A null value here is the "not built" signal
        /// that EnsureBuilt, OpenInternal and RefreshAllVisuals check.
        /// </summary>
        private static GameObject s_rootOverlay;

        // --- RUNIC CONSTELLATION CONTAINERS ---
        private static GameObject s_warriorConstellationRoot;
        /// <summary>
        /// Medallions of the multi-node board, keyed by node id with ordinal comparison. They are
        /// built once from the Warrior node list and reused for every class with a full tree.
        /// RefreshAllVisuals swaps each widget's Def for the displayed class's definition under the
        /// same id.
        /// </summary>
        private static readonly Dictionary<string, NodeWidget> s_nodeWidgets = new Dictionary<string, NodeWidget>(StringComparer.Ordinal);
        /// <summary>
        /// One conduit per StandardTreeEdges pair whose two ends both exist in s_nodeWidgets.
        /// UpdateTick pulses the ones currently flagged as unlocked.
        /// </summary>
        private static readonly List<EdgeWidget> s_edgeWidgets = new List<EdgeWidget>();

        // --- STANDARD SINGLE-ROOT CONTAINERS ---
        private static GameObject s_singleRootModeContainer;
        /// <summary>
        /// Lone root medallion shown for classes without a full tree. Its Def is replaced with the
        /// displayed class's root on each refresh.
        /// </summary>
        private static NodeWidget s_singleRootWidget;
        /// <summary>
        /// Notice text under the single root medallion, filled from a localization token on each
        /// refresh.
        /// </summary>
        private static Text s_wipNoticeText;

        // --- HEADER UI CONTROLS ---
        private static Text s_headerTitleText;
        /// <summary>
        /// Shows available and total points, or the preview label in preview mode.
        /// </summary>
        private static Text s_pointsText;
        /// <summary>
        /// Border object of the header progress box. Hiding it hides the whole progression bar, and
        /// its Image is the border that gets recolored.
        /// </summary>
        private static GameObject s_progOuterObj;
        private static Image s_progBorderImg;
        /// <summary>
        /// The fill width is driven only by anchorMax.x in the range 0 to 1, so a progress fraction
        /// maps straight to a share of the bar.
        /// </summary>
        private static RectTransform s_progFillRt;
        private static Image s_progFillImg;
        private static Image s_progTrophyIconImg;
        private static Text s_progStatusText;
        /// <summary>
        /// Button on the progress box itself, so clicking anywhere on the bar requests a
        /// breakthrough.
        /// </summary>
        private static Button s_progBreakthroughBtn;

        // --- INSPECTOR UI CONTROLS ---
        private static Image s_inspGlowImg;
        /// <summary>
        /// Inspector images and texts are cached here so RefreshAllVisuals can restyle them without
        /// searching the hierarchy.
        /// </summary>
        private static Image s_inspFrameImg;
        private static Image s_inspIconImg;
        private static Text s_inspKindText;
        private static Text s_inspTitleText;
        private static Text s_inspSubText;
        private static Text s_inspDescText;
        /// <summary>
        /// Learn action for the selected node. It is also reached by double-clicking a medallion,
        /// and its interactable state mirrors whether the node can be learned now.
        /// </summary>
        private static Button s_learnBtn;
        private static Text s_learnBtnText;
        /// <summary>
        /// Respec action. It is hidden in preview mode and enabled only while the player has spent
        /// points in the displayed class.
        /// </summary>
        private static Button s_respecBtn;
        private static Text s_respecBtnText;
        private static Button s_closeBtn;
        private static Text s_closeBtnText;

        /// <summary>
        /// Class whose tree is drawn. In preview mode it can differ from the player's own class;
        /// every open overwrites it.
        /// </summary>
        private static RPClassType s_displayClass = RPClassType.Warrior;
        /// <summary>
        /// Node shown in the inspector. It is reset to root on every open and forced to root while
        /// the single-root board is shown.
        /// </summary>
        private static string s_selectedNodeId = "root";

        /// <summary>
        /// Logical open flag. IsOpen also requires the overlay object to be active, so an overlay
        /// deactivated elsewhere counts as closed.
        /// </summary>
        private static bool s_isOpen;
        /// <summary>
        /// Records whether this class currently holds a GUIManager input block. This keeps
        /// BlockInput(true) and BlockInput(false) paired across Open, Close, DestroyUI and
        /// UpdateTick.
        /// </summary>
        private static bool s_hasInputBlock;
        /// <summary>
        /// Preview shows a class read-only: unlock state is ignored, actions are disabled, and the
        /// progression bar is hidden.
        /// </summary>
        private static bool s_isPreviewMode;

        /// <summary>
        /// Together with s_lastClickedNodeId, this detects a second click on the same medallion
        /// within 0.35 seconds of unscaled time.
        /// </summary>
        private static float s_lastClickTime;
        private static string s_lastClickedNodeId = "";
        /// <summary>
        /// Escape is ignored until this unscaled time, set 0.12 seconds after opening. Without it,
        /// an Escape press registered in the frames right after opening would close the overlay at
        /// once.
        /// </summary>
        private static float s_ignoreEscapeUntilTime;

        // --- INVENTORY BUTTON ---
        private static GameObject s_invTreeBtnRoot;
        /// <summary>
        /// Parts of the inventory tree button, built once on the first inventory show and restyled
        /// on every show.
        /// </summary>
        private static Image s_invTreeBtnIcon;
        private static Text s_invTreeBtnLabel;
        /// <summary>
        /// Badge that shows either the unspent point count in red or a gold "!" for a ready
        /// breakthrough.
        /// </summary>
        private static GameObject s_invTreePointsBadgeObj;
        private static Text s_invTreePointsBadgeText;

        // --- HUD RELIC ABILITY CLONE ---
        private static GameObject s_hudRelicRootObj;
        /// <summary>
        /// Rect of the guardian power clone. Its anchoredPosition is kept beside the original each
        /// HUD update.
        /// </summary>
        private static RectTransform s_hudRelicRt;
        private static Image s_hudRelicIconImg;
        /// <summary>
        /// Name and cooldown texts inside the clone, found by mirroring the original's hierarchy
        /// paths.
        /// </summary>
        private static TMP_Text s_hudRelicNameTmp;
        private static TMP_Text s_hudRelicCooldownTmp;

        // --- HOTBAR XP BAR OVERLAY ---
        private static GameObject s_hotbarXpRootObj;
        /// <summary>
        /// Root rect of the hotbar XP bar, positioned in the hotbar's local space every hotbar
        /// update.
        /// </summary>
        private static RectTransform s_hotbarXpRt;
        private static Image s_hotbarXpBorderImg;
        private static RectTransform s_hotbarXpFillRt;
        private static Image s_hotbarXpFillImg;
        private static Text s_hotbarXpLabelText;
        /// <summary>
        /// Last values written to the hotbar label. The label text is rebuilt only when level, XP,
        /// requirement or key hint differs; -1 guarantees the first update writes it.
        /// </summary>
        private static int s_lastHotbarLv = -1;
        private static int s_lastHotbarXp = -1;
        private static int s_lastHotbarReq = -1;
        private static string s_lastHotbarKey = "";

        /// <summary>
        /// True only when the flag is set, the overlay exists and the overlay is active. Any of the
        /// three failing reads as closed.
        /// </summary>
        public static bool IsOpen => s_isOpen && s_rootOverlay != null && s_rootOverlay.activeSelf;

        /// <summary>
        /// Returns the localized text when localization is available and the token is non-empty.
        /// Otherwise it returns the token unchanged, with null becoming an empty string.
        /// </summary>
        private static string Loc(string token)
        {
            if (Localization.instance != null && !string.IsNullOrEmpty(token))
                return Localization.instance.Localize(token);
            return token ?? "";
        }

        /// <summary>
        /// Highlights bracketed terms and numbers/multipliers in solid gold bold.
        /// </summary>
        private static string ColorizeStatHighlights(string raw)
        {
            // Null or empty input yields an empty string, so callers can pass missing
            // localizations directly.
            if (string.IsNullOrEmpty(raw))
                return "";
            // Text that already has color tags is returned untouched. Wrapping it again would nest
            // or split those tags.
            if (raw.IndexOf("<color=", StringComparison.OrdinalIgnoreCase) >= 0)
                return raw;

            // The initial capacity leaves room for a few inserted tag pairs; the builder grows if
            // more are needed.
            System.Text.StringBuilder sb = new System.Text.StringBuilder(raw.Length + 64);
            int i = 0;
            int n = raw.Length;
            while (i < n)
            {
                char ch = raw[i];
                // A '[' with a later ']' wraps the whole bracketed span, both brackets included.
                // An unmatched '[' falls through and is copied as a plain character. Example:
                // "Press [Z] now" becomes "Press ", then "[Z]" in gold bold, then " now".
                if (ch == '[')
                {
                    int end = raw.IndexOf(']', i + 1);
                    if (end > i)
                    {
                        sb.Append("<color=#FFD878><b>");
                        sb.Append(raw, i, end - i + 1);
                        sb.Append("</b></color>");
                        i = end + 1;
                        continue;
                    }
                }

                // A number starts at a digit, or at '+', '-' or 'x' directly followed by a digit.
                // So "x2" and "+15" are highlighted with their prefix, while a lone '-' or an 'x'
                // before a letter is copied as is.
                bool numStart = char.IsDigit(ch) || (ch == '+' && i + 1 < n && char.IsDigit(raw[i + 1])) ||
                                (ch == '-' && i + 1 < n && char.IsDigit(raw[i + 1])) || (ch == 'x' && i + 1 < n && char.IsDigit(raw[i + 1]));
                if (numStart)
                {
                    int start = i;
                    i++;
                    // The run continues through digits, '.', ',' and '%'. Example: "+12.5% damage"
                    // highlights "+12.5%". A period directly after a number is absorbed too, so
                    // "10." is highlighted as a whole.
                    while (i < n && (char.IsDigit(raw[i]) || raw[i] == '.' || raw[i] == ',' || raw[i] == '%'))
                        i++;
                    sb.Append("<color=#FFD878><b>");
                    sb.Append(raw, start, i - start);
                    sb.Append("</b></color>");
                    continue;
                }

                // Any other character is copied unchanged, one at a time.
                sb.Append(ch);
                i++;
            }

            return sb.ToString();
        }

        /// <summary>
        /// Opens the tree for the local player's own class. It does nothing without a local player
        /// or when the player has no class.
        /// </summary>
        public static void Open()
        {
            Player local = Player.m_localPlayer;
            if (local == null)
                return;
            RPClassType cls = RPPlayerClassManager.GetPlayerClass(local);
            if (cls == RPClassType.None)
                return;
            OpenInternal(cls, false);
        }

        /// <summary>
        /// Shows any class's tree read-only, regardless of the player's class. RPClassType.None is
        /// rejected.
        /// </summary>
        public static void OpenPreview(RPClassType previewClass)
        {
            if (previewClass == RPClassType.None)
                return;
            OpenInternal(previewClass, true);
        }

        private static void OpenInternal(RPClassType targetClass, bool previewMode)
        {
            // Headless instances and a missing GUI front have nothing to build on, so opening is
            // skipped quietly.
            if (GUIManager.IsHeadless() || GUIManager.Instance == null || GUIManager.CustomGUIFront == null)
                return;

            // The canvas is built on first use. A still-null overlay afterwards means building did
            // not complete, so the open is abandoned.
            EnsureBuilt();
            if (s_rootOverlay == null)
                return;

            s_isPreviewMode = previewMode;
            s_displayClass = targetClass;
            // Each open starts on root, so a selection left over from another class is never
            // shown.
            s_selectedNodeId = "root";
            s_ignoreEscapeUntilTime = Time.unscaledTime + 0.12f;

            // A real open hides the inventory; a preview leaves it as it is.
            if (!previewMode && InventoryGui.IsVisible() && InventoryGui.instance != null)
                InventoryGui.instance.Hide();

            // Visuals are refreshed before activation, so the first visible frame already shows
            // current data.
            RefreshAllVisuals();

            s_canvasRootObj.SetActive(true);
            s_rootOverlay.SetActive(true);
            s_isOpen = true;
            // Forces canvas layout to update now instead of waiting for the end of the frame.
            Canvas.ForceUpdateCanvases();

            // The flag keeps a repeated Open from calling BlockInput(true) a second time, so a
            // single Close releases the block.
            if (!s_hasInputBlock)
            {
                s_hasInputBlock = true;
                GUIManager.BlockInput(true);
            }

            // The cursor is freed so medallions and buttons can be clicked.
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
        }

        /// <summary>
        /// Hides the overlay and canvas and releases the input block if this class took it. Every
        /// object is null-checked, so it also works before anything is built.
        /// </summary>
        public static void Close()
        {
            s_isOpen = false;
            s_isPreviewMode = false;
            if (s_rootOverlay != null)
                s_rootOverlay.SetActive(false);
            if (s_canvasRootObj != null)
                s_canvasRootObj.SetActive(false);

            if (s_hasInputBlock)
            {
                s_hasInputBlock = false;
                GUIManager.BlockInput(false);
            }

            // When the class selection screen is still open, the cursor stays free for it.
            // Otherwise cursor state is left to the game.
            if (RPClassSelectionUI.IsOpen)
            {
                Cursor.lockState = CursorLockMode.None;
                Cursor.visible = true;
            }
        }

        /// <summary>
        /// Destroys the canvas hierarchy and resets state so the next open rebuilds through
        /// EnsureBuilt. The inventory button, HUD relic clone and hotbar XP bar are separate
        /// objects and are left alone.
        /// </summary>
        public static void DestroyUI()
        {
            s_isOpen = false;
            s_isPreviewMode = false;
            if (s_hasInputBlock)
            {
                s_hasInputBlock = false;
                GUIManager.BlockInput(false);
            }

            if (s_canvasRootObj != null)
            {
                UnityEngine.Object.Destroy(s_canvasRootObj);
                s_canvasRootObj = null;
                // Clearing the overlay reference is what makes EnsureBuilt rebuild; the overlay
                // was a child of the destroyed canvas.
                s_rootOverlay = null;
            }

            // These caches point into destroyed objects, so they are emptied along with it.
            s_nodeWidgets.Clear();
            s_edgeWidgets.Clear();
            s_singleRootWidget = null;
        }

        public static void UpdateTick()
        {
            // If the overlay was deactivated without Close, this releases a leftover input block
            // so game input does not stay blocked.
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

            // Cursor unlocking is reapplied every frame while open, not only once in OpenInternal.
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;

            // Both curves use the same 3.2 rad/s sine of unscaled time, so they keep running while
            // the game is paused. pulse scales alpha between 0.72 and 1.0; scalePulse scales the
            // ring between 0.965 and 1.035.
            float pulse = 0.86f + (Mathf.Sin(Time.unscaledTime * 3.2f) * 0.14f);
            float scalePulse = 1f + (Mathf.Sin(Time.unscaledTime * 3.2f) * 0.035f);

            // Pulse progression border if awaiting breakthrough button click
            if (!s_isPreviewMode && s_progBorderImg != null)
            {
                // Applies only while XP is capped and waiting for a breakthrough. When ready, the
                // border alpha pulses between 0.44 and 1.0 at 5 rad/s; otherwise the border is a
                // steady orange. Outside that state it keeps whatever RefreshHeaderProgressionBar
                // set.
                Player lp = Player.m_localPlayer;
                if (lp != null && RPClassProgressionManager.IsAtXpCapWaitingForBreakthrough(lp))
                {
                    bool ready = RPClassProgressionManager.CanPerformBreakthrough(lp);
                    float borderPulse = 0.72f + (Mathf.Sin(Time.unscaledTime * 5.0f) * 0.28f);
                    s_progBorderImg.color = ready ? new Color(1f, 0.86f, 0.30f, borderPulse) : new Color(0.92f, 0.62f, 0.24f, 0.88f);
                }
            }

            // This branch matches the one RefreshAllVisuals takes for the same class, since only
            // that container is active.
            if (RPClassEvolutionManager.IsFullTreeImplementedForClass(s_displayClass))
            {
                // Multi-node constellation mode: dictionary-keyed lookup of the selected node
                if (!string.IsNullOrEmpty(s_selectedNodeId) && s_nodeWidgets.TryGetValue(s_selectedNodeId, out NodeWidget sNw))
                {
                    // The ring is active only on the selected medallion, so only the selection
                    // visibly breathes.
                    if (sNw.SelectionRingImg != null && sNw.SelectionRingImg.gameObject.activeSelf)
                        sNw.SelectionRingImg.rectTransform.localScale = new Vector3(scalePulse, scalePulse, 1f);
                }

                // Animate unlocked edges (pulsing glowing energy beams) using cached references
                for (int e = 0; e < s_edgeWidgets.Count; e++)
                {
                    EdgeWidget edge = s_edgeWidgets[e];
                    // Only unlocked edges animate. Alpha is scaled from the cached base color each
                    // frame, not from the current color, so it never compounds. Example: base
                    // alpha 0.96 times pulse 0.72 gives about 0.69.
                    if (edge.CurrentlyUnlocked && edge.CoreBeamImg != null)
                    {
                        Color c = edge.BaseUnlockedColor;
                        c.a = Mathf.Clamp01(edge.BaseUnlockedColor.a * pulse);
                        edge.CoreBeamImg.color = c;
                    }
                }
            }
            else
            {
                // Standard 1-node root mode: animate single root medallion ring pulse
                if (s_singleRootWidget != null && s_singleRootWidget.SelectionRingImg != null && s_singleRootWidget.SelectionRingImg.gameObject.activeSelf)
                    s_singleRootWidget.SelectionRingImg.rectTransform.localScale = new Vector3(scalePulse, scalePulse, 1f);
            }

            // Escape closes the overlay
            if (Time.unscaledTime >= s_ignoreEscapeUntilTime && Input.GetKeyDown(KeyCode.Escape))
            {
                // Escape counts only after the short grace period set on open.
                Close();
            }
        }

        /// <summary>
        /// Fixed layout coordinates relative to the board center, in canvas units at the 1920x1080
        /// reference. Branch A mirrors branch B across x = 0, and the relic nodes sit on the center
        /// column below root. Unknown ids fall back to the center, where relic1 also sits.
        /// </summary>
        private static Vector2 GetConstellationNodePosition(string nodeId)
        {
            switch (nodeId)
            {
                case "root": return new Vector2(0.0f, 264.0f);

                case "a1": return new Vector2(-216.0f, 134.0f);
                case "a2": return new Vector2(-302.0f, 2.0f);
                case "a3": return new Vector2(-252.0f, -132.0f);
                case "ultA": return new Vector2(-176.0f, -252.0f);

                case "relic1": return new Vector2(0.0f, 2.0f);
                case "relic2": return new Vector2(0.0f, -132.0f);

                case "b1": return new Vector2(216.0f, 134.0f);
                case "b2": return new Vector2(302.0f, 2.0f);
                case "b3": return new Vector2(252.0f, -132.0f);
                case "ultB": return new Vector2(176.0f, -252.0f);

                default: return Vector2.zero;
            }
        }

        private static void EnsureBuilt()
        {
            if (s_rootOverlay != null)
                return;

            // Node definitions must exist before GetClassNodes is read further down.
            RPClassEvolutionManager.EnsureDefinitions();

            // A separate canvas with its own raycaster, kept across scene loads until DestroyUI,
            // gives the overlay its own sort order and scaling.
            s_canvasRootObj = new GameObject("Ixdatix_RPClassTreeCanvas", typeof(RectTransform), typeof(Canvas), typeof(CanvasScaler), typeof(GraphicRaycaster));
            UnityEngine.Object.DontDestroyOnLoad(s_canvasRootObj);
            if (GUIManager.CustomGUIFront != null)
                s_canvasRootObj.layer = GUIManager.CustomGUIFront.layer;

            s_dedicatedCanvas = s_canvasRootObj.GetComponent<Canvas>();
            // Screen-space overlay with a high sortingOrder draws above overlay canvases that have
            // a lower order.
            s_dedicatedCanvas.renderMode = RenderMode.ScreenSpaceOverlay;
            s_dedicatedCanvas.pixelPerfect = true;
            s_dedicatedCanvas.sortingOrder = 2525;

            s_canvasScaler = s_canvasRootObj.GetComponent<CanvasScaler>();
            // Scales against 1920x1080 with Shrink, which takes the smaller of the width and
            // height factors so the 1400x936 window always fits. Example: at 2560x1080 the factors
            // are 1.33 and 1.0, so 1.0 is used.
            s_canvasScaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            s_canvasScaler.referenceResolution = new Vector2(1920f, 1080f);
            s_canvasScaler.screenMatchMode = CanvasScaler.ScreenMatchMode.Shrink;

            // Semi-transparent dark overlay backdrop dim
            s_rootOverlay = new GameObject("Ixdatix_RPClassTreeOverlay", typeof(RectTransform), typeof(Image));
            // The dim layer is stretched over the whole canvas. Its Image keeps the default
            // raycast target, so clicks outside the window land on it instead of the game UI
            // behind.
            s_rootOverlay.transform.SetParent(s_canvasRootObj.transform, false);
            RectTransform ovrt = s_rootOverlay.GetComponent<RectTransform>();
            ovrt.anchorMin = Vector2.zero;
            ovrt.anchorMax = Vector2.one;
            ovrt.offsetMin = Vector2.zero;
            ovrt.offsetMax = Vector2.zero;
            s_rootOverlay.GetComponent<Image>().color = new Color(0.02f, 0.02f, 0.02f, 0.88f);

            // Woodpanel base window (Norse themed container)
            GameObject window = GUIManager.Instance.CreateWoodpanel(
                parent: s_rootOverlay.transform,
                anchor: new Vector2(0.5f, 0.5f),
                position: new Vector2(0.5f, 0.5f),
                anchoredPosition: Vector2.zero,
                width: 1400f,
                height: 936f,
                draggable: false);

            // Fonts from Jotunn GUIManager with fallbacks
            Font fontTitle = GUIManager.Instance.NorseBold != null ? GUIManager.Instance.NorseBold : GUIManager.Instance.AveriaSerifBold;
            Font fontSerif = GUIManager.Instance.AveriaSerif != null ? GUIManager.Instance.AveriaSerif : Resources.GetBuiltinResource<Font>("Arial.ttf");
            Font fontBoldSerif = GUIManager.Instance.AveriaSerifBold != null ? GUIManager.Instance.AveriaSerifBold : fontSerif;

            // Top banner: character title
            GameObject titleObj = GUIManager.Instance.CreateText(
                text: "",
                parent: window.transform,
                anchor: new Vector2(0.0f, 1.0f),
                position: new Vector2(0.0f, 1.0f),
                anchoredPos: new Vector2(316f, -38f),
                font: fontTitle,
                fontSize: 32,
                color: new Color(1.0f, 0.84f, 0.40f, 1.0f),
                outline: true,
                outlineColor: Color.black,
                width: 560f,
                height: 46f,
                addContentSizeFitter: false);
            // The title is left-aligned inside a fixed 560-wide box, so long class names stay in
            // place.
            s_headerTitleText = titleObj.GetComponent<Text>();
            s_headerTitleText.alignment = TextAnchor.MiddleLeft;

            // Header Progression Border and Fill tracks
            GameObject progBox = CreateFramedBox(window.transform, new Vector2(142f, 428f), new Vector2(456f, 40f), new Color(0.08f, 0.07f, 0.06f, 0.96f), new Color(0.70f, 0.54f, 0.26f, 0.92f));
            // CreateFramedBox returns the inner panel, so its parent is the border object that
            // gets hidden and recolored.
            s_progOuterObj = progBox.transform.parent.gameObject;
            s_progBorderImg = s_progOuterObj.GetComponent<Image>();

            // Bar fill is inset by 1px on every side so it sits inside the border frame.
            GameObject progFill = new GameObject("ClassXpFill", typeof(RectTransform), typeof(Image));
            progFill.transform.SetParent(progBox.transform, false);
            s_progFillRt = progFill.GetComponent<RectTransform>();
            // The fill is anchored to the left edge with zero anchor width;
            // RefreshHeaderProgressionBar widens it by moving anchorMax.x to the progress
            // fraction.
            s_progFillRt.anchorMin = new Vector2(0.0f, 0.0f);
            s_progFillRt.anchorMax = new Vector2(0.0f, 1.0f);
            s_progFillRt.offsetMin = new Vector2(1f, 1f);
            s_progFillRt.offsetMax = new Vector2(-1f, -1f);
            s_progFillImg = progFill.GetComponent<Image>();
            s_progFillImg.color = new Color(0.68f, 0.46f, 0.14f, 0.72f);
            s_progFillImg.raycastTarget = false;

            // Miniature breakthrough trophy icon
            GameObject progTrophyIcon = new GameObject("BreakthroughTrophyIcon", typeof(RectTransform), typeof(Image));
            progTrophyIcon.transform.SetParent(progBox.transform, false);
            RectTransform progTrophyRt = progTrophyIcon.GetComponent<RectTransform>();
            progTrophyRt.anchorMin = new Vector2(0.0f, 0.5f);
            progTrophyRt.anchorMax = new Vector2(0.0f, 0.5f);
            // A left pivot with x = 6 pins the icon just inside the bar's left end, whatever the
            // bar's width.
            progTrophyRt.pivot = new Vector2(0.0f, 0.5f);
            progTrophyRt.anchoredPosition = new Vector2(6f, 0f);
            progTrophyRt.sizeDelta = new Vector2(30f, 30f);
            s_progTrophyIconImg = progTrophyIcon.GetComponent<Image>();
            s_progTrophyIconImg.preserveAspect = true;
            s_progTrophyIconImg.raycastTarget = false;

            // The status label covers the bar on top of the fill and uses rich text for the
            // colored trophy counter.
            s_progStatusText = CreateSimpleLabel(progBox.transform, new Vector2(16f, 0f), new Vector2(404f, 36f), fontBoldSerif, 13, new Color(0.98f, 0.93f, 0.82f, 1.0f), TextAnchor.MiddleCenter);
            s_progStatusText.supportRichText = true;

            // Clicking the bar triggers the breakthrough
            s_progBreakthroughBtn = progBox.AddComponent<Button>();
            // There is no visual transition. Color changes from the refresh and UpdateTick are the
            // only feedback, and the button is interactable only when XP has reached the
            // requirement.
            s_progBreakthroughBtn.transition = Selectable.Transition.None;
            s_progBreakthroughBtn.onClick.AddListener(() =>
            {
                OnBreakthroughClicked();
            });

            // Header Soulpoint framed box
            GameObject spBox = CreateFramedBox(window.transform, new Vector2(522f, 428f), new Vector2(272f, 40f), new Color(0.11f, 0.09f, 0.07f, 0.94f), new Color(0.76f, 0.58f, 0.28f, 0.92f));
            // Points text is centered in the framed box beside the progress bar.
            s_pointsText = CreateSimpleLabel(spBox.transform, Vector2.zero, new Vector2(258f, 36f), fontBoldSerif, 16, new Color(1.0f, 0.88f, 0.50f, 1.0f), TextAnchor.MiddleCenter);

            // --- BODY REGION: HAND-DIVIDED PARCHMENT MODULES ---
            // LEFT CONSTELLATION PARCHMENT MODULE
            GameObject constellationFrame = CreateFramedBox(window.transform, new Vector2(-216f, -34f), new Vector2(896f, 776f), new Color(0.06f, 0.06f, 0.06f, 0.98f), new Color(0.64f, 0.48f, 0.24f, 0.94f));

            // Board background watermark sprite layer
            Sprite gridSprite = RPIcons.GetTreeBoardBgSprite();
            // The watermark is optional; without a sprite, the frame's dark background shows
            // through.
            if (gridSprite != null)
            {
                GameObject gridObj = new GameObject("YggdrasilRunestoneSlab", typeof(RectTransform), typeof(Image));
                gridObj.transform.SetParent(constellationFrame.transform, false);
                RectTransform grt = gridObj.GetComponent<RectTransform>();
                grt.anchorMin = Vector2.zero;
                grt.anchorMax = Vector2.one;
                grt.offsetMin = Vector2.zero;
                grt.offsetMax = Vector2.zero;
                Image gridImg = gridObj.GetComponent<Image>();
                gridImg.sprite = gridSprite;
                gridImg.color = new Color(0.88f, 0.86f, 0.84f, 0.96f);
                gridImg.raycastTarget = false;
            }

            // One container holds conduits and medallions, so RefreshAllVisuals can switch the
            // whole multi-node board with a single SetActive.
            s_warriorConstellationRoot = new GameObject("WarriorConstellationRoot", typeof(RectTransform));
            s_warriorConstellationRoot.transform.SetParent(constellationFrame.transform, false);
            RectTransform crt = s_warriorConstellationRoot.GetComponent<RectTransform>();
            crt.anchorMin = new Vector2(0.5f, 0.5f);
            crt.anchorMax = new Vector2(0.5f, 0.5f);
            crt.sizeDelta = new Vector2(896f, 776f);
            crt.anchoredPosition = Vector2.zero;

            // Runic conduits underneath (grooves + glowing cores)
            GameObject edgesLayer = new GameObject("RunicConduitsLayer", typeof(RectTransform));
            // The edge layer is added before the node layer, so conduits render beneath the
            // medallions.
            edgesLayer.transform.SetParent(s_warriorConstellationRoot.transform, false);

            // Medallions on top
            GameObject nodesLayer = new GameObject("MedallionsLayer", typeof(RectTransform));
            nodesLayer.transform.SetParent(s_warriorConstellationRoot.transform, false);

            // 1. Instantiate all medallions
            s_nodeWidgets.Clear();
            // Layout and widgets come from the Warrior definitions only. Other full-tree classes
            // are drawn on these same widgets, matched by node id.
            List<RPEvolutionNodeDef> nodeDefs = RPClassEvolutionManager.GetClassNodes(RPClassType.Warrior);
            if (nodeDefs != null)
            {
                for (int i = 0; i < nodeDefs.Count; i++)
                {
                    RPEvolutionNodeDef def = nodeDefs[i];
                    Vector2 npos = GetConstellationNodePosition(def.Id);
                    NodeWidget nw = CreateMedallionNode(nodesLayer.transform, def, npos, fontBoldSerif);
                    // Indexer assignment: a duplicate id replaces the earlier dictionary entry.
                    s_nodeWidgets[def.Id] = nw;
                }
            }

            // 2. Instantiate connective constellation track bridges
            s_edgeWidgets.Clear();
            // Each edge entry is a [from, to] pair of node ids. Pairs naming an id with no
            // medallion are skipped without a conduit.
            for (int e = 0; e < RPClassEvolutionManager.StandardTreeEdges.Length; e++)
            {
                string fId = RPClassEvolutionManager.StandardTreeEdges[e][0];
                string tId = RPClassEvolutionManager.StandardTreeEdges[e][1];

                if (s_nodeWidgets.TryGetValue(fId, out NodeWidget fn) && s_nodeWidgets.TryGetValue(tId, out NodeWidget tn))
                {
                    // CenterPos already includes the medallion's 6-unit lift, so conduits meet the
                    // frame centers rather than the hit-area centers.
                    EdgeWidget edge = CreateRunicConduit(edgesLayer.transform, fId, tId, fn.CenterPos, tn.CenterPos);
                    s_edgeWidgets.Add(edge);
                }
            }

            // SINGLE-ROOT MODE PANEL (classes without a full tree)
            s_singleRootModeContainer = new GameObject("SingleRootModeContainer", typeof(RectTransform));
            s_singleRootModeContainer.transform.SetParent(constellationFrame.transform, false);
            RectTransform srt = s_singleRootModeContainer.GetComponent<RectTransform>();
            srt.anchorMin = new Vector2(0.5f, 0.5f);
            srt.anchorMax = new Vector2(0.5f, 0.5f);
            srt.sizeDelta = new Vector2(896f, 776f);
            srt.anchoredPosition = Vector2.zero;

            // Uses Warrior root tokens only to create the widget. RefreshAllVisuals then replaces
            // Def, artwork and title with the displayed class's root definition.
            RPEvolutionNodeDef rootDef = new RPEvolutionNodeDef
            {
                Id = "root",
                Tier = 0,
                Column = 1,
                Kind = RPEvolutionNodeKind.Root,
                TitleToken = "$rp_war_node_root_title",
                SubtitleToken = "$rp_war_node_root_sub",
                DescToken = "$rp_war_node_root_desc",
                IconKey = "war_root"
            };
            // The root sits above center, with the notice text below it.
            s_singleRootWidget = CreateMedallionNode(s_singleRootModeContainer.transform, rootDef, new Vector2(0f, 120f), fontBoldSerif);

            // A tall wrapping box leaves room for a multi-line notice.
            s_wipNoticeText = CreateSimpleLabel(s_singleRootModeContainer.transform,
                new Vector2(0f, -72f),
                new Vector2(680f, 130f),
                fontBoldSerif,
                19,
                new Color(0.92f, 0.86f, 0.74f, 1.0f),
                TextAnchor.MiddleCenter);

            // RIGHT INSPECTOR PARCHMENT MODULE
            GameObject inspectorFrame = CreateFramedBox(window.transform, new Vector2(452f, -34f), new Vector2(416f, 776f), new Color(0.08f, 0.07f, 0.06f, 0.97f), new Color(0.68f, 0.52f, 0.26f, 0.94f));

            // Decorative golden corner runic pips for inspector card
            CreateCornerPip(inspectorFrame.transform, new Vector2(-196f, 376f));
            // Pips sit just inside the four corners of the inspector frame.
            CreateCornerPip(inspectorFrame.transform, new Vector2(196f, 376f));
            CreateCornerPip(inspectorFrame.transform, new Vector2(-196f, -376f));
            CreateCornerPip(inspectorFrame.transform, new Vector2(196f, -376f));

            // Soft glow behind the inspector medallion; its color follows class and branch on
            // refresh.
            GameObject inspGlowObj = new GameObject("InspectorGlow", typeof(RectTransform), typeof(Image));
            inspGlowObj.transform.SetParent(inspectorFrame.transform, false);
            RectTransform igrt = inspGlowObj.GetComponent<RectTransform>();
            igrt.anchoredPosition = new Vector2(0f, 300f);
            igrt.sizeDelta = new Vector2(168f, 168f);
            s_inspGlowImg = inspGlowObj.GetComponent<Image>();
            s_inspGlowImg.sprite = RPIcons.GetRadialGlowSprite();
            s_inspGlowImg.color = new Color(1.0f, 0.62f, 0.22f, 0.34f);
            s_inspGlowImg.raycastTarget = false;

            GameObject inspFrameObj = new GameObject("InspectorMedallionFrame", typeof(RectTransform), typeof(Image));
            inspFrameObj.transform.SetParent(inspectorFrame.transform, false);
            RectTransform ifrt = inspFrameObj.GetComponent<RectTransform>();
            ifrt.anchoredPosition = new Vector2(0f, 300f);
            ifrt.sizeDelta = new Vector2(108f, 108f);
            s_inspFrameImg = inspFrameObj.GetComponent<Image>();
            // Initial frame sprite only; RefreshAllVisuals sets the real shape and tier for the
            // selected node.
            s_inspFrameImg.sprite = RPIcons.GetMedallionFrameSprite(2, 2);
            s_inspFrameImg.preserveAspect = true;
            s_inspFrameImg.raycastTarget = false;

            // The artwork is a child of the frame, so it stays centered on it.
            GameObject inspIconObj = new GameObject("InspectorArtwork", typeof(RectTransform), typeof(Image));
            inspIconObj.transform.SetParent(inspFrameObj.transform, false);
            RectTransform iirt = inspIconObj.GetComponent<RectTransform>();
            iirt.anchoredPosition = Vector2.zero;
            iirt.sizeDelta = new Vector2(82f, 82f);
            s_inspIconImg = inspIconObj.GetComponent<Image>();
            s_inspIconImg.preserveAspect = true;
            s_inspIconImg.raycastTarget = false;

            // Kind, title and subtitle are stacked downward at 226, 196 and 168.
            s_inspKindText = CreateSimpleLabel(inspectorFrame.transform, new Vector2(0f, 226f), new Vector2(372f, 24f), fontBoldSerif, 14, new Color(0.98f, 0.80f, 0.38f, 1.0f), TextAnchor.MiddleCenter);
            s_inspTitleText = CreateSimpleLabel(inspectorFrame.transform, new Vector2(0f, 196f), new Vector2(380f, 32f), fontBoldSerif, 21, Color.white, TextAnchor.MiddleCenter);
            s_inspSubText = CreateSimpleLabel(inspectorFrame.transform, new Vector2(0f, 168f), new Vector2(372f, 24f), fontSerif, 15, new Color(0.80f, 0.74f, 0.64f, 1.0f), TextAnchor.MiddleCenter);

            GameObject lineObj = new GameObject("NordicDivider", typeof(RectTransform), typeof(Image));
            lineObj.transform.SetParent(inspectorFrame.transform, false);
            RectTransform lrt = lineObj.GetComponent<RectTransform>();
            lrt.anchoredPosition = new Vector2(0f, 146f);
            lrt.sizeDelta = new Vector2(356f, 2f);
            lineObj.GetComponent<Image>().color = new Color(0.68f, 0.52f, 0.26f, 0.65f);
            // A pip at the divider's center decorates the line.
            CreateCornerPip(inspectorFrame.transform, new Vector2(0f, 146f));

            // The description box is top-left aligned and tall. Because labels overflow
            // vertically, longer text runs past the box instead of being cut off.
            s_inspDescText = CreateSimpleLabel(inspectorFrame.transform, new Vector2(0f, -18f), new Vector2(364f, 292f), fontSerif, 16, new Color(0.94f, 0.91f, 0.85f, 1.0f), TextAnchor.UpperLeft);
            s_inspDescText.supportRichText = true;
            s_inspDescText.lineSpacing = 1.18f;

            // Inspector action buttons
            GameObject learnBtnOut = GUIManager.Instance.CreateButton("", inspectorFrame.transform,
                new Vector2(0.5f, 0f), new Vector2(0.5f, 0f), new Vector2(0f, 150f), 364f, 48f);
            // Buttons are anchored to the bottom center of the inspector and stacked upward at 36,
            // 92 and 150.
            s_learnBtn = learnBtnOut.GetComponent<Button>();
            // The button's label is a child Text; the null check covers a button built without
            // one.
            s_learnBtnText = learnBtnOut.GetComponentInChildren<Text>();
            if (s_learnBtnText != null) s_learnBtnText.fontSize = 17;
            // Listeners are added once at build time and read shared state when clicked.
            s_learnBtn.onClick.AddListener(() =>
            {
                OnLearnClicked();
            });

            GameObject respecBtnOut = GUIManager.Instance.CreateButton("", inspectorFrame.transform,
                new Vector2(0.5f, 0f), new Vector2(0.5f, 0f), new Vector2(0f, 92f), 364f, 44f);
            // The respec label is set on every refresh because the cost is read from config each
            // time.
            s_respecBtn = respecBtnOut.GetComponent<Button>();
            s_respecBtnText = respecBtnOut.GetComponentInChildren<Text>();
            if (s_respecBtnText != null) s_respecBtnText.fontSize = 16;
            s_respecBtn.onClick.AddListener(() =>
            {
                OnRespecClicked();
            });

            GameObject closeBtnOut = GUIManager.Instance.CreateButton("", inspectorFrame.transform,
                new Vector2(0.5f, 0f), new Vector2(0.5f, 0f), new Vector2(0f, 36f), 364f, 42f);
            // The close label switches between close and back depending on preview mode.
            s_closeBtn = closeBtnOut.GetComponent<Button>();
            s_closeBtnText = closeBtnOut.GetComponentInChildren<Text>();
            if (s_closeBtnText != null) s_closeBtnText.fontSize = 16;
            s_closeBtn.onClick.AddListener(() =>
            {
                Close();
            });
        }

        /// <summary>
        /// Small decorative diamond; it is not a raycast target, so it never takes clicks.
        /// </summary>
        private static void CreateCornerPip(Transform parent, Vector2 anchoredPos)
        {
            GameObject pip = new GameObject("RunePip", typeof(RectTransform), typeof(Image));
            pip.transform.SetParent(parent, false);
            RectTransform rt = pip.GetComponent<RectTransform>();
            rt.anchoredPosition = anchoredPos;
            rt.sizeDelta = new Vector2(14f, 14f);
            Image img = pip.GetComponent<Image>();
            img.sprite = RPIcons.GetDiamondPipSprite();
            img.raycastTarget = false;
        }

        // --- UI Helpers ---

        private static NodeWidget CreateMedallionNode(Transform parent, RPEvolutionNodeDef def, Vector2 centerPos, Font boldFont)
        {
            // Proportions: big sockets for Relic/Ultimate, medium for Root, standard small for Passive
            int shape = 0;
            // The shape index feeds GetMedallionFrameSprite: 0 for passives, 1 for relic kinds, 2
            // for ultimate and root. The base width drives every other size in the medallion.
            float baseWidth = 76f;
            if (def.Kind == RPEvolutionNodeKind.Relic || def.Kind == RPEvolutionNodeKind.RelicUpgrade)
            {
                shape = 1;
                baseWidth = 84f;
            }
            else if (def.Kind == RPEvolutionNodeKind.Ultimate)
            {
                shape = 2; // 8-Point Sun
                baseWidth = 94f;
            }
            else if (def.Kind == RPEvolutionNodeKind.Root)
            {
                shape = 2; // 8-Point Sun
                baseWidth = 90f;
            }

            // The outer object is both the hit area and the button. It is larger than the frame so
            // the ribbon below is clickable too.
            GameObject outer = new GameObject("Medallion_" + def.Id, typeof(RectTransform), typeof(Image), typeof(Button));
            outer.transform.SetParent(parent, false);
            RectTransform outerRt = outer.GetComponent<RectTransform>();
            outerRt.anchorMin = new Vector2(0.5f, 0.5f);
            outerRt.anchorMax = new Vector2(0.5f, 0.5f);
            outerRt.anchoredPosition = centerPos;
            // Example: a passive with base 76 gets a 100x112 hit area.
            outerRt.sizeDelta = new Vector2(baseWidth + 24f, baseWidth + 36f);

            Image outerImg = outer.GetComponent<Image>();
            // The Image supplies the Button's click area while staying practically invisible.
            outerImg.color = new Color(0, 0, 0, 0.001f); // transparent raycast target

            // 1. Ambient glow halo
            GameObject glow = new GameObject("GlowHalo", typeof(RectTransform), typeof(Image));
            glow.transform.SetParent(outer.transform, false);
            RectTransform glowRt = glow.GetComponent<RectTransform>();
            // Layers are lifted 6 units so the ribbon below has room; CenterPos adds the same
            // offset.
            glowRt.anchoredPosition = new Vector2(0f, 6f);
            // The halo is 1.62 times the base width, for example about 123 units for a passive.
            glowRt.sizeDelta = new Vector2(baseWidth * 1.62f, baseWidth * 1.62f);
            Image glowImg = glow.GetComponent<Image>();
            glowImg.sprite = RPIcons.GetRadialGlowSprite();
            glowImg.raycastTarget = false;

            // 2. Selection double ring
            GameObject selRing = new GameObject("SelectionRing", typeof(RectTransform), typeof(Image));
            selRing.transform.SetParent(outer.transform, false);
            RectTransform selRt = selRing.GetComponent<RectTransform>();
            selRt.anchoredPosition = new Vector2(0f, 6f);
            // 14 units wider than the frame. UpdateTick scales this ring while it is active.
            selRt.sizeDelta = new Vector2(baseWidth + 14f, baseWidth + 14f);
            Image selImg = selRing.GetComponent<Image>();
            // The ring uses frame tier 4 of the same shape.
            selImg.sprite = RPIcons.GetMedallionFrameSprite(shape, 4);
            selImg.color = new Color(1f, 0.92f, 0.55f, 0.92f);
            selImg.raycastTarget = false;

            // 3. Medallion Bezel Frame
            GameObject frame = new GameObject("MedallionFrame", typeof(RectTransform), typeof(Image));
            frame.transform.SetParent(outer.transform, false);
            RectTransform frRt = frame.GetComponent<RectTransform>();
            frRt.anchoredPosition = new Vector2(0f, 6f);
            frRt.sizeDelta = new Vector2(baseWidth, baseWidth);
            Image frImg = frame.GetComponent<Image>();
            frImg.sprite = RPIcons.GetMedallionFrameSprite(shape, 0);
            frImg.preserveAspect = true;
            frImg.raycastTarget = false;

            // 4. Medallion icon artwork
            GameObject art = new GameObject("Artwork", typeof(RectTransform), typeof(Image));
            art.transform.SetParent(frame.transform, false);
            RectTransform artRt = art.GetComponent<RectTransform>();
            artRt.anchoredPosition = Vector2.zero;
            // Artwork fills 78% of the frame, for example about 70 units for a 90-wide root.
            float artSize = baseWidth * 0.78f;
            artRt.sizeDelta = new Vector2(artSize, artSize);
            Image artImg = art.GetComponent<Image>();
            artImg.sprite = RPIcons.GetEvolutionNodeIcon(def.IconKey);
            artImg.preserveAspect = true;
            artImg.raycastTarget = false;

            // 5. Ribbon banner plate strip
            float bannerWidth = def.Kind == RPEvolutionNodeKind.Ultimate ? 196f : 178f;
            float bannerHeight = 26f;
            // Places the ribbon just under the frame. The frame center is at +6, its bottom edge
            // at 6 − base/2, and the ribbon sits 9 more units down. Example: a passive with base
            // 76 gives 6 − 38 − 9 = −41.
            float bannerOffset = (6f - (baseWidth * 0.5f) - 9f);

            GameObject bannerOut = new GameObject("RibbonBorder", typeof(RectTransform), typeof(Image));
            bannerOut.transform.SetParent(outer.transform, false);
            RectTransform bannerOutRt = bannerOut.GetComponent<RectTransform>();
            bannerOutRt.anchoredPosition = new Vector2(0f, bannerOffset);
            bannerOutRt.sizeDelta = new Vector2(bannerWidth, bannerHeight);
            Image bannerOutImg = bannerOut.GetComponent<Image>();
            bannerOutImg.raycastTarget = false;

            GameObject bannerIn = new GameObject("RibbonBg", typeof(RectTransform), typeof(Image));
            bannerIn.transform.SetParent(bannerOut.transform, false);
            RectTransform bannerInRt = bannerIn.GetComponent<RectTransform>();
            bannerInRt.anchorMin = Vector2.zero;
            bannerInRt.anchorMax = Vector2.one;
            // The 1.5-unit inset lets the outer ribbon image show as a border around the
            // background.
            bannerInRt.offsetMin = new Vector2(1.5f, 1.5f);
            bannerInRt.offsetMax = new Vector2(-1.5f, -1.5f);
            Image bannerInImg = bannerIn.GetComponent<Image>();
            bannerInImg.raycastTarget = false;

            // The label is slightly taller than the ribbon so outlined glyphs are not clipped.
            Text titleTxt = CreateSimpleLabel(bannerIn.transform, Vector2.zero, new Vector2(bannerWidth - 8f, bannerHeight + 6f), boldFont, 12, Color.white, TextAnchor.MiddleCenter);
            titleTxt.supportRichText = true;

            // The listener captures this medallion's own id.
            string capturedId = def.Id;
            Button btn = outer.GetComponent<Button>();
            btn.transition = Selectable.Transition.None;
            btn.onClick.AddListener(() =>
            {
                OnNodeCardClicked(capturedId);
            });

            // The returned widget caches every part that RefreshAllVisuals restyles.
            return new NodeWidget
            {
                Def = def,
                RootRt = outerRt,
                GlowHaloImg = glowImg,
                SelectionRingImg = selImg,
                MedallionFrameImg = frImg,
                ArtworkImg = artImg,
                RibbonBorderImg = bannerOutImg,
                RibbonBgImg = bannerInImg,
                TitleTxt = titleTxt,
                CenterPos = centerPos + new Vector2(0f, 6f),
                ShapeKind = shape,
                BaseSize = baseWidth
            };
        }

        private static EdgeWidget CreateRunicConduit(Transform parent, string fromId, string toId, Vector2 p1, Vector2 p2)
        {
            // Compute length and angle to create straight connection tracks
            Vector2 diff = p2 - p1;
            // A bar of this length, centered on the midpoint and rotated by the direction angle,
            // spans exactly from p1 to p2. Example: root (0,270) to relic1 (0,8) gives length 262,
            // angle −90° and midpoint (0,139).
            float length = diff.magnitude;
            float angle = Mathf.Atan2(diff.y, diff.x) * Mathf.Rad2Deg;
            Vector2 mid = (p1 + p2) * 0.5f;

            // Stone groove casing track
            GameObject groove = new GameObject("ConduitGroove", typeof(RectTransform), typeof(Image));
            // The dark groove is 9 units thick; the core added next is 3.8 thick and draws on top
            // because it is created later.
            groove.transform.SetParent(parent, false);
            RectTransform grt = groove.GetComponent<RectTransform>();
            grt.anchorMin = new Vector2(0.5f, 0.5f);
            grt.anchorMax = new Vector2(0.5f, 0.5f);
            grt.anchoredPosition = mid;
            grt.sizeDelta = new Vector2(length, 9f);
            grt.localRotation = Quaternion.Euler(0f, 0f, angle);
            Image grImg = groove.GetComponent<Image>();
            grImg.color = new Color(0.05f, 0.04f, 0.04f, 0.88f);
            grImg.raycastTarget = false;

            // Glowing core beam
            GameObject core = new GameObject("ConduitCore", typeof(RectTransform), typeof(Image));
            core.transform.SetParent(parent, false);
            RectTransform core_rt = core.GetComponent<RectTransform>();
            core_rt.anchorMin = new Vector2(0.5f, 0.5f);
            core_rt.anchorMax = new Vector2(0.5f, 0.5f);
            core_rt.anchoredPosition = mid;
            core_rt.sizeDelta = new Vector2(length, 3.8f);
            core_rt.localRotation = Quaternion.Euler(0f, 0f, angle);
            Image coreImg = core.GetComponent<Image>();
            // The core color is left unset here; RefreshAllVisuals colors it by unlock state.
            coreImg.raycastTarget = false;

            // Mid-point runic diamond pip
            GameObject pipObj = new GameObject("ConduitMidPip", typeof(RectTransform), typeof(Image));
            pipObj.transform.SetParent(parent, false);
            RectTransform pipRt = pipObj.GetComponent<RectTransform>();
            pipRt.anchorMin = new Vector2(0.5f, 0.5f);
            pipRt.anchorMax = new Vector2(0.5f, 0.5f);
            pipRt.anchoredPosition = mid;
            pipRt.sizeDelta = new Vector2(14f, 14f);
            Image pipImg = pipObj.GetComponent<Image>();
            // The midpoint pip is created after both bars, so it draws above them.
            pipImg.sprite = RPIcons.GetDiamondPipSprite();
            pipImg.raycastTarget = false;

            // The ids are stored so RefreshAllVisuals can check each end's unlock state.
            return new EdgeWidget
            {
                FromId = fromId,
                ToId = toId,
                GrooveImg = grImg,
                CoreBeamImg = coreImg,
                MidPipImg = pipImg
            };
        }

        /// <summary>
        /// Creates nested warm-walnut display box frame panel elements.
        /// </summary>
        private static GameObject CreateFramedBox(Transform parent, Vector2 anchoredPos, Vector2 size, Color bgCol, Color borderCol)
        {
            // The border image fills the given size at a centered anchor. The inner panel is inset
            // 2 units on each side, leaving a 2-unit border. Callers parent content to the
            // returned inner object and reach the border through its parent.
            GameObject borderObj = new GameObject("FramedBoxBorder", typeof(RectTransform), typeof(Image));
            borderObj.transform.SetParent(parent, false);
            RectTransform borderRt = borderObj.GetComponent<RectTransform>();
            borderRt.anchorMin = new Vector2(0.5f, 0.5f);
            borderRt.anchorMax = new Vector2(0.5f, 0.5f);
            borderRt.anchoredPosition = anchoredPos;
            borderRt.sizeDelta = size;

            Image borderImg = borderObj.GetComponent<Image>();
            borderImg.color = borderCol;

            GameObject innerObj = new GameObject("FramedBoxInner", typeof(RectTransform), typeof(Image));
            innerObj.transform.SetParent(borderObj.transform, false);
            RectTransform innerRt = innerObj.GetComponent<RectTransform>();
            innerRt.anchorMin = Vector2.zero;
            innerRt.anchorMax = Vector2.one;
            innerRt.offsetMin = new Vector2(2f, 2f);
            innerRt.offsetMax = new Vector2(-2f, -2f);

            Image innerImg = innerObj.GetComponent<Image>();
            innerImg.color = bgCol;

            return innerObj; // return inner child (parent for inner content)
        }

        /// <summary>
        /// Centered label with a wrapping width and unbounded height, so long text runs past the
        /// rect vertically instead of being cut. It is not a raycast target, so it never takes
        /// clicks meant for the button under it.
        /// </summary>
        private static Text CreateSimpleLabel(Transform parent, Vector2 anchoredPos, Vector2 size, Font font, int fontSize, Color col, TextAnchor anchor)
        {
            GameObject obj = new GameObject("Label", typeof(RectTransform), typeof(Text), typeof(Outline));
            obj.transform.SetParent(parent, false);
            RectTransform rt = obj.GetComponent<RectTransform>();
            rt.anchorMin = new Vector2(0.5f, 0.5f);
            rt.anchorMax = new Vector2(0.5f, 0.5f);
            rt.anchoredPosition = anchoredPos;
            rt.sizeDelta = size;

            Text txt = obj.GetComponent<Text>();
            txt.font = font;
            txt.fontSize = fontSize;
            txt.color = col;
            txt.alignment = anchor;
            txt.horizontalOverflow = HorizontalWrapMode.Wrap;
            txt.verticalOverflow = VerticalWrapMode.Overflow;
            txt.raycastTarget = false;

            Outline outline = obj.GetComponent<Outline>();
            // A dark outline offset down-right keeps text readable on any background.
            outline.effectColor = new Color(0f, 0f, 0f, 0.9f);
            outline.effectDistance = new Vector2(1.1f, -1.1f);

            return txt;
        }

        // --- State Selection & Logic ---

        private static void OnNodeCardClicked(string nodeId)
        {
            float currentTime = Time.unscaledTime;
            // Example: clicking a1 at 10.00 s and again at 10.30 s counts as a double click. A
            // third click at 10.50 s also counts, because the timer restarts on every click.
            bool isDoubleClick = string.Equals(s_lastClickedNodeId, nodeId, StringComparison.Ordinal) && (currentTime - s_lastClickTime) < 0.35f;

            s_lastClickedNodeId = nodeId;
            s_lastClickTime = currentTime;
            // The clicked node becomes the selection before learning, so OnLearnClicked acts on
            // it.
            s_selectedNodeId = nodeId;

            // In a real tree, a double click tries to learn the node. OnLearnClicked refreshes by
            // itself, so the else branch serves single clicks and preview.
            if (isDoubleClick && !s_isPreviewMode)
            {
                OnLearnClicked();
            }
            else
            {
                RefreshAllVisuals();
            }
        }

        private static void OnLearnClicked()
        {
            if (s_isPreviewMode)
                return;

            Player local = Player.m_localPlayer;
            if (local == null)
                return;

            // A successful unlock plays a sound. Either way the refresh redraws the tree, and the
            // learn button then shows CanUnlockNode's blocked reason if there is one.
            if (RPClassEvolutionManager.TryUnlockNode(local, s_displayClass, s_selectedNodeId))
            {
                PlayUiFeedbackSfx(local);
            }

            RefreshAllVisuals();
        }

        private static void OnBreakthroughClicked()
        {
            if (s_isPreviewMode)
                return;

            Player local = Player.m_localPlayer;
            if (local == null)
                return;

            // The result is not checked; the refresh shows either the new level or the unchanged
            // trophy-needed state.
            RPClassProgressionManager.TryPerformBreakthrough(local);
            RefreshAllVisuals();
        }

        private static void OnRespecClicked()
        {
            if (s_isPreviewMode)
                return;

            Player local = Player.m_localPlayer;
            if (local == null)
                return;

            // The false argument is passed straight to TryRespecTree. The respec button is only
            // interactable while spent points exceed zero.
            if (RPClassEvolutionManager.TryRespecTree(local, s_displayClass, false))
            {
                PlayUiFeedbackSfx(local);
            }
            RefreshAllVisuals();
        }

        private static void PlayUiFeedbackSfx(Player local)
        {
            if (ZNetScene.instance == null || local == null)
                return;
            // Plays the first of two sound prefabs that exists, at the player's position. If
            // neither is registered, nothing plays.
            GameObject sfx = ZNetScene.instance.GetPrefab("sfx_gui_craftitem_cauldron_end");
            if (sfx == null)
                sfx = ZNetScene.instance.GetPrefab("sfx_coins_placed");
            if (sfx != null)
                UnityEngine.Object.Instantiate(sfx, local.transform.position, Quaternion.identity);
        }

        /// <summary>
        /// Paints one medallion in one of three exclusive states. Unlocked gets a class- and
        /// branch-colored frame, glow and ribbon. Available or previewed gets the bright tier-1
        /// frame, with glow only when selected. Locked gets a dark frame, greyed art and no glow.
        /// Column 2 marks branch B.
        /// </summary>
        private static void ApplyMedallionVisualState(NodeWidget nw, RPEvolutionNodeDef def, bool unlocked, bool canUnlock, bool selected, bool previewMode, string relicKeyStr)
        {
            bool isRelic = def.Kind == RPEvolutionNodeKind.Relic || def.Kind == RPEvolutionNodeKind.RelicUpgrade;
            bool isBranchB = def.Column == 2;
            bool isKnight = s_displayClass == RPClassType.Knight;
            bool isThief = s_displayClass == RPClassType.Thief;
            bool isHunter = s_displayClass == RPClassType.Hunter;
            bool isSorcerer = s_displayClass == RPClassType.Sorcerer;
            bool isBeggar = s_displayClass == RPClassType.Beggar;

            // Sprite shape frame tier selection
            int frameTierIndex = 0;
            // Frame tier for unlocked nodes: relics always use 4, other nodes go by class and
            // branch. Example: Knight branch B gives 4, Knight branch A gives 3, and Hunter gives
            // 6 on both branches. Unlisted classes use 3 or 2.
            if (unlocked)
            {
                if (isRelic) frameTierIndex = 4;
                else if (isBeggar) frameTierIndex = isBranchB ? 4 : 6;
                else if (isSorcerer) frameTierIndex = isBranchB ? 2 : 7;
                else if (isHunter) frameTierIndex = 6;
                else if (isThief) frameTierIndex = isBranchB ? 6 : 5;
                else if (isKnight) frameTierIndex = isBranchB ? 4 : 3;
                else frameTierIndex = isBranchB ? 3 : 2;
            }
            else if (canUnlock || previewMode)
            {
                frameTierIndex = 1; // bright active highlight frame
            }
            else
            {
                frameTierIndex = 0; // dark locked frame
            }

            // The shape stays the one chosen at creation; only the tier changes per state.
            nw.MedallionFrameImg.sprite = RPIcons.GetMedallionFrameSprite(nw.ShapeKind, frameTierIndex);

            // Artwork is reassigned every refresh because Def may now belong to another class.
            nw.ArtworkImg.sprite = RPIcons.GetEvolutionNodeIcon(def.IconKey);

            // The selection ring is shown only on the selected medallion.
            nw.SelectionRingImg.gameObject.SetActive(selected);

            if (unlocked)
            {
                nw.GlowHaloImg.gameObject.SetActive(true);
                // Glow color goes by relic first, then class, then branch.
                if (isRelic) nw.GlowHaloImg.color = new Color(1.0f, 0.78f, 0.28f, 0.36f);
                else if (isSorcerer) nw.GlowHaloImg.color = isBranchB ? new Color(0.96f, 0.24f, 0.34f, 0.36f) : new Color(0.24f, 0.86f, 1.0f, 0.38f);
                else if (isBeggar) nw.GlowHaloImg.color = isBranchB ? new Color(1.0f, 0.82f, 0.28f, 0.38f) : new Color(0.38f, 0.96f, 0.56f, 0.36f);
                else if (isHunter) nw.GlowHaloImg.color = isBranchB ? new Color(0.24f, 0.96f, 0.78f, 0.34f) : new Color(0.36f, 0.96f, 0.44f, 0.36f);
                else if (isThief) nw.GlowHaloImg.color = isBranchB ? new Color(0.32f, 0.96f, 0.44f, 0.34f) : new Color(0.74f, 0.42f, 1.0f, 0.38f);
                else if (isKnight) nw.GlowHaloImg.color = isBranchB ? new Color(1.0f, 0.84f, 0.36f, 0.36f) : new Color(0.68f, 0.86f, 1.0f, 0.34f);
                else nw.GlowHaloImg.color = isBranchB ? new Color(0.72f, 0.86f, 1.0f, 0.28f) : new Color(0.98f, 0.30f, 0.18f, 0.38f);

                nw.ArtworkImg.color = Color.white;
                // Only relic, Thief and Beggar ribbons get their own colors; every other class
                // uses the generic branch pair.
                if (isRelic) nw.RibbonBorderImg.color = new Color(0.88f, 0.68f, 0.28f, 0.96f);
                else if (isThief) nw.RibbonBorderImg.color = isBranchB ? new Color(0.36f, 0.78f, 0.42f, 0.94f) : new Color(0.66f, 0.44f, 0.92f, 0.96f);
                else if (isBeggar) nw.RibbonBorderImg.color = isBranchB ? new Color(0.92f, 0.72f, 0.24f, 0.96f) : new Color(0.34f, 0.80f, 0.48f, 0.94f);
                else nw.RibbonBorderImg.color = isBranchB ? new Color(0.68f, 0.76f, 0.88f, 0.94f) : new Color(0.82f, 0.44f, 0.24f, 0.96f);

                nw.RibbonBgImg.color = new Color(0.14f, 0.10f, 0.08f, 0.96f);

                // An unlocked Relic node (not RelicUpgrade) is prefixed with the relic hotkey in
                // gold; other unlocked nodes get a green check. Example with key Z: "[Z] "
                // followed by the title.
                string keyLabel = (def.Kind == RPEvolutionNodeKind.Relic) ? $"<color=#FFD878>[{relicKeyStr}] </color>" : "<color=#7EE878>✓ </color>";
                nw.TitleTxt.text = keyLabel + Loc(def.TitleToken);
                nw.TitleTxt.color = new Color(1.0f, 0.96f, 0.88f, 1.0f);
            }
            else if (canUnlock || previewMode)
            {
                // Glow only while selected, so the available choices stay calm until one is
                // picked.
                nw.GlowHaloImg.gameObject.SetActive(selected);
                nw.GlowHaloImg.color = new Color(0.96f, 0.78f, 0.36f, 0.26f);
                // Preview keeps full-color artwork; a learnable node is slightly dimmed.
                nw.ArtworkImg.color = previewMode ? Color.white : new Color(0.9f, 0.88f, 0.86f, 0.94f);
                nw.RibbonBorderImg.color = new Color(0.58f, 0.46f, 0.26f, 0.88f);
                nw.RibbonBgImg.color = new Color(0.10f, 0.09f, 0.08f, 0.94f);

                // In preview, Relic nodes also show the hotkey so the player sees how the ability
                // is triggered.
                string keyLabel = (previewMode && def.Kind == RPEvolutionNodeKind.Relic) ? $"<color=#FFD878>[{relicKeyStr}] </color>" : "";
                nw.TitleTxt.text = keyLabel + Loc(def.TitleToken);
                nw.TitleTxt.color = new Color(0.94f, 0.88f, 0.74f, 1.0f);
            }
            else
            {
                nw.GlowHaloImg.gameObject.SetActive(false);
                nw.ArtworkImg.color = new Color(0.42f, 0.40f, 0.40f, 0.72f);
                nw.RibbonBorderImg.color = new Color(0.24f, 0.22f, 0.21f, 0.78f);
                nw.RibbonBgImg.color = new Color(0.06f, 0.06f, 0.06f, 0.9f);

                // A locked title has no prefix and uses a muted color.
                nw.TitleTxt.text = Loc(def.TitleToken);
                nw.TitleTxt.color = new Color(0.56f, 0.53f, 0.5f, 0.84f);
            }
        }

        /// <summary>
        /// Repaints everything from current manager data; it is called on open and after every
        /// click. Order matters: header and buttons first, then the board, then the inspector. The
        /// single-root branch may reset s_selectedNodeId to root before the inspector reads it.
        /// </summary>
        public static void RefreshAllVisuals()
        {
            if (s_rootOverlay == null)
                return;

            Player local = Player.m_localPlayer;
            RPClassType cls = s_displayClass;

            string localClassLoc = Loc(RPClassConfig.GetClassToken(cls));
            // The title format receives the class name upper-cased with invariant casing rules.
            s_headerTitleText.text = string.Format(Loc("$rp_tree_title"), localClassLoc.ToUpperInvariant());

            if (s_isPreviewMode)
            {
                s_pointsText.text = Loc("$rp_tree_preview_mode");
                s_closeBtnText.text = Loc("$rp_tree_back_btn");

                if (s_progOuterObj != null)
                    s_progOuterObj.SetActive(false);
            }
            else
            {
                // Points read as 0 without a local player.
                int pts = local != null ? RPClassEvolutionManager.GetAvailablePoints(local, cls) : 0;
                int maxPts = RPClassEvolutionManager.GetTotalMaxPoints(local);
                s_pointsText.text = string.Format(Loc("$rp_tree_points_fmt"), pts, maxPts);
                s_closeBtnText.text = Loc("$rp_tree_close_btn");

                RefreshHeaderProgressionBar(local, cls);
            }

            // The respec cost falls back to 250 when the config entry is missing and is clamped to
            // at least 0. A cost of 0 switches to the free label.
            int respecCost = RPClassConfig.TreeRespecCoinCost != null ? Mathf.Max(0, RPClassConfig.TreeRespecCoinCost.Value) : 250;
            s_respecBtnText.text = respecCost > 0
                ? string.Format(Loc("$rp_tree_respec_btn"), respecCost)
                : Loc("$rp_tree_respec_free_btn");

            // The hotkey name is used in relic labels and falls back to Z when the config entry is
            // missing.
            string relicKeyStr = RPClassConfig.ClassRelicHotkey != null ? RPClassConfig.ClassRelicHotkey.Value.ToString() : "Z";
            bool useConstellation = RPClassEvolutionManager.IsFullTreeImplementedForClass(cls);

            // Exactly one of the two boards is visible at a time.
            s_warriorConstellationRoot.SetActive(useConstellation);
            s_singleRootModeContainer.SetActive(!useConstellation);

            // Refresh visual state of all medallion nodes
            if (useConstellation)
            {
                foreach (KeyValuePair<string, NodeWidget> kvp in s_nodeWidgets)
                {
                    NodeWidget nw = kvp.Value;
                    RPEvolutionNodeDef def = RPClassEvolutionManager.GetNodeDef(cls, kvp.Key);
                    // Ids in the Warrior layout that the displayed class does not define are
                    // skipped and keep their previous look.
                    if (def == null)
                        continue;

                    // The widget takes the current class's definition for this id.
                    nw.Def = def;
                    // In preview both flags are false, so ApplyMedallionVisualState takes its
                    // preview branch for every node.
                    bool unlocked = !s_isPreviewMode && local != null && RPClassEvolutionManager.IsNodeUnlocked(local, cls, def.Id);
                    bool canUnlock = !s_isPreviewMode && local != null && RPClassEvolutionManager.CanUnlockNode(local, cls, def.Id, out _);
                    bool selected = string.Equals(def.Id, s_selectedNodeId, StringComparison.Ordinal);

                    ApplyMedallionVisualState(nw, def, unlocked, canUnlock, selected, s_isPreviewMode, relicKeyStr);
                }

                // Refresh edges unlock color based on adjacent node statuses
                for (int e = 0; e < s_edgeWidgets.Count; e++)
                {
                    EdgeWidget edge = s_edgeWidgets[e];
                    // Edge state depends only on the unlock state of its two ends.
                    bool fromUnlocked = !s_isPreviewMode && local != null && RPClassEvolutionManager.IsNodeUnlocked(local, cls, edge.FromId);
                    bool toUnlocked = !s_isPreviewMode && local != null && RPClassEvolutionManager.IsNodeUnlocked(local, cls, edge.ToId);
                    // Any edge touching an id that starts with "relic" uses the gold relic color.
                    bool isRelicEdge = edge.ToId.StartsWith("relic", StringComparison.Ordinal) || edge.FromId.StartsWith("relic", StringComparison.Ordinal);

                    // An edge is fully lit only when both ends are unlocked. BaseUnlockedColor is
                    // cached for UpdateTick's pulse.
                    if (fromUnlocked && toUnlocked)
                    {
                        edge.CurrentlyUnlocked = true;
                        Color c;
                        if (isRelicEdge)
                            c = new Color(1.0f, 0.82f, 0.34f, 0.96f);
                        else
                        {
                            // Branch B is decided by the target id: ids starting with "b", or
                            // exactly ultB.
                            bool edgeIsBranchB = edge.ToId.StartsWith("b", StringComparison.Ordinal) || edge.ToId == "ultB";
                            if (cls == RPClassType.Sorcerer)
                                c = edgeIsBranchB ? new Color(0.98f, 0.28f, 0.38f, 0.96f) : new Color(0.26f, 0.88f, 1.0f, 0.96f);
                            else if (cls == RPClassType.Beggar)
                                c = edgeIsBranchB ? new Color(1.0f, 0.84f, 0.32f, 0.96f) : new Color(0.42f, 0.96f, 0.58f, 0.96f);
                            else if (cls == RPClassType.Knight)
                                c = edgeIsBranchB ? new Color(1.0f, 0.86f, 0.42f, 0.96f) : new Color(0.68f, 0.84f, 1.0f, 0.96f);
                            else if (cls == RPClassType.Thief)
                                c = edgeIsBranchB ? new Color(0.36f, 0.96f, 0.46f, 0.96f) : new Color(0.78f, 0.48f, 1.0f, 0.96f);
                            else if (cls == RPClassType.Hunter)
                                c = edgeIsBranchB ? new Color(0.28f, 0.96f, 0.78f, 0.96f) : new Color(0.42f, 0.98f, 0.48f, 0.96f);
                            else
                                c = edgeIsBranchB ? new Color(0.84f, 0.92f, 1.0f, 0.94f) : new Color(1.0f, 0.42f, 0.24f, 0.96f);
                        }
                        edge.BaseUnlockedColor = c;
                        edge.CoreBeamImg.color = c;
                        edge.MidPipImg.gameObject.SetActive(true);
                        edge.MidPipImg.color = Color.white;
                    }
                    else if (fromUnlocked || s_isPreviewMode)
                    {
                        // Reachable next step (from-side unlocked) or preview: dim gold beam and
                        // faint pip.
                        edge.CurrentlyUnlocked = false;
                        edge.CoreBeamImg.color = new Color(0.68f, 0.54f, 0.30f, 0.50f);
                        edge.MidPipImg.gameObject.SetActive(true);
                        edge.MidPipImg.color = new Color(0.75f, 0.65f, 0.45f, 0.55f);
                    }
                    else
                    {
                        // Locked edge: dark beam with the pip hidden.
                        edge.CurrentlyUnlocked = false;
                        edge.CoreBeamImg.color = new Color(0.24f, 0.22f, 0.21f, 0.42f);
                        edge.MidPipImg.gameObject.SetActive(false);
                    }
                }
            }
            else
            {
                // Standard single-root mode visual refresh
                RPEvolutionNodeDef rootDef = RPClassEvolutionManager.GetNodeDef(cls, "root");
                // Forced to root so the inspector below describes the only visible medallion.
                s_selectedNodeId = "root";
                if (rootDef != null && s_singleRootWidget != null)
                {
                    s_singleRootWidget.Def = rootDef;
                    bool rootUnlocked = !s_isPreviewMode && local != null && RPClassEvolutionManager.IsNodeUnlocked(local, cls, rootDef.Id);
                    bool rootCanUnlock = !s_isPreviewMode && local != null && RPClassEvolutionManager.CanUnlockNode(local, cls, rootDef.Id, out _);
                    // The lone medallion is always drawn as selected.
                    ApplyMedallionVisualState(s_singleRootWidget, rootDef, rootUnlocked, rootCanUnlock, true, s_isPreviewMode, relicKeyStr);
                }

                s_wipNoticeText.text = Loc("$rp_tree_wip_notice");
            }

            // --- ACTIVE CARD INSPECTOR REFRESH ---
            RPEvolutionNodeDef activeDef = RPClassEvolutionManager.GetNodeDef(cls, s_selectedNodeId);
            // Falls back to root when the selected id is not defined for this class.
            if (activeDef == null)
                activeDef = RPClassEvolutionManager.GetNodeDef(cls, "root");

            // Without a root definition, the inspector keeps its previous content.
            if (activeDef != null)
            {
                bool isUnlocked = !s_isPreviewMode && local != null && RPClassEvolutionManager.IsNodeUnlocked(local, cls, activeDef.Id);
                string blockedReason = "";
                // blockedReason stays empty in preview or when the call does not set a reason.
                bool canActuallyUnlock = !s_isPreviewMode && local != null && RPClassEvolutionManager.CanUnlockNode(local, cls, activeDef.Id, out blockedReason);

                // Set active medallion frame by class and branch
                bool isRelicInsp = activeDef.Kind == RPEvolutionNodeKind.Relic || activeDef.Kind == RPEvolutionNodeKind.RelicUpgrade;
                bool isBranchBInsp = activeDef.Column == 2;
                bool isKnightInsp = s_displayClass == RPClassType.Knight;
                bool isThiefInsp = s_displayClass == RPClassType.Thief;
                bool isHunterInsp = s_displayClass == RPClassType.Hunter;
                bool isSorcererInsp = s_displayClass == RPClassType.Sorcerer;
                bool isBeggarInsp = s_displayClass == RPClassType.Beggar;

                // Uses the same shape mapping as CreateMedallionNode: 1 for relic kinds, 2 for
                // ultimate or root, 0 otherwise.
                int shapeInsp = isRelicInsp ? 1 : (activeDef.Kind == RPEvolutionNodeKind.Ultimate || activeDef.Kind == RPEvolutionNodeKind.Root ? 2 : 0);
                // Tier 1 (bright) applies to anything not unlocked, including locked nodes and
                // preview.
                int frameIndexInsp = 1;

                // Uses the same tier table as ApplyMedallionVisualState, so the inspector frame
                // matches the board.
                if (isUnlocked)
                {
                    if (isRelicInsp) frameIndexInsp = 4;
                    else if (isBeggarInsp) frameIndexInsp = isBranchBInsp ? 4 : 6;
                    else if (isSorcererInsp) frameIndexInsp = isBranchBInsp ? 2 : 7;
                    else if (isHunterInsp) frameIndexInsp = 6;
                    else if (isThiefInsp) frameIndexInsp = isBranchBInsp ? 6 : 5;
                    else if (isKnightInsp) frameIndexInsp = isBranchBInsp ? 4 : 3;
                    else frameIndexInsp = isBranchBInsp ? 3 : 2;
                }

                s_inspFrameImg.sprite = RPIcons.GetMedallionFrameSprite(shapeInsp, frameIndexInsp);
                s_inspIconImg.sprite = RPIcons.GetEvolutionNodeIcon(activeDef.IconKey);
                s_inspIconImg.color = Color.white;

                // Inspector glow follows relic, then class, then branch.
                if (isRelicInsp) s_inspGlowImg.color = new Color(1.0f, 0.80f, 0.30f, 0.34f);
                else if (isSorcererInsp) s_inspGlowImg.color = isBranchBInsp ? new Color(0.96f, 0.24f, 0.34f, 0.36f) : new Color(0.24f, 0.86f, 1.0f, 0.38f);
                else if (isBeggarInsp) s_inspGlowImg.color = isBranchBInsp ? new Color(1.0f, 0.82f, 0.28f, 0.36f) : new Color(0.38f, 0.96f, 0.56f, 0.34f);
                else if (isHunterInsp) s_inspGlowImg.color = isBranchBInsp ? new Color(0.24f, 0.96f, 0.78f, 0.34f) : new Color(0.36f, 0.96f, 0.44f, 0.36f);
                else if (isThiefInsp) s_inspGlowImg.color = isBranchBInsp ? new Color(0.32f, 0.96f, 0.44f, 0.32f) : new Color(0.76f, 0.44f, 1.0f, 0.36f);
                else s_inspGlowImg.color = isBranchBInsp ? new Color(0.68f, 0.84f, 1.0f, 0.28f) : new Color(0.98f, 0.34f, 0.20f, 0.34f);

                // Inspector labels refresher
                s_inspKindText.text = GetKindLabel(activeDef.Kind, relicKeyStr);
                s_inspTitleText.text = Loc(activeDef.TitleToken);
                s_inspSubText.text = Loc(activeDef.SubtitleToken);
                // Only the description goes through ColorizeStatHighlights, after localization, so
                // numbers in the translated text are highlighted.
                s_inspDescText.text = ColorizeStatHighlights(Loc(activeDef.DescToken));

                // In preview the learn button is visible but disabled and shows the preview label;
                // respec is hidden.
                if (s_isPreviewMode)
                {
                    s_learnBtn.gameObject.SetActive(true);
                    s_learnBtn.interactable = false;
                    s_learnBtnText.text = Loc("$rp_tree_preview_mode");

                    s_respecBtn.gameObject.SetActive(false);
                }
                else
                {
                    s_learnBtn.gameObject.SetActive(true);
                    s_respecBtn.gameObject.SetActive(true);

                    // Respec is enabled only when the player has spent points in the displayed
                    // class.
                    s_respecBtn.interactable = local != null && RPClassEvolutionManager.GetSpentPoints(local, cls) > 0;

                    if (isUnlocked)
                    {
                        s_learnBtn.interactable = false;
                        s_learnBtnText.text = $"✓ {Loc("$rp_tree_learned_badge")}";
                    }
                    else
                    {
                        if (canActuallyUnlock)
                        {
                            s_learnBtn.interactable = true;
                            s_learnBtnText.text = Loc("$rp_tree_learn_btn");
                        }
                        else
                        {
                            s_learnBtn.interactable = false;
                            // Shows the manager's blocked-reason token localized, or a generic
                            // requirement message when no reason was given.
                            s_learnBtnText.text = !string.IsNullOrEmpty(blockedReason) ? Loc(blockedReason) : Loc("$rp_tree_locked_req");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Only the Relic label is formatted with the hotkey; kinds not listed read as passive.
        /// </summary>
        private static string GetKindLabel(RPEvolutionNodeKind kind, string relicKeyStr)
        {
            switch (kind)
            {
                case RPEvolutionNodeKind.Root: return Loc("$rp_tree_root_badge");
                case RPEvolutionNodeKind.Relic: return string.Format(Loc("$rp_tree_kind_relic"), relicKeyStr);
                case RPEvolutionNodeKind.RelicUpgrade: return Loc("$rp_tree_kind_relic_up");
                case RPEvolutionNodeKind.Ultimate: return Loc("$rp_tree_kind_ult");
                default: return Loc("$rp_tree_kind_passive");
            }
        }

        private static void RefreshHeaderProgressionBar(Player local, RPClassType cls)
        {
            if (s_progOuterObj == null)
                return;

            // The bar is hidden when there is no player or class progression is turned off.
            if (local == null || !RPClassProgressionManager.IsProgressionEnabled)
            {
                s_progOuterObj.SetActive(false);
                return;
            }

            s_progOuterObj.SetActive(true);
            int level = RPClassProgressionManager.GetClassLevel(local);

            // Level 7 is the cap here: the bar shows full with the class emblem and stays
            // unclickable. The hotbar XP bar uses the same MaxClassLevel to hide itself.
            if (level >= RPClassProgressionManager.MaxClassLevel)
            {
                // Full-width fill with the class emblem; the button is disabled so no breakthrough
                // can start at the cap.
                s_progFillRt.anchorMax = new Vector2(1f, 1f);
                s_progFillImg.color = new Color(0.76f, 0.56f, 0.18f, 0.65f);
                s_progBorderImg.color = new Color(0.92f, 0.74f, 0.30f, 0.94f);

                s_progTrophyIconImg.sprite = RPIcons.GetClassIcon(cls);
                s_progTrophyIconImg.color = Color.white;
                s_progStatusText.text = string.Format(Loc("$rp_prog_tree_max"), RPClassProgressionManager.MaxClassLevel);
                s_progBreakthroughBtn.interactable = false;
                return;
            }

            int currentXp = RPClassProgressionManager.GetCurrentXp(local);
            // The requirement is clamped to at least 1 so the division is defined, and progress is
            // clamped to 0..1. Example: 450 of 600 XP gives 0.75, so the fill spans three quarters
            // of the bar; 700 of 600 stays at 1.
            int requiredXp = Mathf.Max(1, RPClassProgressionManager.GetRequiredXpForNextLevel(level));
            float progress = Mathf.Clamp01((float)currentXp / (float)requiredXp);
            s_progFillRt.anchorMax = new Vector2(progress, 1f);

            // Next breakthrough trophy lookup + 1-item check
            string trophyPrefab = RPClassProgressionManager.GetRequiredTrophyPrefabForNextLevel(level);
            string trophyLabel = RPClassProgressionManager.GetLocalizedTrophyName(trophyPrefab);
            int totalCarried = RPClassProgressionManager.CountTrophyInInventory(local, trophyPrefab);
            // One carried trophy is enough; the no-cost cheat counts as having it.
            bool hasRequiredItem = local.NoCostCheat() || totalCarried >= 1;

            // Header icon: shows the required trophy (or class emblem fallback)
            Sprite trophyIcon = RPClassProgressionManager.GetTrophyIcon(trophyPrefab);
            // Falls back to the class emblem when the trophy has no icon. A greyed icon signals
            // that the trophy is missing.
            s_progTrophyIconImg.sprite = trophyIcon != null ? trophyIcon : RPIcons.GetClassIcon(cls);
            s_progTrophyIconImg.color = hasRequiredItem ? Color.white : new Color(0.65f, 0.65f, 0.65f, 0.85f);

            if (currentXp >= requiredXp)
            {
                // The bar is clickable even without the trophy; the status text then names what is
                // missing. The border is not set here, and UpdateTick recolors it while
                // IsAtXpCapWaitingForBreakthrough holds.
                s_progBreakthroughBtn.interactable = true;
                if (hasRequiredItem)
                {
                    s_progFillImg.color = new Color(0.86f, 0.62f, 0.14f, 0.86f);
                    // The carried count is capped at 99 for display.
                    s_progStatusText.text = string.Format(Loc("$rp_prog_tree_btn_ready"), level + 1, trophyLabel, Mathf.Min(99, totalCarried));
                }
                else
                {
                    s_progFillImg.color = new Color(0.54f, 0.36f, 0.14f, 0.78f);
                    s_progStatusText.text = string.Format(Loc("$rp_prog_tree_need_trophy"), level + 1, trophyLabel);
                }
            }
            else
            {
                // While still filling, clicks are disabled and the border returns to its resting
                // color.
                s_progBreakthroughBtn.interactable = false;
                s_progBorderImg.color = new Color(0.68f, 0.52f, 0.26f, 0.9f);
                s_progFillImg.color = new Color(0.58f, 0.42f, 0.14f, 0.72f);
                // Trophy indicator: green 1/1 when carried, red 0/1 when not.
                string trophyIndicator = hasRequiredItem ? "<color=#80E878>1/1</color>" : "<color=#FF8878>0/1</color>";
                // Format arguments in order: level, cap, current XP, required XP, trophy name,
                // indicator.
                s_progStatusText.text = string.Format(Loc("$rp_prog_tree_filling"),
                    level, RPClassProgressionManager.MaxClassLevel, currentXp, requiredXp,
                    trophyLabel, trophyIndicator);
            }
        }

        /// <summary>
        /// Cached references to one medallion's parts, so refreshes restyle it without searching
        /// the hierarchy. CenterPos is the frame center used as a conduit endpoint.
        /// </summary>
        private class NodeWidget
        {
            public RPEvolutionNodeDef Def;
            public RectTransform RootRt;
            public Image GlowHaloImg;
            public Image SelectionRingImg;
            public Image MedallionFrameImg;
            public Image ArtworkImg;
            public Image RibbonBorderImg;
            public Image RibbonBgImg;
            public Text TitleTxt;
            public Vector2 CenterPos;
            /// <summary>
            /// Set at creation from the Warrior definition's kind; ApplyMedallionVisualState reuses
            /// it for every class.
            /// </summary>
            public int ShapeKind;
            public float BaseSize;
        }

        /// <summary>
        /// Links two node ids from StandardTreeEdges. BaseUnlockedColor and CurrentlyUnlocked are
        /// written by RefreshAllVisuals and read by UpdateTick.
        /// </summary>
        private class EdgeWidget
        {
            public string FromId;
            public string ToId;
            public Image GrooveImg;
            public Image CoreBeamImg;
            public Image MidPipImg;
            public Color BaseUnlockedColor;
            public bool CurrentlyUnlocked;
        }

        // =========================================================================
        // INVENTORY TREE BUTTON INTEGRATION
        // =========================================================================

        [HarmonyPatch(typeof(InventoryGui), "Show")]
        public static class Patch_InventoryGui_Show_ClassTreeBtn
        {
            /// <summary>
            /// m_info is looked up with both public and non-public instance flags, so it is found
            /// whatever its access level. A null FieldInfo disables the button entirely.
            /// </summary>
            private static readonly FieldInfo s_infoField = typeof(InventoryGui).GetField("m_info", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);

            /// <summary>
            /// Runs after every InventoryGui.Show.
            /// </summary>
            public static void Postfix(InventoryGui __instance)
            {
                if (__instance == null || s_infoField == null || GUIManager.Instance == null)
                    return;

                RectTransform infoRt = s_infoField.GetValue(__instance) as RectTransform;
                if (infoRt == null)
                    return;

                // The button is built on the first show and refreshed on every show, so class,
                // points and hotkey are current.
                EnsureInventoryTreeButton(infoRt);
                RefreshInventoryTreeButton();
            }

            private static void EnsureInventoryTreeButton(RectTransform infoRt)
            {
                // Built once and kept across later inventory opens.
                if (s_invTreeBtnRoot != null)
                    return;

                Font fontSerifBold = GUIManager.Instance.AveriaSerifBold != null ? GUIManager.Instance.AveriaSerifBold : Resources.GetBuiltinResource<Font>("Arial.ttf");

                s_invTreeBtnRoot = GUIManager.Instance.CreateWoodpanel(
                    parent: infoRt,
                    anchor: new Vector2(0f, 0.5f),
                    position: new Vector2(0f, 0.5f),
                    anchoredPosition: new Vector2(-10f, 0f),
                    width: 192f,
                    height: 66f,
                    draggable: false);

                RectTransform rootRt = s_invTreeBtnRoot.GetComponent<RectTransform>();
                // A right pivot at x −10 makes the panel hang outside the info panel's left edge,
                // with a 10-unit gap.
                rootRt.pivot = new Vector2(1f, 0.5f);
                rootRt.anchoredPosition = new Vector2(-10f, 0f);

                // Clicking calls Open, which also hides the inventory.
                Button trigger = s_invTreeBtnRoot.AddComponent<Button>();
                trigger.onClick.AddListener(() =>
                {
                    Open();
                });

                // Class Emblem Medallion Icon
                GameObject iconObj = new GameObject("ClassEmblem", typeof(RectTransform), typeof(Image));
                iconObj.transform.SetParent(s_invTreeBtnRoot.transform, false);
                RectTransform irt = iconObj.GetComponent<RectTransform>();
                irt.anchorMin = new Vector2(0f, 0.5f);
                irt.anchorMax = new Vector2(0f, 0.5f);
                irt.pivot = new Vector2(0f, 0.5f);
                // The emblem is pinned 10 units in from the panel's left edge.
                irt.anchoredPosition = new Vector2(10f, 0f);
                irt.sizeDelta = new Vector2(46f, 46f);
                s_invTreeBtnIcon = iconObj.GetComponent<Image>();
                s_invTreeBtnIcon.preserveAspect = true;
                s_invTreeBtnIcon.raycastTarget = false;

                // Standard Gold Serif Label
                s_invTreeBtnLabel = CreateSimpleLabel(
                    parent: s_invTreeBtnRoot.transform,
                    anchoredPos: new Vector2(24f, 0f),
                    size: new Vector2(124f, 48f),
                    font: fontSerifBold,
                    fontSize: 14,
                    col: new Color(1.0f, 0.86f, 0.48f, 1.0f),
                    anchor: TextAnchor.MiddleCenter);

                // Unspent Points Red Badge
                s_invTreePointsBadgeObj = new GameObject("UnspentBadge", typeof(RectTransform), typeof(Image));
                s_invTreePointsBadgeObj.transform.SetParent(s_invTreeBtnRoot.transform, false);
                RectTransform brt = s_invTreePointsBadgeObj.GetComponent<RectTransform>();
                // The badge is centered 6 units inside the panel's top-right corner.
                brt.anchorMin = new Vector2(1f, 1f);
                brt.anchorMax = new Vector2(1f, 1f);
                brt.pivot = new Vector2(0.5f, 0.5f);
                brt.anchoredPosition = new Vector2(-6f, -6f);
                brt.sizeDelta = new Vector2(24f, 24f);
                Image brtImg = s_invTreePointsBadgeObj.GetComponent<Image>();
                brtImg.color = new Color(0.84f, 0.24f, 0.18f, 0.98f);
                brtImg.raycastTarget = false;

                // The badge text holds either a number or "!".
                s_invTreePointsBadgeText = CreateSimpleLabel(
                    parent: s_invTreePointsBadgeObj.transform,
                    anchoredPos: Vector2.zero,
                    size: new Vector2(24f, 24f),
                    font: fontSerifBold,
                    fontSize: 13,
                    col: Color.white,
                    anchor: TextAnchor.MiddleCenter);
            }

            private static void RefreshInventoryTreeButton()
            {
                // Nothing to refresh until the button exists.
                if (s_invTreeBtnRoot == null)
                    return;

                Player local = Player.m_localPlayer;
                if (local == null)
                {
                    // Hidden without a player or a class, so it only appears when Open would
                    // succeed.
                    s_invTreeBtnRoot.SetActive(false);
                    return;
                }

                RPClassType cls = RPPlayerClassManager.GetPlayerClass(local);
                if (cls == RPClassType.None)
                {
                    s_invTreeBtnRoot.SetActive(false);
                    return;
                }

                s_invTreeBtnRoot.SetActive(true);
                s_invTreeBtnIcon.sprite = RPIcons.GetClassIcon(cls);

                // Falls back to K when the config entry is missing. KeyCode.None drops the hint
                // line.
                KeyCode openKey = RPClassConfig.OpenClassTreeHotkey != null ? RPClassConfig.OpenClassTreeHotkey.Value : KeyCode.K;
                // The hint goes on a second, smaller line under the label.
                string keyHint = (openKey != KeyCode.None) ? $"\n<size=11><color=#D8C8A8>[{openKey}]</color></size>" : "";
                s_invTreeBtnLabel.supportRichText = true;
                s_invTreeBtnLabel.text = Loc("$rp_tree_btn_label") + keyHint;

                // 1. Unspent skill points badge (red)
                int pts = RPClassEvolutionManager.GetAvailablePoints(local, cls);

                // 2. Breakthrough ready indicator (gold, mutually exclusive with skill points badge)
                bool readyTrophy = RPClassProgressionManager.CanPerformBreakthrough(local);
                // The badge color is switched per state because the same badge serves both
                // meanings.
                Image badgeImg = s_invTreePointsBadgeObj.GetComponent<Image>();

                // Points take priority. With 2 unspent points the red badge reads 2 even if a
                // breakthrough is ready; the gold "!" shows only at zero points.
                if (pts > 0)
                {
                    s_invTreePointsBadgeObj.SetActive(true);
                    if (badgeImg != null) badgeImg.color = new Color(0.84f, 0.24f, 0.18f, 0.98f);
                    s_invTreePointsBadgeText.text = pts.ToString();
                }
                else if (readyTrophy)
                {
                    s_invTreePointsBadgeObj.SetActive(true);
                    if (badgeImg != null) badgeImg.color = new Color(0.92f, 0.70f, 0.16f, 0.98f);
                    s_invTreePointsBadgeText.text = "!";
                }
                else
                {
                    s_invTreePointsBadgeObj.SetActive(false);
                }
            }
        }

        // =========================================================================
        // HUD HOTBAR ABILITY MIRROR CLONE
        // =========================================================================

        private static readonly FieldInfo s_gpRootField = typeof(Hud).GetField("m_gpRoot", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
        /// <summary>
        /// Guardian power HUD parts, read with public and non-public flags. A missing field leaves
        /// the matching clone part unmapped; a missing root disables the clone.
        /// </summary>
        private static readonly FieldInfo s_gpIconField = typeof(Hud).GetField("m_gpIcon", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
        private static readonly FieldInfo s_gpNameField = typeof(Hud).GetField("m_gpName", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
        private static readonly FieldInfo s_gpCooldownField = typeof(Hud).GetField("m_gpCooldown", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);

        /// <summary>
        /// Runs after the HUD updates its guardian power display, so the clone moves and updates in
        /// step with the original.
        /// </summary>
        [HarmonyPatch(typeof(Hud), "UpdateGuardianPower")]
        public static class Patch_Hud_UpdateGuardianPower_ClassRelic
        {
            public static void Postfix(Hud __instance, Player player)
            {
                if (__instance == null || player == null || s_gpRootField == null)
                    return;

                RectTransform gpRoot = s_gpRootField.GetValue(__instance) as RectTransform;
                if (gpRoot == null)
                    return;

                RPClassType cls = RPPlayerClassManager.GetPlayerClass(player);
                // Each flag needs both the matching class and relic1 unlocked. At most one can be
                // true, since the player has a single class.
                bool hasWarriorRelic = cls == RPClassType.Warrior && RPClassEvolutionManager.HasWarriorNode(player, "relic1");
                bool hasKnightRelic = cls == RPClassType.Knight && RPClassEvolutionManager.HasKnightNode(player, "relic1");
                bool hasThiefRelic = cls == RPClassType.Thief && RPClassEvolutionManager.HasThiefNode(player, "relic1");
                bool hasHunterRelic = cls == RPClassType.Hunter && RPClassEvolutionManager.HasHunterNode(player, "relic1");
                bool hasSorcererRelic = cls == RPClassType.Sorcerer && RPClassEvolutionManager.HasSorcererNode(player, "relic1");
                bool hasBeggarRelic = cls == RPClassType.Beggar && RPClassEvolutionManager.HasBeggarNode(player, "relic1");

                // Without any relic the clone is hidden but kept for later.
                if (!hasWarriorRelic && !hasKnightRelic && !hasThiefRelic && !hasHunterRelic && !hasSorcererRelic && !hasBeggarRelic)
                {
                    if (s_hudRelicRootObj != null && s_hudRelicRootObj.activeSelf)
                        s_hudRelicRootObj.SetActive(false);
                    return;
                }

                // The clone is created only once a relic is owned.
                EnsureHudRelicClone(__instance, gpRoot);

                if (s_hudRelicRootObj == null || s_hudRelicRt == null)
                    return;

                if (!s_hudRelicRootObj.activeSelf)
                    s_hudRelicRootObj.SetActive(true);

                // The clone shares the guardian power root's parent; offset it beside the original when that is visible.
                Vector2 gpRootPos = gpRoot.anchoredPosition;
                // When the guardian power is visible, the clone sits 76 units to its right;
                // otherwise it takes the same spot.
                Vector2 desiredPos = gpRoot.gameObject.activeSelf
                    ? new Vector2(gpRootPos.x + 76f, gpRootPos.y)
                    : gpRootPos;
                
                // Writes only when the clone is off by more than about 0.22 units (squared 0.05),
                // so an unchanged position is not reassigned every update.
                if ((s_hudRelicRt.anchoredPosition - desiredPos).sqrMagnitude > 0.05f)
                    s_hudRelicRt.anchoredPosition = desiredPos;

                Sprite targetIcon;
                string nameToken;
                float timerReady;
                float activeDuration = 0f;

                // Each branch picks icon, name token and timers for one class. Owning relic2 swaps
                // the icon to the upgraded one. Beggar has no buff duration, so its clone only
                // ever shows ready or cooldown.
                if (hasBeggarRelic)
                {
                    bool hasRelicUpgrade = RPClassEvolutionManager.HasBeggarNode(player, "relic2");
                    targetIcon = RPIcons.GetEvolutionNodeIcon(hasRelicUpgrade ? "beggar_relic2" : "beggar_relic1");
                    nameToken = "$rp_beg_relic1_hud";
                    timerReady = RPBeggarEvolutionCombat.RelicCooldownRemaining;
                    activeDuration = 0f;
                }
                else if (hasSorcererRelic)
                {
                    bool hasRelicUpgrade = RPClassEvolutionManager.HasSorcererNode(player, "relic2");
                    targetIcon = RPIcons.GetEvolutionNodeIcon(hasRelicUpgrade ? "sorcerer_relic2" : "sorcerer_relic1");
                    nameToken = "$rp_src_relic1_hud";
                    timerReady = RPSorcererEvolutionCombat.RelicCooldownRemaining;
                    activeDuration = RPSorcererEvolutionCombat.GetActiveArcaneShieldRemaining(player);
                }
                else if (hasHunterRelic)
                {
                    bool hasRelicUpgrade = RPClassEvolutionManager.HasHunterNode(player, "relic2");
                    targetIcon = RPIcons.GetEvolutionNodeIcon(hasRelicUpgrade ? "hunter_relic2" : "hunter_relic1");
                    nameToken = "$rp_hnt_relic1_hud";
                    timerReady = RPHunterEvolutionCombat.RelicCooldownRemaining;
                    activeDuration = RPHunterEvolutionCombat.GetActiveDeadEyeRemaining(player);
                }
                else if (hasThiefRelic)
                {
                    bool hasRelicUpgrade = RPClassEvolutionManager.HasThiefNode(player, "relic2");
                    targetIcon = RPIcons.GetEvolutionNodeIcon(hasRelicUpgrade ? "thief_relic2" : "thief_relic1");
                    nameToken = "$rp_thf_relic1_hud";
                    timerReady = RPThiefEvolutionCombat.RelicCooldownRemaining;
                    activeDuration = RPThiefEvolutionCombat.GetActiveUltimateEvasionRemaining(player);
                }
                else if (hasKnightRelic)
                {
                    bool hasRelicUpgrade = RPClassEvolutionManager.HasKnightNode(player, "relic2");
                    targetIcon = RPIcons.GetEvolutionNodeIcon(hasRelicUpgrade ? "knight_relic2" : "knight_relic1");
                    nameToken = "$rp_knt_relic1_hud";
                    timerReady = RPKnightEvolutionCombat.RelicCooldownRemaining;
                    activeDuration = RPKnightEvolutionCombat.GetActiveUltimateDefenseRemaining(player);
                }
                else
                {
                    bool hasRelicUpgrade = RPClassEvolutionManager.HasWarriorNode(player, "relic2");
                    targetIcon = RPIcons.GetEvolutionNodeIcon(hasRelicUpgrade ? "war_relic2" : "war_relic1");
                    nameToken = "$rp_war_relic1_hud";
                    timerReady = RPWarriorEvolutionCombat.RelicCooldownRemaining;
                    activeDuration = RPWarriorEvolutionCombat.GetActiveBerserkerRageRemaining(player);
                }
                // A 0.05-second threshold treats nearly expired timers as done. Example: a 0.03
                // cooldown with no buff counts as ready. A buff with 2.4 seconds left shows its
                // timer in cyan even if a cooldown is also pending.
                bool relicBuffActive = activeDuration > 0.05f;
                bool readyToFire = !relicBuffActive && timerReady <= 0.05f;

                if (s_hudRelicIconImg != null)
                {
                    s_hudRelicIconImg.sprite = targetIcon;
                    s_hudRelicIconImg.preserveAspect = true;
                    // The icon is greyed only while cooling down with no active buff.
                    s_hudRelicIconImg.color = readyToFire || relicBuffActive ? Color.white : new Color(0.45f, 0.44f, 0.44f, 0.78f);
                }

                if (s_hudRelicNameTmp != null)
                {
                    string relicHotkeyLabel = RPClassConfig.ClassRelicHotkey != null ? RPClassConfig.ClassRelicHotkey.Value.ToString() : "Z";
                    // No wrapping and free overflow keep the hotkey prefix and name on one line.
                    s_hudRelicNameTmp.textWrappingMode = TextWrappingModes.NoWrap;
                    s_hudRelicNameTmp.overflowMode = TextOverflowModes.Overflow;
                    s_hudRelicNameTmp.text = "[" + relicHotkeyLabel + "] " + Loc(nameToken);
                }

                if (s_hudRelicCooldownTmp != null)
                {
                    // Priority: active buff time, then ready text, then remaining cooldown.
                    if (relicBuffActive)
                    {
                        s_hudRelicCooldownTmp.text = StatusEffect.GetTimeString(activeDuration, false, false);
                        s_hudRelicCooldownTmp.color = new Color(0.48f, 0.94f, 1.0f, 1.0f);
                    }
                    else if (readyToFire)
                    {
                        s_hudRelicCooldownTmp.text = Loc("$rp_hud_relic_ready");
                        s_hudRelicCooldownTmp.color = new Color(1.0f, 0.80f, 0.38f, 1.0f);
                    }
                    else
                    {
                        s_hudRelicCooldownTmp.text = StatusEffect.GetTimeString(timerReady, false, false);
                        s_hudRelicCooldownTmp.color = new Color(0.88f, 0.88f, 0.88f, 0.95f);
                    }
                }
            }

            /// <summary>
            /// Clones the guardian power root once, under the same parent, so the clone takes its
            /// layout and style.
            /// </summary>
            private static void EnsureHudRelicClone(Hud hud, RectTransform gpRoot)
            {
                if (s_hudRelicRootObj != null)
                    return;

                // Without a parent there is nowhere to place the sibling clone, so building is
                // skipped and retried on the next update.
                if (gpRoot.parent == null)
                    return;

                // The original icon and texts are read first, so the matching copies can be found
                // inside the clone.
                Image origIcon = s_gpIconField != null ? s_gpIconField.GetValue(hud) as Image : null;
                TMP_Text origName = s_gpNameField != null ? s_gpNameField.GetValue(hud) as TMP_Text : null;
                TMP_Text origTimer = s_gpCooldownField != null ? s_gpCooldownField.GetValue(hud) as TMP_Text : null;

                // Clone the native guardian power root directly to inherit scaling, alpha, font, and background
                s_hudRelicRootObj = UnityEngine.Object.Instantiate(gpRoot.gameObject, gpRoot.parent);
                s_hudRelicRootObj.name = "Ixdatix_HudClassRelicRoot";
                s_hudRelicRt = s_hudRelicRootObj.GetComponent<RectTransform>();

                // Destroy native input handler components on the clone
                UIInputHandler[] handlers = s_hudRelicRootObj.GetComponentsInChildren<UIInputHandler>(true);
                for (int h = 0; h < handlers.Length; h++)
                {
                    UnityEngine.Object.Destroy(handlers[h]);
                }

                // Auto-hide separated key hint text children within the clone
                Transform[] childrenTransforms = s_hudRelicRootObj.GetComponentsInChildren<Transform>(true);
                for (int c = 0; c < childrenTransforms.Length; c++)
                {
                    Transform child = childrenTransforms[c];
                    if (child == null || child == s_hudRelicRootObj.transform)
                        continue;
                    string nameLower = child.name.ToLowerInvariant();
                    if (nameLower.Contains("key") || nameLower.Contains("hint") || nameLower.Contains("hotkey"))
                    {
                        child.gameObject.SetActive(false);
                    }
                }

                // Map icon, name, and cooldown texts from the original guardian power UI onto clone transform equivalents
                if (origIcon != null)
                {
                    // Each part is found in the clone by the same sibling-index path it has in the
                    // original.
                    Transform iconObj = FindMirrorTransform(gpRoot, s_hudRelicRootObj.transform, origIcon.transform);
                    if (iconObj != null)
                        s_hudRelicIconImg = iconObj.GetComponent<Image>();
                }

                if (origName != null)
                {
                    Transform nameObj = FindMirrorTransform(gpRoot, s_hudRelicRootObj.transform, origName.transform);
                    if (nameObj != null)
                        s_hudRelicNameTmp = nameObj.GetComponent<TMP_Text>();
                }

                if (origTimer != null)
                {
                    Transform timerObj = FindMirrorTransform(gpRoot, s_hudRelicRootObj.transform, origTimer.transform);
                    if (timerObj != null)
                        s_hudRelicCooldownTmp = timerObj.GetComponent<TMP_Text>();
                }
            }

            /// <summary>
            /// Records sibling indices from origTarget up to origRoot, then replays them in reverse
            /// from cloneRoot. Example: a target at index 2 under the root's child at index 0 gives
            /// steps [2, 0], replayed as GetChild(0).GetChild(2). Returns null if the target is not
            /// under origRoot or the clone's shape differs.
            /// </summary>
            private static Transform FindMirrorTransform(Transform origRoot, Transform cloneRoot, Transform origTarget)
            {
                if (origTarget == origRoot)
                    return cloneRoot;

                List<int> steps = new List<int>();
                Transform cur = origTarget;
                while (cur != null && cur != origRoot)
                {
                    steps.Add(cur.GetSiblingIndex());
                    cur = cur.parent;
                }

                // The loop reached null before origRoot, so the target is outside the original
                // root.
                if (cur != origRoot)
                    return null;

                Transform oCur = cloneRoot;
                for (int s = steps.Count - 1; s >= 0; s--)
                {
                    int siblingIndex = steps[s];
                    // Guards against a clone whose children differ from the original's.
                    if (siblingIndex < 0 || siblingIndex >= oCur.childCount)
                        return null;
                    oCur = oCur.GetChild(siblingIndex);
                }
                return oCur;
            }
        }

        // =========================================================================
        // HOTBAR EXTENDING HORIZONTAL XP BAR
        // =========================================================================

        private static readonly FieldInfo s_elementsField = typeof(HotkeyBar).GetField("m_elements", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
        /// <summary>
        /// HotkeyBar's slot list and nested slot type are read by reflection; each slot's m_go is
        /// its GameObject.
        /// </summary>
        private static readonly Type s_elemType = typeof(HotkeyBar).GetNestedType("ElementData", BindingFlags.Public | BindingFlags.NonPublic);
        private static readonly FieldInfo s_elemGoField = s_elemType != null ? s_elemType.GetField("m_go", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic) : null;

        /// <summary>
        /// Runs after every HotkeyBar.Update.
        /// </summary>
        [HarmonyPatch(typeof(HotkeyBar), "Update")]
        public static class Patch_HotkeyBar_Update_ClassXpBar
        {
            public static void Postfix(HotkeyBar __instance)
            {
                if (__instance == null || Hud.instance == null || Hud.instance.m_rootObject == null)
                    return;

                // Only the bar named HotKeyBar under the HUD root gets the XP bar; other HotkeyBar
                // instances are ignored.
                if (!string.Equals(__instance.gameObject.name, "HotKeyBar", StringComparison.Ordinal) ||
                    !__instance.transform.IsChildOf(Hud.instance.m_rootObject.transform))
                    return;

                Player local = Player.m_localPlayer;
                // The bar hides when there is no player, the player is dead, or progression is
                // off.
                if (local == null || local.IsDead() || !RPClassProgressionManager.IsProgressionEnabled)
                {
                    if (s_hotbarXpRootObj != null && s_hotbarXpRootObj.activeSelf)
                        s_hotbarXpRootObj.SetActive(false);
                    return;
                }

                RPClassType cls = RPPlayerClassManager.GetPlayerClass(local);
                int level = RPClassProgressionManager.GetClassLevel(local);
                int levelCap = RPClassProgressionManager.MaxClassLevel;
                // The bar is hidden without a class or at the level cap.
                if (cls == RPClassType.None || level >= levelCap)
                {
                    if (s_hotbarXpRootObj != null && s_hotbarXpRootObj.activeSelf)
                        s_hotbarXpRootObj.SetActive(false);
                    return;
                }

                if (s_elementsField == null || s_elemGoField == null)
                    return;

                System.Collections.IList elements = s_elementsField.GetValue(__instance) as System.Collections.IList;
                // The bar also hides when there are no slots to measure against.
                if (elements == null || elements.Count == 0)
                {
                    if (s_hotbarXpRootObj != null && s_hotbarXpRootObj.activeSelf)
                        s_hotbarXpRootObj.SetActive(false);
                    return;
                }

                object firstElemData = elements[0];
                // The bar spans from slot 1 to slot 8, or to the last slot if there are fewer.
                // Example: with 5 slots, elements[0] and elements[4] are used.
                object lastElemData = elements[Mathf.Min(7, elements.Count - 1)];

                if (firstElemData == null || lastElemData == null)
                    return;

                GameObject goFirst = s_elemGoField.GetValue(firstElemData) as GameObject;
                GameObject goLast = s_elemGoField.GetValue(lastElemData) as GameObject;

                if (goFirst == null || goLast == null)
                    return;

                RectTransform rtFirst = goFirst.GetComponent<RectTransform>();
                RectTransform rtLast = goLast.GetComponent<RectTransform>();

                if (rtFirst == null || rtLast == null)
                    return;

                // Initialize custom XP bar root under HotKeyBar
                EnsureHotbarXpBarBuilt(__instance.transform);

                if (s_hotbarXpRootObj == null || s_hotbarXpRt == null)
                    return;

                if (!s_hotbarXpRootObj.activeSelf)
                    s_hotbarXpRootObj.SetActive(true);

                // Claim space exactly from left edge of slot 1 to right edge of slot 8
                float barX = rtFirst.localPosition.x + rtFirst.rect.xMin;
                // The left edge is the first slot's position plus its rect xMin, the right edge
                // the last slot's position plus its xMax. Example: slots at x −245 and 245 with
                // half width 35 give edges −280 and 280, a width of 560. The bar sits 4 units
                // above the first slot's top.
                float barRightX = rtLast.localPosition.x + rtLast.rect.xMax;
                float barY = rtFirst.localPosition.y + rtFirst.rect.yMax;

                // Width is at least 120, even for very close or overlapping slots.
                float barWidth = Mathf.Max(120f, barRightX - barX);
                Vector3 localP = new Vector3(barX, barY + 4f, 0f);

                // Position and size are written only when they change by more than a tiny
                // threshold.
                if ((s_hotbarXpRt.localPosition - localP).sqrMagnitude > 0.05f)
                    s_hotbarXpRt.localPosition = localP;

                Vector2 targetSize = new Vector2(barWidth, 15f);
                if ((s_hotbarXpRt.sizeDelta - targetSize).sqrMagnitude > 0.05f)
                    s_hotbarXpRt.sizeDelta = targetSize;

                // Progress percentage and anchors
                int currentXp = RPClassProgressionManager.GetCurrentXp(local);
                // Same progress math as the header bar: requirement clamped to at least 1 and
                // fraction clamped to 0..1.
                int requiredXp = Mathf.Max(1, RPClassProgressionManager.GetRequiredXpForNextLevel(level));
                bool canBreakThrough = currentXp >= requiredXp;
                float progress = Mathf.Clamp01((float)currentXp / (float)requiredXp);

                s_hotbarXpFillRt.anchorMax = new Vector2(progress, 1f);

                // Visual border, gilt color scheme, and ready pulsation animations
                if (canBreakThrough)
                {
                    // Ready state: bright pulsated border and glowing gold fill track
                    float pulse = 0.76f + (Mathf.Sin(Time.time * 4.5f) * 0.24f);
                    // The ready pulse uses scaled Time.time, so it freezes while the game is
                    // paused; alpha ranges from 0.52 to 1.0.
                    s_hotbarXpBorderImg.color = new Color(1.0f, 0.86f, 0.32f, pulse);
                    s_hotbarXpFillImg.color = new Color(0.92f, 0.68f, 0.16f, 0.92f);
                }
                else
                {
                    // Filling state: warm walnut frame and dim gold fill
                    s_hotbarXpBorderImg.color = new Color(0.68f, 0.52f, 0.26f, 0.88f);
                    s_hotbarXpFillImg.color = new Color(0.76f, 0.52f, 0.16f, 0.86f);
                }

                // Textual overlay refresh (only when state values change)
                string keyHint = RPClassConfig.OpenClassTreeHotkey != null ? RPClassConfig.OpenClassTreeHotkey.Value.ToString() : "K";
                // Example: XP going from 120 to 125 rebuilds the text, while an unchanged frame
                // skips the string formatting.
                if (s_lastHotbarLv != level || s_lastHotbarXp != currentXp || s_lastHotbarReq != requiredXp || !string.Equals(s_lastHotbarKey, keyHint, StringComparison.Ordinal))
                {
                    s_lastHotbarLv = level;
                    s_lastHotbarXp = currentXp;
                    s_lastHotbarReq = requiredXp;
                    s_lastHotbarKey = keyHint;

                    if (canBreakThrough)
                    {
                        // The ready text names the key that opens the tree.
                        s_hotbarXpLabelText.text = string.Format(Loc("$rp_prog_hotbar_ready"), keyHint);
                        s_hotbarXpLabelText.color = new Color(1.0f, 0.94f, 0.64f, 1.0f);
                    }
                    else
                    {
                        // Filling text arguments: level, current XP, required XP.
                        s_hotbarXpLabelText.text = string.Format(Loc("$rp_prog_hotbar_fmt"), level, currentXp, requiredXp);
                        s_hotbarXpLabelText.color = new Color(0.98f, 0.94f, 0.84f, 0.98f);
                    }
                }
            }

            /// <summary>
            /// If the hotbar object differs from the bar's current parent, the existing bar is
            /// moved under it instead of being rebuilt.
            /// </summary>
            private static void EnsureHotbarXpBarBuilt(Transform hotbarTransform)
            {
                if (s_hotbarXpRootObj != null)
                {
                    if (s_hotbarXpRootObj.transform.parent != hotbarTransform)
                        s_hotbarXpRootObj.transform.SetParent(hotbarTransform, false);
                    return;
                }

                Font fontPro = (GUIManager.Instance != null && GUIManager.Instance.AveriaSerifBold != null) ? GUIManager.Instance.AveriaSerifBold : Resources.GetBuiltinResource<Font>("Arial.ttf");

                s_hotbarXpRootObj = new GameObject("Ixdatix_HotbarClassXpBar", typeof(RectTransform), typeof(Image));
                s_hotbarXpRootObj.transform.SetParent(hotbarTransform, false);
                s_hotbarXpRt = s_hotbarXpRootObj.GetComponent<RectTransform>();
                s_hotbarXpRt.anchorMin = new Vector2(0.5f, 0.5f);
                s_hotbarXpRt.anchorMax = new Vector2(0.5f, 0.5f);
                // Centered anchors with a bottom-left pivot make the caller's localPosition the
                // bar's bottom-left corner. 550 is only the size until the first update.
                s_hotbarXpRt.pivot = new Vector2(0f, 0f);
                s_hotbarXpRt.sizeDelta = new Vector2(550f, 15f);

                s_hotbarXpBorderImg = s_hotbarXpRootObj.GetComponent<Image>();
                s_hotbarXpBorderImg.color = new Color(0.68f, 0.52f, 0.26f, 0.88f);
                s_hotbarXpBorderImg.raycastTarget = false;

                // The dark track is inset 1.5 units so the root Image shows as a border.
                GameObject bgObj = new GameObject("XpTrackBg", typeof(RectTransform), typeof(Image));
                bgObj.transform.SetParent(s_hotbarXpRootObj.transform, false);
                RectTransform brt = bgObj.GetComponent<RectTransform>();
                brt.anchorMin = Vector2.zero;
                brt.anchorMax = Vector2.one;
                brt.offsetMin = new Vector2(1.5f, 1.5f);
                brt.offsetMax = new Vector2(-1.5f, -1.5f);
                Image bImg = bgObj.GetComponent<Image>();
                bImg.color = new Color(0.06f, 0.06f, 0.07f, 0.90f);
                bImg.raycastTarget = false;

                GameObject fillObj = new GameObject("XpTrackFill", typeof(RectTransform), typeof(Image));
                fillObj.transform.SetParent(bgObj.transform, false);
                s_hotbarXpFillRt = fillObj.GetComponent<RectTransform>();
                s_hotbarXpFillRt.anchorMin = new Vector2(0f, 0f);
                // The fill starts at zero width inside the track; its anchorMax.x is set to the
                // progress fraction each update.
                s_hotbarXpFillRt.anchorMax = new Vector2(0f, 1f);
                s_hotbarXpFillRt.offsetMin = Vector2.zero;
                s_hotbarXpFillRt.offsetMax = Vector2.zero;
                s_hotbarXpFillImg = fillObj.GetComponent<Image>();
                s_hotbarXpFillImg.color = new Color(0.76f, 0.52f, 0.16f, 0.86f);
                s_hotbarXpFillImg.raycastTarget = false;

                // The label covers the whole bar and may overflow it, so text is never clipped.
                GameObject labelObj = new GameObject("XpBarLabel", typeof(RectTransform), typeof(Text), typeof(Outline));
                labelObj.transform.SetParent(s_hotbarXpRootObj.transform, false);
                RectTransform lrt = labelObj.GetComponent<RectTransform>();
                lrt.anchorMin = Vector2.zero;
                lrt.anchorMax = Vector2.one;
                lrt.offsetMin = Vector2.zero;
                lrt.offsetMax = Vector2.zero;

                s_hotbarXpLabelText = labelObj.GetComponent<Text>();
                s_hotbarXpLabelText.font = fontPro;
                s_hotbarXpLabelText.fontSize = 11;
                s_hotbarXpLabelText.alignment = TextAnchor.MiddleCenter;
                s_hotbarXpLabelText.horizontalOverflow = HorizontalWrapMode.Overflow;
                s_hotbarXpLabelText.verticalOverflow = VerticalWrapMode.Overflow;
                s_hotbarXpLabelText.raycastTarget = false;

                Outline ol = labelObj.GetComponent<Outline>();
                ol.effectColor = new Color(0f, 0f, 0f, 0.95f);
                ol.effectDistance = new Vector2(1f, -1f);

                // Clearing one of the four cached values is enough, because the change check
                // compares all of them.
                s_lastHotbarLv = -1; // Force label state refresh
            }
        }
    }
}
