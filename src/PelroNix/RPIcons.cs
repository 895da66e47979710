using System.Collections.Generic;
using UnityEngine;

namespace PelroNix
{
    /// <summary>
    /// Every sprite of the RP classes: class badges, passive and evolution node icons, medallion
    /// frames, tree decorations and HUD widgets. No art ships for them, so each is painted into a
    /// texture on first use and cached under its key.
    /// </summary>
    public static class RPIcons
    {
        private const int IconSize = 64;
        private const int FrameSize = 128;
        private const int BoardSize = 256;

        private static readonly Dictionary<string, Sprite> s_cache = new Dictionary<string, Sprite>();

        /// <summary>
        /// Anti-aliasing width in the painter's -1..1 units, set per texture from its size.
        /// </summary>
        private static float s_aa = 0.04f;

        /// <summary>
        /// Glyphs drawn by GlyphDist. The first six are the class glyphs, in RPClassType order
        /// from Warrior.
        /// </summary>
        private const int GlyphSword = 0, GlyphShield = 1, GlyphCrescent = 2, GlyphArrow = 3, GlyphStar = 4, GlyphCoin = 5;
        private const int GlyphHeart = 6, GlyphEye = 7, GlyphScroll = 8, GlyphCross = 9, GlyphSun = 10, GlyphGem = 11;

        /// <summary>
        /// Returns the colour of one pixel; x and y run from -1 to 1, y upwards.
        /// </summary>
        private delegate Color Painter(float x, float y);

        // ==============================================================
        // PUBLIC GETTERS
        // ==============================================================

        public static Sprite GetClassIcon(RPClassType cls)
        {
            Color col = RPClassConfig.GetClassColor(cls);
            int glyph = cls == RPClassType.None ? GlyphSun : (int)cls - 1;
            return Paint("class_" + cls, IconSize, (x, y) => Badge(x, y, col, glyph, 0f));
        }

        public static Sprite GetRebirthScrollIcon() => BadgeIcon("rebirth_scroll", GlyphScroll, new Color(0.92f, 0.82f, 0.58f));
        public static Sprite GetBraveHeartIcon() => BadgeIcon("passive_braveheart", GlyphHeart, new Color(0.95f, 0.30f, 0.26f));
        public static Sprite GetUnwaveringIcon() => BadgeIcon("passive_unwavering", GlyphShield, new Color(0.78f, 0.86f, 0.96f));
        public static Sprite GetShadowAscensionIcon() => BadgeIcon("passive_shadow", GlyphCrescent, new Color(0.74f, 0.46f, 0.96f));
        public static Sprite GetFalconEyeIcon() => BadgeIcon("passive_falcon", GlyphEye, new Color(0.45f, 0.88f, 0.48f));
        public static Sprite GetArchmageIcon() => BadgeIcon("passive_archmage", GlyphStar, new Color(0.36f, 0.78f, 1.00f));
        public static Sprite GetIneptitudeIcon() => BadgeIcon("passive_ineptitude", GlyphCross, new Color(0.62f, 0.50f, 0.38f));

        /// <summary>
        /// Keys are "&lt;class&gt;_&lt;node&gt;" (war_relic1, knight_a2, beggar_ultb, ...). The class
        /// prefix picks the colour and the class glyph, the node part the layout: the root shows
        /// the class glyph, a1-a3 and b1-b3 add one to three pips (branch B darker), relics a gem
        /// (relic2 ringed), ultimates a sun. Any other key gets a star whose points and turn come
        /// from the key's hash, so no two keys share a picture.
        /// </summary>
        public static Sprite GetEvolutionNodeIcon(string key)
        {
            if (string.IsNullOrEmpty(key)) key = "none";
            return Paint("node_" + key, IconSize, BuildNodePainter(key));
        }

        /// <summary>
        /// shape: 0 passive (round), 1 relic (diamond), 2 root or ultimate (8-point sun). tier: 0
        /// dark locked, 1 bright available, 2-7 unlocked colours (red, steel, gold, violet,
        /// green, cyan).
        /// </summary>
        public static Sprite GetMedallionFrameSprite(int shape, int tier)
        {
            Color col = TierColor(tier);
            return Paint("frame_" + shape + "_" + tier, FrameSize, (x, y) =>
            {
                float outer = FrameShapeDist(shape, x, y, 0.98f);
                float inner = FrameShapeDist(shape, x, y, 0.80f);
                float band = Fill(Mathf.Max(outer, -inner));
                // A lighter bevel on the inner edge of the band.
                float bevel = Fill(Mathf.Abs(inner) - 0.03f) * band;
                Color c = Color.Lerp(col * 0.7f, col, 0.5f + 0.5f * y);
                c = Color.Lerp(c, Color.Lerp(col, Color.white, 0.5f), bevel);
                c.a = band;
                return c;
            });
        }

        public static Sprite GetRadialGlowSprite()
        {
            return Paint("radial_glow", FrameSize, (x, y) =>
            {
                float r = Mathf.Clamp01(Mathf.Sqrt(x * x + y * y));
                return new Color(1f, 1f, 1f, (1f - r) * (1f - r));
            });
        }

        public static Sprite GetDiamondPipSprite()
        {
            return Paint("diamond_pip", IconSize / 2, (x, y) =>
            {
                float d = Mathf.Abs(x) + Mathf.Abs(y) - 0.9f;
                Color c = Color.Lerp(new Color(1f, 0.93f, 0.66f), new Color(0.78f, 0.56f, 0.22f), Mathf.Clamp01(d + 0.9f));
                c.a = Fill(d);
                return c;
            });
        }

        /// <summary>
        /// A faint runic watermark: concentric rings and twelve spokes, meant to sit behind the
        /// tree.
        /// </summary>
        public static Sprite GetTreeBoardBgSprite()
        {
            return Paint("tree_board_bg", BoardSize, (x, y) =>
            {
                float r = Mathf.Sqrt(x * x + y * y);
                float a = Mathf.Atan2(y, x);
                float rings = Mathf.Max(Fill(Mathf.Abs(r - 0.9f) - 0.008f), Mathf.Max(Fill(Mathf.Abs(r - 0.62f) - 0.006f), Fill(Mathf.Abs(r - 0.34f) - 0.006f)));
                float spokeAngle = Mathf.Abs(Frac(a * 12f / (2f * Mathf.PI) + 0.5f) - 0.5f) * (2f * Mathf.PI / 12f);
                float spokes = r > 0.34f && r < 0.9f ? Fill(r * Mathf.Sin(spokeAngle) - 0.004f) : 0f;
                return new Color(0.78f, 0.62f, 0.34f, 0.14f * Mathf.Max(rings, spokes));
            });
        }

        public static Sprite GetHudArmorShieldIcon() => GlyphIcon("hud_armor_shield", GlyphShield, new Color(0.80f, 0.84f, 0.90f), false);
        public static Sprite GetHudWarriorSwordIcon() => GlyphIcon("hud_warrior_sword", GlyphSword, new Color(0.95f, 0.36f, 0.30f), false);

        public static Sprite GetHudHunterArrowIcon(bool empowered)
        {
            return GlyphIcon(empowered ? "hud_hunter_arrow_on" : "hud_hunter_arrow", GlyphArrow, empowered ? new Color(0.55f, 1f, 0.52f) : new Color(0.74f, 0.62f, 0.44f), empowered);
        }

        public static Sprite GetHudSorcererCastIcon(bool empowered)
        {
            return GlyphIcon(empowered ? "hud_sorcerer_cast_on" : "hud_sorcerer_cast", GlyphStar, empowered ? new Color(0.55f, 0.92f, 1f) : new Color(0.36f, 0.56f, 0.80f), empowered);
        }

        /// <summary>
        /// night true: the violet moon of the Night Shroud; false: the sun.
        /// </summary>
        public static Sprite GetHudThiefDayNightIcon(bool night)
        {
            return GlyphIcon(night ? "hud_thief_night" : "hud_thief_day", night ? GlyphCrescent : GlyphSun, night ? new Color(0.74f, 0.46f, 0.96f) : new Color(1f, 0.84f, 0.40f), night);
        }

        // ==============================================================
        // PAINTING
        // ==============================================================

        private static Sprite Paint(string key, int size, Painter painter)
        {
            if (s_cache.TryGetValue(key, out Sprite cached) && cached != null) return cached;

            s_aa = 2.5f / size;
            Texture2D tex = new Texture2D(size, size, TextureFormat.RGBA32, false);
            tex.wrapMode = TextureWrapMode.Clamp;
            tex.filterMode = FilterMode.Bilinear;
            Color[] px = new Color[size * size];
            for (int j = 0; j < size; j++)
            {
                float y = (j + 0.5f) / size * 2f - 1f;
                for (int i = 0; i < size; i++)
                {
                    px[j * size + i] = painter((i + 0.5f) / size * 2f - 1f, y);
                }
            }
            tex.SetPixels(px);
            tex.Apply();

            Sprite sprite = Sprite.Create(tex, new Rect(0, 0, size, size), new Vector2(0.5f, 0.5f));
            sprite.name = "RPIcon_" + key;
            s_cache[key] = sprite;
            return sprite;
        }

        /// <summary>
        /// A glyph on a dark round badge, for status effects and messages.
        /// </summary>
        private static Sprite BadgeIcon(string key, int glyph, Color col)
        {
            return Paint(key, IconSize, (x, y) => Badge(x, y, col, glyph, 0f));
        }

        /// <summary>
        /// A bare glyph for the HUD; glow adds a soft halo behind it.
        /// </summary>
        private static Sprite GlyphIcon(string key, int glyph, Color col, bool glow)
        {
            return Paint(key, IconSize, (x, y) =>
            {
                Color c = Glyph(x, y, col, glyph, 1f);
                if (glow)
                {
                    float r = Mathf.Clamp01(Mathf.Sqrt(x * x + y * y));
                    c = Over(new Color(col.r, col.g, col.b, 0.45f * (1f - r) * (1f - r)), c);
                }
                return c;
            });
        }

        /// <summary>
        /// Dark disc with a rim in col and the glyph in a lighter col, turned by turn radians.
        /// </summary>
        private static Color Badge(float x, float y, Color col, int glyph, float turn)
        {
            float r = Mathf.Sqrt(x * x + y * y);
            Color bg = Color.Lerp(col * 0.38f, new Color(0.05f, 0.05f, 0.05f), r);
            bg.a = Fill(r - 0.96f);
            Color rim = Color.Lerp(col, Color.white, 0.25f);
            rim.a = Fill(Mathf.Abs(r - 0.9f) - 0.05f);
            Color c = Over(bg, rim);
            Rotate(ref x, ref y, turn);
            return Over(c, Glyph(x * 1.35f, y * 1.35f, Color.Lerp(col, Color.white, 0.35f), glyph, 1f));
        }

        private static Color Glyph(float x, float y, Color col, int glyph, float alpha)
        {
            float d = GlyphDist(glyph, x, y);
            Color c = Color.Lerp(col, col * 0.6f, Mathf.Clamp01(0.5f - 0.5f * y));
            c.a = Fill(d) * alpha;
            return c;
        }

        private static Painter BuildNodePainter(string key)
        {
            int cut = key.IndexOf('_');
            string prefix = cut > 0 ? key.Substring(0, cut) : key;
            string node = cut > 0 ? key.Substring(cut + 1) : "";
            RPClassType cls = prefix switch
            {
                "war" => RPClassType.Warrior,
                "warrior" => RPClassType.Warrior,
                "knight" => RPClassType.Knight,
                "thief" => RPClassType.Thief,
                "hunter" => RPClassType.Hunter,
                "sorcerer" => RPClassType.Sorcerer,
                "beggar" => RPClassType.Beggar,
                _ => RPClassType.None
            };
            Color col = RPClassConfig.GetClassColor(cls);
            int classGlyph = cls == RPClassType.None ? GlyphSun : (int)cls - 1;
            int hash = key.GetStableHashCode() & 0x7fffffff;
            float turn = (hash % 7 - 3) * 0.05f;

            int glyph = classGlyph;
            int pips = 0;
            bool ringed = false;
            if (node.Length == 2 && (node[0] == 'a' || node[0] == 'b') && node[1] >= '1' && node[1] <= '3')
            {
                pips = node[1] - '0';
                // Branch B takes the darker, warmer shade of the class colour.
                if (node[0] == 'b') col = Color.Lerp(col, new Color(0.85f, 0.55f, 0.2f), 0.45f);
            }
            else if (node.StartsWith("relic"))
            {
                glyph = GlyphGem;
                ringed = node != "relic1";
            }
            else if (node.StartsWith("ult"))
            {
                glyph = GlyphSun;
                ringed = true;
                if (node == "ultb") col = Color.Lerp(col, new Color(1f, 0.78f, 0.25f), 0.5f);
            }
            else if (node != "root")
            {
                // Any other node key: a star whose points depend on the key.
                glyph = -(5 + hash % 4);
            }

            return (x, y) =>
            {
                // A negative glyph draws nothing in Badge; the keyed star is painted instead.
                Color c = Badge(x, y, col, glyph, turn);
                if (glyph < 0)
                {
                    float rx = x, ry = y;
                    Rotate(ref rx, ref ry, turn + Mathf.PI / 2f);
                    Color s = Color.Lerp(col, Color.white, 0.35f);
                    s.a = Fill(StarDist(rx, ry, -glyph, 0.62f, 0.26f));
                    c = Over(c, s);
                }
                if (ringed)
                {
                    Color ring = Color.Lerp(col, Color.white, 0.6f);
                    ring.a = Fill(Mathf.Abs(Mathf.Sqrt(x * x + y * y) - 0.78f) - 0.025f);
                    c = Over(c, ring);
                }
                for (int p = 0; p < pips; p++)
                {
                    float px = (p - (pips - 1) * 0.5f) * 0.24f;
                    Color pip = new Color(1f, 0.92f, 0.62f, Fill(Mathf.Abs(x - px) + Mathf.Abs(y + 0.72f) - 0.1f));
                    c = Over(c, pip);
                }
                return c;
            };
        }

        private static Color TierColor(int tier)
        {
            switch (tier)
            {
                case 0: return new Color(0.26f, 0.24f, 0.22f);
                case 1: return new Color(1f, 0.90f, 0.62f);
                case 2: return new Color(0.95f, 0.36f, 0.30f);
                case 3: return new Color(0.72f, 0.82f, 0.96f);
                case 4: return new Color(0.96f, 0.76f, 0.30f);
                case 5: return new Color(0.74f, 0.46f, 0.96f);
                case 6: return new Color(0.42f, 0.90f, 0.50f);
                case 7: return new Color(0.32f, 0.84f, 1f);
                default: return Color.white;
            }
        }

        private static float FrameShapeDist(int shape, float x, float y, float size)
        {
            if (shape == 1) return (Mathf.Abs(x) + Mathf.Abs(y)) * 0.78f - size * 0.78f;
            if (shape == 2)
            {
                float rx = x, ry = y;
                Rotate(ref rx, ref ry, Mathf.PI / 8f);
                return StarDist(rx, ry, 8, size, size * 0.84f);
            }
            return Mathf.Sqrt(x * x + y * y) - size;
        }

        // ==============================================================
        // SHAPES (signed distances in -1..1 units, negative inside)
        // ==============================================================

        private static float GlyphDist(int glyph, float x, float y)
        {
            switch (glyph)
            {
                case GlyphSword:
                    return Mathf.Min(Mathf.Min(Box(x, y - 0.22f, 0.09f, 0.55f), Box(x, y + 0.38f, 0.36f, 0.06f)),
                        Mathf.Min(Box(x, y + 0.58f, 0.05f, 0.16f), Circle(x, y + 0.8f, 0.09f)));
                case GlyphShield:
                    return Mathf.Min(Box(x, y - 0.3f, 0.58f, 0.4f), Mathf.Max(Mathf.Abs(x) + Mathf.Abs(y + 0.1f) - 0.7f, y - 0.3f));
                case GlyphCrescent:
                    return Mathf.Max(Circle(x, y, 0.72f), -Circle(x - 0.34f, y - 0.22f, 0.6f));
                case GlyphArrow:
                    return Mathf.Min(Mathf.Min(Box(x, y + 0.12f, 0.05f, 0.6f), Mathf.Max(0.35f - y, Mathf.Abs(x) - 0.6f * (0.85f - y))),
                        Mathf.Min(Box(x + 0.12f, y + 0.62f, 0.05f, 0.14f), Box(x - 0.12f, y + 0.62f, 0.05f, 0.14f)));
                case GlyphStar:
                    {
                        float rx = x, ry = y;
                        Rotate(ref rx, ref ry, Mathf.PI / 2f);
                        return StarDist(rx, ry, 5, 0.85f, 0.36f);
                    }
                case GlyphCoin:
                    return Mathf.Min(Mathf.Abs(Mathf.Sqrt(x * x + y * y) - 0.58f) - 0.12f, Box(x, y, 0.07f, 0.3f));
                case GlyphHeart:
                    return Mathf.Min(Mathf.Min(Circle(x + 0.3f, y - 0.22f, 0.38f), Circle(x - 0.3f, y - 0.22f, 0.38f)),
                        Mathf.Max(y - 0.24f, Mathf.Abs(x) - 0.7f * (y + 0.78f)));
                case GlyphEye:
                    {
                        float almond = Mathf.Max(Circle(x, y - 0.55f, 0.95f), Circle(x, y + 0.55f, 0.95f));
                        return Mathf.Min(Mathf.Max(almond, -Circle(x, y, 0.32f)), Circle(x, y, 0.18f));
                    }
                case GlyphScroll:
                    return Mathf.Min(Box(x, y, 0.42f, 0.58f), Mathf.Min(Box(x, y - 0.62f, 0.58f, 0.1f), Box(x, y + 0.62f, 0.58f, 0.1f)));
                case GlyphCross:
                    {
                        float rx = x, ry = y;
                        Rotate(ref rx, ref ry, Mathf.PI / 4f);
                        return Mathf.Min(Box(rx, ry, 0.12f, 0.72f), Box(rx, ry, 0.72f, 0.12f));
                    }
                case GlyphSun:
                    return Mathf.Min(Circle(x, y, 0.36f), Mathf.Max(StarDist(x, y, 8, 0.85f, 0.45f), 0.48f - Mathf.Sqrt(x * x + y * y)));
                case GlyphGem:
                    return Mathf.Max(Mathf.Abs(x) * 1.3f + Mathf.Abs(y) - 0.75f, -Box(x, y - 0.12f, 0.5f, 0.025f));
                default:
                    return 1f;
            }
        }

        private static float Circle(float x, float y, float r)
        {
            return Mathf.Sqrt(x * x + y * y) - r;
        }

        private static float Box(float x, float y, float hw, float hh)
        {
            return Mathf.Max(Mathf.Abs(x) - hw, Mathf.Abs(y) - hh);
        }

        /// <summary>
        /// A star of n points with tips at rOuter and notches at rInner; a tip points along +x.
        /// </summary>
        private static float StarDist(float x, float y, int n, float rOuter, float rInner)
        {
            float a = Mathf.Atan2(y, x);
            float f = Frac(a * n / (2f * Mathf.PI));
            float tri = 1f - Mathf.Abs(2f * f - 1f);
            return Mathf.Sqrt(x * x + y * y) - Mathf.Lerp(rOuter, rInner, tri);
        }

        private static void Rotate(ref float x, ref float y, float angle)
        {
            float c = Mathf.Cos(angle);
            float s = Mathf.Sin(angle);
            float nx = x * c - y * s;
            y = x * s + y * c;
            x = nx;
        }

        private static float Frac(float v)
        {
            return v - (float)System.Math.Floor(v);
        }

        /// <summary>
        /// Coverage of a shape from its signed distance, softened over the anti-aliasing width.
        /// </summary>
        private static float Fill(float d)
        {
            return Mathf.Clamp01(0.5f - d / s_aa);
        }

        /// <summary>
        /// Paints top over bottom by top's alpha.
        /// </summary>
        private static Color Over(Color bottom, Color top)
        {
            float a = top.a + bottom.a * (1f - top.a);
            if (a <= 0.0001f) return new Color(0f, 0f, 0f, 0f);
            float wb = bottom.a * (1f - top.a);
            return new Color((top.r * top.a + bottom.r * wb) / a, (top.g * top.a + bottom.g * wb) / a, (top.b * top.a + bottom.b * wb) / a, a);
        }
    }
}
