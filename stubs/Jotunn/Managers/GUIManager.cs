// Replacement for Jotunn's GUIManager: the custom GUI canvases, the game's fonts, simple UI objects and input blocking.
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Jotunn.Managers
{
    public partial class GUIManager
    {
        private static GUIManager s_instance;

        static GUIManager()
        {
            Main.EnsureStarted();
        }

        public static GUIManager Instance
        {
            get
            {
                Main.EnsureStarted();
                if (s_instance == null)
                {
                    s_instance = new GUIManager();
                }
                return s_instance;
            }
        }

        /// <summary>
        /// Forgets everything after the engine has destroyed all objects.
        /// </summary>

        /// <summary>Fired when the custom GUI canvases have been made.</summary>
        public static event Action OnCustomGUIAvailable;

        private static GameObject s_customGUIFront;
        private static GameObject s_customGUIBack;
        private static int s_inputBlocks;

        /// <summary>Canvas drawn above the game's own GUI.</summary>
        public static GameObject CustomGUIFront
        {
            get
            {
                Main.EnsureStarted();
                EnsureCanvases();
                return s_customGUIFront;
            }
        }

        /// <summary>Canvas drawn below the game's own GUI.</summary>
        public static GameObject CustomGUIBack
        {
            get
            {
                Main.EnsureStarted();
                EnsureCanvases();
                return s_customGUIBack;
            }
        }

        public Font AveriaSerif { get; private set; }
        public Font AveriaSerifBold { get; private set; }
        public Font NorseBold { get; private set; }

        private GUIManager()
        {
            AveriaSerif = MakeFont("AveriaSerifLibre-Regular");
            AveriaSerifBold = MakeFont("AveriaSerifLibre-Bold");
            NorseBold = MakeFont("Norsebold");
        }

        private static Font MakeFont(string name)
        {
            Font font = new Font(name);
            font.name = name;
            return font;
        }

        public static bool IsHeadless()
        {
            // This stub always returns false, unlike Jotunn, which reports true when the game runs
            // without graphics, as on a dedicated server.
            return false;
        }

        /// <summary>
        /// Blocks (true) or releases (false) the game's input; calls are counted, so each
        /// block needs its own release.
        /// </summary>
        public static void BlockInput(bool block)
        {
            Main.EnsureStarted();
            if (block)
            {
                // This stub only keeps the count, and nothing reads it. Jotunn's BlockInput
                // actually stops the game's input.
                s_inputBlocks++;
            }
            else if (s_inputBlocks > 0)
            {
                s_inputBlocks--;
            }
        }

        private static void EnsureCanvases()
        {
            if (s_customGUIFront != null && s_customGUIBack != null)
            {
                return;
            }
            s_customGUIFront = MakeCanvas("CustomGUIFront", 2);
            s_customGUIBack = MakeCanvas("CustomGUIBack", 1);
            Main.SafeInvoke(OnCustomGUIAvailable, "OnCustomGUIAvailable");
        }

        private static GameObject MakeCanvas(string name, int sortingOrder)
        {
            GameObject canvasObj = new GameObject(name, typeof(RectTransform), typeof(Canvas), typeof(CanvasScaler), typeof(GraphicRaycaster));
            UnityEngine.Object.DontDestroyOnLoad(canvasObj);
            canvasObj.layer = 5;
            Canvas canvas = canvasObj.GetComponent<Canvas>();
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            canvas.sortingOrder = sortingOrder;
            return canvasObj;
        }

        private static RectTransform Place(GameObject go, Transform parent, Vector2 anchorMin, Vector2 anchorMax, Vector2 anchoredPosition, float width, float height)
        {
            RectTransform rt = go.GetComponent<RectTransform>();
            if (rt == null)
            {
                rt = go.AddComponent<RectTransform>();
            }
            if (parent != null)
            {
                go.transform.SetParent(parent, false);
            }
            rt.anchorMin = anchorMin;
            rt.anchorMax = anchorMax;
            rt.anchoredPosition = anchoredPosition;
            rt.sizeDelta = new Vector2(width, height);
            return rt;
        }

        /// <summary>
        /// A wooden panel: a RectTransform with a brown Image, placed in the parent.
        /// </summary>
        public GameObject CreateWoodpanel(Transform parent, Vector2 anchor, Vector2 position, Vector2 anchoredPosition, float width = 0f, float height = 0f, bool draggable = true)
        {
            GameObject panel = new GameObject("Woodpanel", typeof(RectTransform), typeof(Image));
            // The draggable argument is ignored here. Jotunn makes the panel draggable when it is
            // true.
            Place(panel, parent, anchor, position, anchoredPosition, width, height);
            Image image = panel.GetComponent<Image>();
            image.color = new Color(0.43f, 0.31f, 0.2f, 1f);
            return panel;
        }

        /// <summary>
        /// A text object with the given font, size and colour, and an outline when asked for.
        /// </summary>
        public GameObject CreateText(string text, Transform parent, Vector2 anchor, Vector2 position, Vector2 anchoredPos, Font font, int fontSize, Color color, bool outline, Color outlineColor, float width, float height, bool addContentSizeFitter)
        {
            GameObject textObj = new GameObject("Text", typeof(RectTransform), typeof(Text));
            // The addContentSizeFitter argument is ignored here. Jotunn adds a ContentSizeFitter
            // when it is true.
            Place(textObj, parent, anchor, position, anchoredPos, width, height);
            Text component = textObj.GetComponent<Text>();
            component.text = text;
            component.font = font;
            component.fontSize = fontSize;
            component.color = color;
            if (outline)
            {
                Outline effect = textObj.AddComponent<Outline>();
                effect.effectColor = outlineColor;
            }
            return textObj;
        }

        /// <summary>
        /// A button with a background image and a centred text child.
        /// </summary>
        public GameObject CreateButton(string text, Transform parent, Vector2 anchorMin, Vector2 anchorMax, Vector2 position, float width = 0f, float height = 0f)
        {
            GameObject buttonObj = new GameObject("Button", typeof(RectTransform), typeof(Image), typeof(Button));
            Place(buttonObj, parent, anchorMin, anchorMax, position, width, height);
            Image image = buttonObj.GetComponent<Image>();
            image.color = new Color(0.55f, 0.42f, 0.28f, 1f);

            GameObject textObj = new GameObject("Text", typeof(RectTransform), typeof(Text));
            Place(textObj, buttonObj.transform, Vector2.zero, Vector2.one, Vector2.zero, 0f, 0f);
            Text label = textObj.GetComponent<Text>();
            label.text = text;
            label.font = AveriaSerifBold;
            label.fontSize = 16;
            label.color = Color.white;
            label.alignment = TextAnchor.MiddleCenter;
            return buttonObj;
        }
    }
}
