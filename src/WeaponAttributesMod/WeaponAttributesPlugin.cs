/*
 * Stores and applies weapon enchantments that give boss trophy attributes, kept as strings in an
 * item's custom data. Static tables link trophy prefab names, boss keys, mob trophies,
 * defeated-boss global keys and attribute lists, so most helpers first turn an item into a boss
 * key and then look up the rest. BindConfigs should run before any damage math reads the V2
 * entries; while they are null, that math falls back to 7% and 0.65. Init registers localization,
 * decodes the embedded icons, subscribes table registration and starts the two sub-systems, and
 * Shutdown undoes the subscription and stops them. At hit time ApplyEnchantDamage reads the stored
 * attributes and level, computes a per-attribute bonus from raw damage and a weapon archetype
 * factor, and adds it to a DamageTypes value; summon staves instead write that bonus onto the
 * spawned minion's ZDO.
 */
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using Jotunn.Entities;
using Jotunn.Managers;
using Jotunn.Utils;
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace WeaponAttributesMod
{
    // =========================================================================
    // INTEGRATED ATTRIBUTES MOD (Path of the Fallen Module)
    // =========================================================================
    public class WeaponAttributesPlugin
    {
        /// <summary>
        /// PluginGUID, PluginName and PluginVersion are compile-time constants, so their values are
        /// copied into any assembly that references them, and changing one means rebuilding those
        /// assemblies as well.
        /// </summary>
        public const string PluginGUID = "com.valheim.weaponattributes";
        public const string PluginName = "WeaponAttributes";
        public const string PluginVersion = "1.0.0";

        // Custom data dictionary keys for weapons
        public const string CUSTOM_DATA_KEY = "WeaponAttributes_Enchant";
        /// <summary>
        /// Together with CUSTOM_DATA_KEY, which holds the comma-joined attribute list such as
        /// "poison,lightning", these keys store the boss key and the level (a decimal string from
        /// "1" to "5") in ItemData.m_customData. SetAttributeEnchant writes them, and the Get*
        /// helpers below read them back.
        /// </summary>
        public const string CUSTOM_DATA_BOSS_KEY = "WeaponAttributes_Boss";
        public const string CUSTOM_DATA_LEVEL_KEY = "WeaponAttributes_Level";

        // Custom ZDO keys for sealed minions
        internal const string ZDO_MINION_ATTRS = "wa_minion_attrs";
        /// <summary>
        /// TryImbueSummonedCharacter writes these keys onto a spawned minion's ZDO. They hold the
        /// raw attribute string, the per-attribute damage as a float that is already rounded and
        /// boosted, and a bool flag that is set only for StaffRedTroll summons.
        /// </summary>
        internal const string ZDO_MINION_DMG = "wa_minion_dmg";
        internal const string ZDO_MINION_NOPVP = "wa_minion_nopvp";

        // Config Variables
        public static ConfigEntry<float> BaseAttributeDamage;
        public static ConfigEntry<bool> DualAttributeSplit;
        /// <summary>
        /// BindConfigs assigns these entries, and they stay null until it runs.
        /// GetEnchantDamagePerAttribute checks each V2 entry for null and uses 0.07 and 0.65 in its
        /// place, so damage math called early still gives default-sized bonuses.
        /// </summary>
        public static ConfigEntry<float> BaseDamagePercentPerLevelV2;
        public static ConfigEntry<float> DualAttributeFactorPerElementV2;

        // Weapon currently spawning projectiles
        internal static ItemDrop.ItemData s_activeProjectileSpawnWeapon = null;

        // Mapping of Boss Trophy Prefab Name to Boss attributes
        public static readonly Dictionary<string, string[]> BossEnchantMap = new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase)
        {
            { "TrophyEikthyr", new string[] { "lightning" } },
            { "TrophyTheElder", new string[] { "physical" } },
            { "TrophyBonemass", new string[] { "poison" } },
            { "TrophyDragonQueen", new string[] { "frost" } },
            { "TrophyGoblinKing", new string[] { "fire" } },
            { "TrophySeekerQueen", new string[] { "poison", "lightning" } },
            { "TrophyFader", new string[] { "fire", "spirit" } }
        };

        // Mapping of Boss Trophy Prefab Name to target Boss Key
        public static readonly Dictionary<string, string> BossNameMap = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "TrophyEikthyr", "eikthyr" },
            { "TrophyTheElder", "elder" },
            { "TrophyBonemass", "bonemass" },
            { "TrophyDragonQueen", "moder" },
            { "TrophyGoblinKing", "yagluth" },
            { "TrophySeekerQueen", "queen" },
            { "TrophyFader", "fader" }
        };

        // Mapping from Boss Key to Trophy Prefab Name
        public static readonly Dictionary<string, string> BossKeyToTrophyPrefab = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "eikthyr", "TrophyEikthyr" },
            { "elder", "TrophyTheElder" },
            { "bonemass", "TrophyBonemass" },
            { "moder", "TrophyDragonQueen" },
            { "yagluth", "TrophyGoblinKing" },
            { "queen", "TrophySeekerQueen" },
            { "fader", "TrophyFader" }
        };

        // Mapping from Boss Key to corresponding mob trophy prefab drop
        public static readonly Dictionary<string, string> BossMobTrophyMap = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "eikthyr", "TrophyDeer" },
            { "elder", "TrophyForestTroll" },
            { "bonemass", "TrophyBlob" },
            { "moder", "TrophyHatchling" },
            { "yagluth", "TrophyDeathsquito" },
            { "queen", "TrophySeekerBrute" },
            { "fader", "TrophyAsksvin" }
        };

        // Mapping from Boss Key to corresponding Vegvisir Global Key
        public static readonly Dictionary<string, string> BossDefeatedGlobalKeyMap = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "eikthyr", "defeated_eikthyr" },
            { "elder", "defeated_gdking" },
            { "bonemass", "defeated_bonemass" },
            { "moder", "defeated_dragon" },
            { "yagluth", "defeated_goblinking" },
            { "queen", "defeated_queen" },
            { "fader", "defeated_fader" }
        };

        // Cached reflection fields
        private static readonly System.Reflection.FieldInfo s_playerTrophiesField = typeof(Player).GetField("m_trophies", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);

        // Ordered boss list
        public static readonly string[] OrderedBossKeys = new string[]
        {
            "eikthyr",
            "elder",
            "bonemass",
            "moder",
            "yagluth",
            "queen",
            "fader"
        };

        /// <summary>
        /// Holds the same attribute lists as BossEnchantMap, keyed by boss key instead of trophy
        /// prefab. GetBossAttributesFromItem reads the trophy-keyed table, so when a boss's
        /// elements change, edit both tables or lookups from an item and lookups from a key will
        /// disagree. All of these tables compare keys with OrdinalIgnoreCase.
        /// </summary>
        public static readonly Dictionary<string, string[]> BossKeyAttributesMap = new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase)
        {
            { "eikthyr", new string[] { "lightning" } },
            { "elder", new string[] { "physical" } },
            { "bonemass", new string[] { "poison" } },
            { "moder", new string[] { "frost" } },
            { "yagluth", new string[] { "fire" } },
            { "queen", new string[] { "poison", "lightning" } },
            { "fader", new string[] { "fire", "spirit" } }
        };

        // In-memory cached icons
        public static readonly Dictionary<string, Sprite> BossSprites = new Dictionary<string, Sprite>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Stops Init from running twice, which would subscribe the PrefabManager handler again and
        /// start the sub-systems again. Shutdown clears the flag so a later Init runs every step.
        /// </summary>
        private static bool s_initialized = false;

        // Session-level currently enchanting variables
        public static string m_upgradingEnchant = null;
        /// <summary>
        /// These three public statics start null. Every caller in the process shares them as one
        /// value each, not one value per player or per item.
        /// </summary>
        public static string m_upgradingBoss = null;
        public static string m_upgradingLevel = null;

        // ---------------------------------------------------------------------
        // EMBEDDED BASE64 BOSS ICONS (64x64 PNG texture sprites)
        // ---------------------------------------------------------------------

        private static void RegisterIcon(string key, string base64Data)
        {
            // The empty catch swallows both base64 and image failures. A bad string therefore
            // leaves that key with no entry, and BossSprites lookups must allow for a missing key.
            try
            {
                // Convert.FromBase64String throws FormatException on malformed input, and the
                // catch below absorbs it.
                byte[] imageBytes = Convert.FromBase64String(base64Data);
                // The 64x64 size only sets the first allocation. LoadImage resizes the texture to
                // the PNG's real size, which is why the sprite rect reads tex.width and tex.height
                // and not 64. No mip chain is made.
                Texture2D tex = new Texture2D(64, 64, TextureFormat.RGBA32, false);
                // LoadImage returns false for bytes it cannot decode as PNG or JPG, and then
                // nothing is stored for this key.
                if (ImageConversion.LoadImage(tex, imageBytes))
                {
                    // The rect covers the whole texture, and the 0.5,0.5 pivot centres the sprite
                    // on its position.
                    Sprite sprite = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f));
                    // The indexer overwrites any earlier sprite under the same key, so calling
                    // this again for a key replaces it and adds no duplicate. BossSprites ignores
                    // case in its keys.
                    BossSprites[key] = sprite;
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Fills BossSprites with the seven calls below, one per boss key, using the same key
        /// spelling as OrderedBossKeys. Init calls it once; a later call just overwrites the same
        /// entries with new sprites.
        /// </summary>
        private static void LoadEmbeddedIcons()
        {
            // Eikthyr (Lightning)
            RegisterIcon("eikthyr", "iVBORw0KGgoAAAANSUhEUgAAAEAAAABACAYAAACqaXHeAAAAAXNSR0IArs4c6QAAAARnQU1BAACxjwv8YQUAAAAJcEhZcwAADsMAAA7DAcdvqGQAAAYKSURBVHhe7Zp7TBRXFMZH0VJfVXcHRdGq+ECoFgFTqvGBrVCREB7SGOujam1JmlZtmpiaqn8YbHwVTYyxiY20GFKtpEZrjEVRQSOghqIRKAUWKqysiAvs+zHDac64ZwqXpoHa4HK3v+RL2J27M/vdud+ew8wIwv94HxqNEKvRCK+w7/sEGo0wQasVitj3fYJp0wR/rVbI1WqFAnabTyCKwg6tVqgRRSGH3cY9mHs079FhdjvXeHJfmpYcpPesgB3sGG6h3L8WOrSuoiTF4VkB6ew4bqHcl+TF2yqKkpQJ0GiEFew4LqHcH94TaZSb10HhhTirZwKi2bHcQblfkThOLxvWACo3a6EJJ2DMGCGYHc8VnXNvKE+VpKbVgDqUEWH0rAC+u0DKffHFWJukXwUo+clO+GJLSLNWK5Sz47mCcn9od7jR3bASFDWugQ57GWx8b2IT112gmvuEsXr3H+8CSTbnQYf9ASxfGtDIbRdIuQ+bOaSuqTRBctWtAJS7aRcgsvkqRIUPq+e2C6TcF52Lsbl0qaCofi2A1PpsAlpPA7ddIOU+c1eY0VmTDCTZlK+YR1p1mTKXXSDlPnX5GL2zOglI7qaDqnmk9s5nLu66QDX3M16ue1QSJzmrEgHlql0HHW5jlwkoPp9q464LpNzfPDPf5qhMAJJsudvFPHL6SITSBeKKYffTL6Hcf/1liNFeHg8klz6T9Q4dLgPgOByPq4bdV79Dzf0yUW9/sAxIjqr3ATqcrH+QLfdgW/ok7AJL2X31OzrnvrFwsWS/HwckNPp3SMZfYENaIHaBeez++h2U+xs5c222sqVAcj36lvWt4jZkQ3zMqEZsg0VR2Pxv5BXlk3J/cNtUo630LSDZK9YDyN2XPuGs3wdRs4dgF0jXBHstjUZYz36fPoVynxI3Wm+9GwOqSuNAtlaznrvgqNr61/heqDA7QimdoigcY79Pn6LmfvpLdQ+vzJOsdxYDyaXPYv12w3Z/pTq+p8Lj4PEwNi/8+gHlvuC7cJulZCH0Rta78ex8dEM2P+j2uZTYUXgFuTwgQJjDfp8+hXJ/4PPJRkvxAuit7FXbWb9dkZ1g/TWty2fwWF6Ve/YHqacKnjRI53p0irXcBUd1BphvzVd1/cRs78g9gmefLUc9FS7f9DTRIFt+Zz2ruFsKwHzzTVX1F6OksGmDvSP3zwNe9cWzmHswwsyaJjqcLWApjgdz4RuqUt4e6R25f14wuzgBhttbZdY4Ybv/KZiuz1W1f0uQd+T+vwCv+y2JHtrgfJjD+lZwNp6B9quRqq59E+I9uX9ePD1D+f7N442S+TfWO8jWOmi/Fg3t+RGKdGdn8ZF7gspm4fFIO2seZAeYb6+FtsvhqpKXjOAj9wQ2TcGT/HTWsq2sfXDUHoO2vNdV7fskkJ/cE7iUP0weZXDUZ3cx7269B62XZqnKPxLMT+4JT+NUc3JXkElqr1TNd8gOaL8WC60XwxTVnpohhU4dxE/uCSp/tbmRUuezbynbDsYLM1UlLx7GV+4JrVY4sSTKv8F8+2PVvKvpMhjPz1C1N13kL/cIlT806Kh99i+y7GiGtkvzwXhuuqL8zIn85Z4QRWERmrtyYLxNaqtQJsB0awM8PTtVUXX2ZCk02I+/3BNK+Zs4UPf05zmKebsuB1p+ClaVtGgon7kn8MxuShhuMN36CCRTDTw9GwItuZMVfbVpNJ+5J6j8ZW8TTbbKo9CWnwQtP76q6PLesfzmnqDyV3V8nNR+4wN4cmqCInzNde4JLH8xEYMbnvwQBJ2VtMCf79wjVP72bBhhbM4ZByR8zXXuCSp/ebtH25pPjgUU/s197gml/E0YoHv8fQCgKo9qpdApA/nPPYE3PDe+4294nKUFVOK8wfznnqDyl7V5mMlwQgMZa4f4Ru4JURRWoeGKwyOlSzuH+07uCTQbE+7XUHHoFSl0ygDfyT1C5S9jtb8xMdrPd3JP4NNeuOQ95vFW2It/gKEvoTvGntzz+fzvP4HlzzMBRYGBQgC7nWuo/HlKHj8PPvYUKn94F5jd5hNg+fPJ3COe8lfQX3L/JyLUhrdAF9o+AAAAAElFTkSuQmCC");

            // Bonemass (Poison)
            RegisterIcon("bonemass", "iVBORw0KGgoAAAANSUhEUgAAAEAAAABACAYAAACqaXHeAAAAAXNSR0IArs4c6QAAAARnQU1BAACxjwv8YQUAAAAJcEhZcwAADsMAAA7DAcdvqGQAAAXcSURBVHhe7Zp9bBN1GMf339K7a7t1L23XDrrt2t6tdO0Y3eYGkwFDJMibvChjC4HxMsjG26KA21BRDEh4CYYXgwQcIyGgImhETIguIMgiKjpjcKWDCmXU4NQNlq3tY35nj8CvTFy79drSb/JJmt7T+93vea7P73l+dzExUUUVVVRRRRWVEIrVxqZTNJWEf//EiGCIYwRDNOLfPxEiGbKEYIhWhEgvWowfj3iJ9KKTmumJdlOVykEwRAuRSZhxm4gVH/1Znxg7l7flu1NK4tsIhvgqho6JxW0jT3RMLJqsZmqiffXtAkCUnzPfQw4hGXIzbh5xIvTEPDTZ2Z8Zu1Y6ngKe4q0Zd7z54Hn8N5EjFH2WOG+sTHEsv5EPOLq58hsoH4hokRr/aUSIj37ZWXN31fU8wFl4OccVb6GuouUx4vIBKnhEjOiSYbHSscyWC30x9SjbyS2PLFGLnyOshSYkNlHW0iZTT6U1F/6LvPqhTi4fsKI8/DxhKRR99N/OrR3iXHzFAo+j4qccj2qC7BrKFxFRKvPRL//G7Fr4ywj4P8w+Y+xBvxExov34+cJKlIFiUfQt61KdFS050B9K9tJ/cflAT8zDzxs2Ihhid0KhxFZ2weyef3k49BdmgSJ8S2Vv9FtHbUnvmPd9NvhD6dcmd/JoaRvBEqfDbmnkol8gsZVeMHnKv80Gf3nuAzb8SmW+4SncpOmY22yGQLGsTw2vUhm1uykT4+1zLphgoEibkXQDFVMhXyrz0R+zh+584VwWDBTTThlccTlhUCqj6CufibPPajLCQDN6VwZXKpMsWY2PGxLiG57id+muGV8Og8HAuCIlREtlb7ubUZromH7GAIPFlM8zPfKxcaFXKvPRH9eg6576hQEGk/GHtT3iLNKKllr8OoSRN/ppcxIdk09lQjDI3TiEK5VDYmlEDQ+VRVrHHKR7Jn3KQrAIiYTIt7vMUoVz4kkGgklIOOB+9A/RrgnH9RBMBHcAH339Erlz/Ic6CDaCOwBl4bhcylbcQLvHHdXCo6g+Ox72tC7hWHNxss/xQBDUAXy7a6hRdow5QsOjqGoqgV/vNsH17ktw8vd6jleap/nY+YugDuCjX/R+umf04Qx4FO/ZquBOrx263H/cd8CxW2t87PxFMAegHRo0OLtS0VHUkA590XB9FZxw1j3ER+3rfOz8RTAHoOIDDZ63S+MaeTAd+qK+eaaPAzb9UO5j5y+COYBiqSI0+PDNqd0F+9OgL4oO0PDmpVI4cbuOY3vLAihu0PnY+UPebo0bXYMgm6Z8AhxWr+rK36eBQHn6oBZevTgbdv68CN76rgzGNrA+Njjmt9U9gpXC3vW/VbssuSNv71AIlA3Nc+Dj9rr77GxZ5GODk7lWye0NCNYWo40P+UTpTcuuIRAojddq4Pit2ofAbXDUM2XtqAgTbHcIJR9qGGnN3qp257yTCoGw48eFD03+gHWFjw2OZARlE/TJEb8Uplcm/5m9IxUCoWS/AfZdqYbjjlo4ZFsNM47k+9g8iK5G8e/WGEO+iF9XUIU2KMU5lC1ri8pj2qaGYBE/SmxH+w+C3f68+NVAXZZwx7hFBcFAszSJ2wgRPPq80BMb0kBatS8l3zNsSoHBRF+n6KXM5FWUgPHrEEwyWiZBb35Jcqk2XZ3CxW5UwmDAbFB44grFdpT50Wu2+HUIKv4xuLRQbNfVK9z6NxQwkOhek3tk4yQ3vbd+CT5+SIhgiEnICRIL1aapSerWvi6HgSDt5aReaQGFIi9M3d8fcUsjS5xHOUFZKuvIWC+HQFAtkP1Nmgj0OKwFORgfLyTlLZMbUcTEFqpNVSHrTKtNhv6gqky4Kx0p/o1rdljiNPqL4eOEvLiOkSVOo0lQ2aQt4Vlpu3J+fKd6eULv0LVJ8CCpqxJdKRWyrsQpUqd4BIXeHW5FT4IF6fQGWt69g+3e25h7Rf4xNKKJo9UFP1fYC3VuaHIomaH6ATmG+8yS1ehYRE46qqiiiiqqENU/xU+x5PqCVsoAAAAASUVORK5CYII=");

            // The Elder (Physical)
            RegisterIcon("elder", "iVBORw0KGgoAAAANSUhEUgAAAEAAAABACAYAAACqaXHeAAAAAXNSR0IArs4c6QAAAARnQU1BAACxjwv8YQUAAAAJcEhZcwAADsMAAA7DAcdvqGQAAAU5SURBVHhe7Zt7bFNVHMdP27W962tbu3Z9rutj6+1aRqeMGcSpgYHgQCOJQjDOKUaJc/hM8PkPOMwijj26EKYsBCdEiSgTVAIhi8+FIMQwY8zYhhenaGJQL0pct5/53fQachOUsfbevr7JJ9k5TXbO/X3v99xzT1pCcsopp5xykkZBQur8hDiF/VmjACEDNCH9wv6sEE1IPU3ISJw1ws8zXuj+XRoN81BBwQRNyHBWRYF3/6DPx46Ew7FahWI0q6KA7t+p0TA/RyKA7HG7f8+aKPDuH/B62Z8iEeB5MFuigO7fodEwE3PnwuUMh0KxmkyPAu/+ux4Py1RVgZDdpaWZHQV0fyWlYc7OqYIr0WQwZGYUePffcZexY+E5cCVO0sHMjAK6v4KimJFQGP6PPqcrs6LAu7/X7Wa/C4XhamjU6zMnCrz731aG4WoZqqAzIwq8+/0uN/tNMAQzYYfDmf5RQPcbKIo5TYfgWrhPl8ZR4N3f5Sxlvw5UwrXwia8iNk+eplFA929XU8zJiiDMhqjNkX5R4N3f6XCxJyqCMFvuTbcooPvL1RRzvJyGRHDU60+fKPDu99qd7Jf+ACSKDqstPaKA7i9Tq5nPfQFINGu0utSOAu/+dquD/dRbAYnmQ7c3dr1cnrpRQPeXqtTMoKccksVWizU1o8C73221s8c85ZBM7snXpl4U0P0lKjVztMwPyeY9lye1osC732G2sYfdPhCDLcUlXBQChKwSzkd08e5/VOoDMcECBAlpEc5HVPHuv1ZsZQ+5vCAmKVEAdL9eqWIGnB4QG8kLwLvfZrKyA24/HAqE4X2nRzQkLwC6v1ipYvY7ymDw1nr4MdoDp5tbANtiIGkBePdbjWZ2n90NQ6vXcgU40fgAYFsMJC0Aur9IqWLetrkBGX7iaZjo7oFji5ZybTGQrAC8+5uLzOxeaykgo5tb4YfuHjgQqubaYiBZAXDzgYPvMNtj/SUuQIaf2cgV4OD8G7m2GEhWAPx+D/fsN1kv7S5xAXLqscfhHBZgwc1cO9m8bnFMxXeC9wvnl3SFCAni4JsKzRd3WVyAHF/3CDBdPXBk2UqunWzaTda/4wUQfyvsJ8SMg7foii70mZ2AfLx4OTBdUTi14SmunWxeNJjYeARqhfMTRdyZv4qaeKPYCUif1Q3j7Z3wfVcU3iwLcH3JZDWlOx9/JVYL5yaKcPEJy2Rnuo22qV6TA5Chh5u5AnzWuI5rJ5MauWKMJmSncF6iqZKQCBcDbcFv2412QN6qrIbR9g442xmF/Qtu4fqSwbM6I3f7S34qRBOyb55cPtZZZJvuMdoB+WBJA4x3RrlC9Nq9XF+iqVMomSAhX0h2+/PinwZN+fpfu4tswHPk7rWwp/qGf9uJZIO2MLXOBGlC2nAteEFv+quj0ArJ5GWDeTIik4/iAiych2TyE2KgCRmslSvGWw2WWHuBFZLBqwUl0zcplAyu/OWEeIXzkFTxKAwvVOQxW/SWqa2GEkgkbQbL9G15KjwJxlu/Xjh+SogmpAGLMF+uGH9Oa7zUprdAInhJa5pcKM9D56XZ989E+GjE1TlEZGea1LoLr+gtMBvW5xv+iMhkePw9jAUWjpeSim+T+9ExvBsepQxsq84MM+HJ/MI/6xTKc3HXD2PEhOOkvPCNESePF3GdTD62Io86v54ysBs1xslN2mK4nOc1xlgzZbi4Spn/S41MMR7P+leSvOklWvGzg23x25j/kcR/0Y8Xjk8X4f9Ke+GbG14cLma4f8DC4N9xajPyonPKKaecckpR/QPTVzoMS1L/iwAAAABJRU5ErkJggg==");

            // Moder (Frost)
            RegisterIcon("moder", "iVBORw0KGgoAAAANSUhEUgAAAEAAAABACAYAAACqaXHeAAAAAXNSR0IArs4c6QAAAARnQU1BAACxjwv8YQUAAAAJcEhZcwAADsMAAA7DAcdvqGQAAAdbSURBVHhe7ZppTFRXFMf9RhG7JuoHl0bFCHXDRrFVRK1Lwa1SFAEViZQIiLjTusRdwLoDVnEDZFFBBTFKqwaLGjAo1igUIQouFAVFNlGYYeY0f/Dq48g4owzlNXm/5GYm753z5t77zj3n3HOnTRsFBQUFBQUFBQUFBQUjQESfBSZeGv39is0J7cxt2vP7H4Lt/LUHVyWkzMGz+T1Z4b7rcJewjOxrxSoN7Sms0vQYN2M7rg+YOW+m99Gz87m8Ln6KSHSw9VuzGN/b9hrmHvhXQc19FVHc7Qf/uO2N783lZYPobL6KKLWayCv2dEW73raW41fvuBNRTrSvpFbrFZN8VZdlTNsWcTb0frkKsh7hieVtew7tP2XLgXunq4hK6qh+UntOmBnE9WTFN3OWpx2tIKrSEEWVE/Vz9k3zjT9fiUGhOQSFPWpjbmfC9QB0hRwmssvoaQkhBc/qSuuIkqqIfty0r1DX5MkGU0ubwf7J6c8zXxLdrCFam56jwpsTA/vabWEi1xF0GGy/GFYiZOfEnKlNf0F0u7ZhQjoMGe/JdWTFtB2HsqxnL43pNMIx9UBJjRZWAGsQA8LbxDLhegJM3qpLt14I+dgKovJXz/jWe2Wu1XS/cIfAsDz4Gq7b6sBxSQcadKNAm1JNBOclrmMpwCdw3deY25lgiQj57BqijJdEW3OKtNtyH9eJ6+77T2ziqq2O3/E/Y0UHpe2Rmuj35w3fx63aUcD1OANmLDgF2YRKIqx9+BH+zCWnL1/jeq3O5IA957D2pesdDc4LA8H3vs4+uVyP87nV2KjwZxq6ryaCBfHBL0+5Xj1hfUgW15MFJj1tumOND/FeccJpW3jxytQbtei0MOWlyenVbb8aYsX1BPDwTlvDS6RLZ2Pm3Tq3sKNlI5cEpJj2GjrnXfqyA53t7+qbBycGZwanNtB90WUuJ+hu77oLzhMWgyUwcV3IEzPLEaN0hc3/BXB6cH6wAFgCwpmZhY2LIXKmvYY5crn/JeLNIpuDT5gcsDv/C3PrT6Qy/ZznphpqKfLBQNPE2kZ4O/ecqFDdECY7j3TcIO7jTeONI+FB4rMw6WKVwWvdwD4YHZ8jZ0MnrAm+bWo+vDO/1xTI4n7NeqiCc4OT84w4WQqniQFgryCiBTLBbnbT93L9poAV2fqtuTI/8UISv9eiYPAiLBk8CeZ2JqOWBtwQ8R1Loq+zz+H21vbLYBFYHtj0IHoYku+LwYvUedGpy8lcpkVAugpzlcZmQyfBzGLoGMRxaVh0C4srF2EPE9He2t6X63H44NG25xare9i7uXHZFqHz8Mk7P3QSsBnC26/REhWriR6ptFSrbcj3Ryxcn6tvTesafM9J7nH6dJuFS3D0M2lzDY2tCb5b2ihLW5h0SeMaHFXGZRu1HYcqEvIKtcRIe1JJLjujKt+SZ83nyFn1wdK617+5+2EVue2LV3E53v9mgVLUjRoiY7UXGj58IrX2bbnmNKOWz4jIiv9AcxpMnoM54XLNaegzH0ez4CYGc92Qkfd6HaKtS8/RugRHv3sJBEeXXSwoemsKbj2tICyPJuQbtV/OX2u02dqc9VDrGhJdxeV4/41KO8thtvOOnS+TdgRprCGpK2p6uwqe1cEJCupeOUErV9/zXJ6D354eGlMi/W1Elo42k5y5bIuAnP1DBw9dJECizBVw/a5qaXJ6jSifoRqEUMn1OLomoesop9Fc1uiEE30UkHkn/30HD0QIFKWyUf6BV78c4xotvWZIKAR8ErbkFJX6nUzvyOVaBDEJ7zN4ngSheIJryB3c98c/kSZDKI5y/aYQk/CfDl6ASUBWyK83iY40WNwW6bAonxmaDgNsmqaGxX3Kr8sKnRshgbmdydhlm/M+ZEMke/RthQXN2hLLma5jnQ/rK4YIeFGkz1SvTEMcoqxAqENhFB7fIXDPk+15j7X6ymECXhYLK6omx80HKgd5LEkxs7Txk7VF9HXxCUBhA6YLMxfhCW8U6xqfgz1/vsf1OJ2+m3IuskxTrwOnKZ6Dcjsix8R1IUX9XedFcr1Wx/+PK+ekiYloIuzh+8hFG//mepxeP3hEQpafKknbmrTsfK7X6ngcOuUt7eSBp+pGhyJoOPLWF97EUTqaiBphj180mgCcQnG9VgexePXlrOdITAZ5+N8KyS/VwOvD+4uO6yt1Cx8g5DGBcJ5wokO8VxbgeBzJlPu+43rT5VYBA8AbxiS8yexKNdLqDUrkXE8A5yn1H+uu5GikmSMyv3cersoBJDB4YwhlxyqR7wc9kB55o3TGdQQDZy2KF3Jwer0dvW5Kj8jxBwquIysQphAFGp3uWNg6SI+86/cPOmqHMHGp3Md9ho2H35A+713/L2h1uo13sd5zp6T6zd9j5qbi+oBZC35bnpKZ4RV7ZrW+vN0zMmnmkuS0FPuV2+prA/ijFawBzvRIUYXabvmm2VxHVhCRRcy12xc8o04VG2O9wqcgewxND8rILnzkxO/LF2OmsMZ8loKCgoKCgoKCgoIC+BfCiRw1r0rX4QAAAABJRU5ErkJggg==");

            // Yagluth (Fire)
            RegisterIcon("yagluth", "iVBORw0KGgoAAAANSUhEUgAAAEAAAABACAYAAACqaXHeAAAAAXNSR0IArs4c6QAAAARnQU1BAACxjwv8YQUAAAAJcEhZcwAADsMAAA7DAcdvqGQAAAbCSURBVHhe7ZtpTFRXFMf/CYlmhsWFRUAUF0RxKcxoEcQ9UmwRFTXWpTF2SaypNdaND1rTVLpoE1OTtqa12i2mtWmTNtrNSgsata0RW/cqKDrAsAmyKCMCpznPeXZ67x0Z0PoG5J/8vsx797x77nn3nru8ATrVqU4ZpVgz4sTfHipZTNhjNWGj+PtDIYsfxlvMyGOsvlguXu/wspqx7bGeuJQ5FKXcCHG+mC/e02E1qisGsNNfJuJa0zxQxiDYtTfBjGnivR1SFjPWJ/gjv3QmGm89Caqbg+bn+6HIasZp7hri/R1KUUBXdnTzMJQ1zAXpVM5C04Iw2JyNECOW6zCymrGYX/ezKXA45oBcsaehMS0YBRYTckeYECGW7RCymLFvSSSK6meDVBSk4tb4AFzk+/htEcu3a8X5Ipmj/8s41N1IB7mDr2sp0hebRRvtWjzxmR8KW91MUEtsGYZyrRFMmC3aaZfSo78/CXW1M0AtUZGG5sXhKORBkdOmaK/diaM/rxds1WkgT7mQ3EHGAz36+xJRd20aqDVwGeeUeb1ot12II8cR5OhXpoLaQmY0yrRGaI/zAz3vZ43B9atPgNpC/hQ0jvZDvtWEnaJ9r5Yz+kdW9IO9fCroXvgoFteci6Zk8TleK+63XOmj4+AoSwHdC4XJaE4PxmUeTNvFgBjnh2BOYesGorQ0GXQ/2Dvq9oDI3Up8nteJo8/99twENJZMAamoeCaQqjIipd/vxtLeKOZu5dVvgR79N6JQXjwZpMKe4kMNR9KpKW8RlcwySdfdcXA06r1+A0WP/pmxaCyaBFJRvSWWqPg5DUdWqnT9bswNho3HAvG5XiE9+q8NRLltIkiFfUF3ar789J0GYKo2DZfuc8f2obczglfOC/Ton0hE4+XxIBX1Wan/cZ7hBimcbpLuVXFhLJr5GV63WtSjvykKFQXjQCrKVkZKzuvUfJok3e+ODf1Qxs+K74kAsR6GSY/+8Xg0XkwCqbh5OF1y3JXChYFSGRU5I+HwqsFQm/WZkLuxH8rzx4BUlKxwH32dum+SpXLueLwHCnh7XayLIdLn/NkWOPISQSocLURfxzY/UCqrIqOPdqZwRKyLIeIV3wvhsF9IAKmwrx4gOeqOqg8SpPIq3o2+nQ0M30DVj7l2x6Du73iQirq9UyVH3XHr9EI6n+Qj2RDJir0zDhi7QOLBb6wfLp57FKTi/MQuUt5vicJlkZIdkRMjnenQ6M0SnpUtDYX9zCiQiqK10ZKDLVG5M0myo2JRCIosZuwS6/TAxLmfX8NtA1F9eiRIRfXuyZKDLVF/KF2yo2J1b5RazcgR6/XAxNvW3AA5w3HrpAUkcirep9Wvv86ZsV0keyIrw41uAF9sTumGghNxIBX5i8Ikxzzl0rMRkj0RwxvAasZXS0Jg//MRkIorq1rf/3W4rGhP5KUw4xsgZ20YynJHgFQUZf677G0thRuGS/ZEVhjdANz/M3uj8thwkIrSdxIkxzyleJNVsidiaAPoGeC9vqg5OhSk4uqu1mcAnaI3rZI9kcWBKDZsc4Q3JLgBPuuP63/EgFTU/CCv/T2lYE2MZE9kkj8uWcx4W6zbA5HeAO/3Re3vQ0AqHLnzJMc85dyiCMmeK9mD0aTtDJmwRKzbA5Hz4CPv9XBU/TYYpKLh1ELJMU85PsFfsufKjkjnuaGR3xXxKnBpEEoODwKpqNk/XXLME7icaEvkxWBtADxt6BY5b0jM6AbboSiQiuKtbcsCF5ZFS7ZcyR6I5jG+2tG5Mf1fF6/E4n2Rf3AASEVuSqDkXEvcPLmQDg3xkWy5sjUMNd6xFHauBXZE4PqB/iAVJR9OkJy8G3/NDpNsiEwP0D6pMyb/u8r53V8OVyg7EqTiwCAfqs3xbDus4FWrVF5kW5iXnRHqX4Bs6YWaX/uCVORE+VDpJ+4nRfXH5tHZpdFSOZF9fdCc7I8Crzsf5NnYRD9c+i4CTVl9QO44FO9PeetiqezzZKrcm0pXtiTQiacipfvckRGECsNTn0o8KeKUlOYP295wNO3vDbrfvBKIKs15o0d+d+Ko6I2wJwxNP4eD7gdf9ELDrAAUav3ehJ1edRokyrURtgfhxk+hoLbybSiaXu6JKk6zfOjSbj6atJowmjMDR2xxAOxfh6Dxx14gT9kVhIZl3VA2xqxNdLSo88pTfI5XS0uPvliuff5uRt40P9hWdUfFx0FwfB8CcoV/e6sHajO6ozLd//arrvd1rxvsWis+teHVGm+duTjmFn5zrGasMfy05/8QD178txjtzXCBT3i523hVXu9UpzrVqYdB/wCRoABh2DldMAAAAABJRU5ErkJggg==");

            // Seeker Queen (Poison + Lightning)
            RegisterIcon("queen", "iVBORw0KGgoAAAANSUhEUgAAAEAAAABACAYAAACqaXHeAAAAAXNSR0IArs4c6QAAAARnQU1BAACxjwv8YQUAAAAJcEhZcwAADsMAAA7DAcdvqGQAAAZpSURBVHhe7Zt9UBR1GMf9z2H3ON5E5V3xlF1u8IWXQdNIVDCV1FJhQCmCNOEQTfEdMUQxXg9BBHxJQ1EJdFAbMxotX5BxNF8yrKmA01UMtdJczeTkaX6bR+fvtyccKncH9535zDh3u8/+nue7373dHezRwyyzzDLLLMNIwrIBFjKZM/55t5GFh8chimFK8c+7hWiGCaIY5lcEzTDh+PddXsh96ykTONvo8EaKYWq7VRQ07rvtL+Jll4+oaT+f+m4VBeS+1eQJ3CDVSUA4f5bzV7eJgsZ91/JN/KD646DBNiqse0RBcP+t8dzAX74BbQacPdj1o6Bx32VPPi/76SjgOG3J6NpRENwPCeZkV74GXdi8G9o1o6Bx33lXLj/gh69AF/2r96lp3y4YBeS+dFIQ537pMLSFQ+G6rhUFjftO27N59wtfQHuwmTW960RBcH/iOM793EFoL/2OlappX2/Tj0Kr+1vS+f5nKkEfHPJSTD8KgvsTxnH9a/ZDR7AOf8d0o6Bx37Eoje9XXQEdwfXIDjXtY6JRENwfP5ZzO/E5iDH47G4YfrGE+BynT/Yq04uCxn2HgrW827d7QYwZDUUwuykfBp0qJb7DsQ6bYlpRENwPHsO5Ht0NYnjVlED877kCoapNxPc4zpWb1bTPMNOIgsb9vhtSeJeqXSDG9LpNrQNAjDy3ldgGp/f6FaYRBeS+ZXAg53KkBMTwOb0N4u8onyHuVi54HNtObItjNWOycUdB437vnGTe+fAOECPyah4xAESEKp/YFsexrEBNextxFAT3g0ZzToe2gRh+1cVE49oEni8k9sGxT000zii0up+xknc6sAXEiFTlQvztHJ3ENilBfrSY2A/HalqI8UVBcH/caM5xfzGIMeLURqJhMd67qgTnSnJ/bRxKlMYVBY37vdKW8Q7lhYDjtK8QYm4oQXErp10EfZdH1MDplbxAiIKFh8c0fD2dLsH9sQGcQ1kBiBFQnQeKW9l6Mbgqn6iDI1wLWDYBX0+nqtX91MV83z35gONYlg8x15GzZJPP4/1rOeBaTtbTxigGgNyXjHmd67NrA4jxRjU69ckG20PIBSVRTxuDD0Djvt3qj/g+JUrAcSvLgdib2aBo6jh4TW0MPgDB/cBRXO/t2SBG8JksKPizAn7+5xrsvPclKJqy9AavqY1BB6Bx32blfN5+aybguOzMhLmNWXBHfQ+QHrc0g+K3LL3B62pj0AEI7o8exdlvTgcxgk9nCA0cuH9CGMDJhxeJ5toDXlcbgw2g1f3l8XyvovUgRrSKbEZf5t7IJOpqY7ABoJsPdHDbzCS1XcFaECOsNgMUNzNfiJk/phN1tTHYANDf9whnQEriI7v8NSDG+FPriYb0BdXA67aSnfQErYHy8IjC1/fKJZHLWWEAS+Ie2OV+DGLI96YSDemLb2UqUVeDTcqix2gNBrkVlshk9ujg0piZd22zk0EXITVpENeY0SHCLn9C1NPGasEcXhgAy/rj6+sUCb8CwWMabTOTQBdOG1dBdH060VxbzOXSoV9xMlFPG+nUSU3okbiHTNYTX1unCF18aLm8ziY18YlN+grQhefOZJit+oRoUheoee/y1UQdHNpnWIMFw3yKr6vTRHl6Dv0vBuH3rNOWwfNwUC6Ht8+ug7gb6c8l9FIauBasJPbHkSqihdPf4G+FKIapoL2HNVinLGqxXrsE2mLI7lXw5vE1EPH9/8OYdSUNJp1cA74VycT2uqBHDucolq0x2OmvkebXQBI29Q+rlEToDCQxEcb1TpBmmAxKLq+znPfB39LkhfAqsVwU20wN8apHF2B8HQaTrUwmpRjmOO3no5ImxqmlSQvglbA8oYUe4c+hK3/PgQPd8XUYVE+jUEuN8OcsE2OfWK5IgJfK0vgWOjAAvQlGp34QfnyjEMUwIWgItK+3ShIX9UiyVAEvhXkxzdRwP+S8Ye779ZHw08iyNZTcs44OnXxXsjgWXgQ6cvp9yssLvf6uRQPGj2eUenqbXCo8qPh4q+jIGTy98EPQByo6/CH1mv91oQbLVqGI4ccxeglPjCxbJTQxdHADFRzYREVM46k5kc3U/NnwDLFRaioy9IHFxKDbaGjCPT7DnDfIk97L1tN3B7lPT2PhP0m0QSlqHP264LVMXujJDTUnPEeg+weGyRX+zbIJ6Lsu2bRZZplllllGqn8BPhVfiPZPJVkAAAAASUVORK5CYII=");

            // Fader (Fire + Spirit)
            RegisterIcon("fader", "iVBORw0KGgoAAAANSUhEUgAAAEAAAABACAYAAACqaXHeAAAAAXNSR0IArs4c6QAAAARnQU1BAACxjwv8YQUAAAAJcEhZcwAADsMAAA7DAcdvqGQAAAdjSURBVHhe7ZtrVFRVFMf71rc+MGi6ellR3Okh3DFFy4UCS5ePBB9YgSlGpalZttIyFlYLRYlKzUemJMv3m0RRMxJjVAQfgBKDBAwMjMMwwwyPYWAQZma39h1uC889l1FT7gzyX+v3Ze45+559zrl7n3PunUce6Ve/+iWVBgS8FEj+9lBJxvpnyBTMSvL3h0K+rDxYxjIViK9C/gl5vc/LV8FsYcYHVy1YFW/gOiGQiSLL9FkNfO2F59DptYd2NFU7LBD15Sd610xg3iTL9kn5svL4wSMD1fnGKnulvQlKW43OyR/F6GQKRoWPBlm+T8nPz+9RdHRh8rfG8s5G4Cls1DpGR0/X4jUf9mU5Wa/PyEfhPxen++kb+e2lt8zQnby6CvvQKeM0MpYp8HnV70mybp+QjJVnTpg/R6dqrwcaZ6tVnUPGBFViOZwtZH2vlk8gMw5HP+Wv49YimwHEwOtcUGSZZNKGVwsXPq9HRWgL2/Tgjo/XrazHTvBh/WeQdrxS/OhvyTpqvdqqA3fkNlQ5x7z31k0Mipg2SXteJxz9UVER2kstWrhTTqgLOocED/f+eMCP/sY/06wXLTVwN2AdVzyQx5N2vUJc3mflmSPfCdeeb9bAvRCzOs7oigdeuD7g8/6m7PTW7KZKuBeOawrsg0YGqGUKJpW079HqGv3cKZ/N059pqID/w/KdG5u4WRDIjCPv47HC5xYbvb0gq/0PcxmQZDeqId9yU/A7jRP6YmfAtAnVGEy9IiAOCvQbgCls5oolhlOmUqBRZWuANkcHnDb/I7hGY82p/VxAxMeKvJ/HCUd/UFCAem95nj2j/gaQZJrLweF0Aqq8zSS4LkbYwjm1+Fh59CzgR392Ulx9ukEFNEqtRs55FHbEX2a1oAyNDTkZNo8/QMHRfzwoQL2j9II9re5vIEk3FIPN0flfB6B07c2CcmIo3n5Ti7GAvK9HiB/96DXL6w/prwONQovuNud5ZZrKBGVpLN7+oysjeOK6wDX6Q9XbSpT2/bWFQKO500b6zklraxKUpbFbc9mJ9/C43SI/+rO+jzft0eUDDaVZTfp9m04aSwR1aEz/9jMjd3o0wu8xsh2SiR/9zcVZ9p3aK0Cjpq2R9Pk2/WM1CurQ+C4nvd2jgqFr1ccURCYuq0+tuQw00vRFpL8Ctdk7BPXEeHHiGA0er5NtkUT8mn/Vhd/aU6rzgMa1ZnrwI/W7oVRQl8ak5QsNuCYg2yKJcMcXsniO/hdNLohh6WwnfaWqtMUoqEsjdutqVzaQ+gCVf831adov1k2VOUBjZ81V0k9RYUeR9Wl8rTzMxQHJN0gY/J4YPazyJ/V5EENp6jn6k0rRXBLYIPnxxtmudCjxYQmuykYvele/tlwJYmjdRH9Sx2qLBTZoDI+ZrvNlmb1km3pNXO5nmYqYbWuavy/LBhrrys9Bp9NB+tijcswagR0aYV/MM8gUjJJsV68Jj62xA+JyjnQmlZ4FGvtqCkj/3KqoSS+wQyN02YfSdgAuR5+fEKxJvHEGxMioVZH+uZWquU5gh0aI1B0gUzBHRi2I1ieUZIIYWYYy0j+30rQ2COzQGLv0A8k7QBka95HxG9VpECPXrCH9c6sqq1lgh8aYpe9L3AEsUzEp6fOG+OJTIEZRUy3pn1tVWs0COzSCl8ZK1wF8Bnhr2yrLV0UnQAy11UT651bXG3UCOzTY2MhayQ5H8EACO2D2gfWtX1zPADEabrWS/rnVlYYagR0aT4aOrJKxzHqybb0ivgMiU1e3fH7tGIhxp3uA7krX/S2wQ7I496AD7y9j/eeTbesVdW2BKyYkL21cUngUxNBYzaR/bpWg+kNgh2TmziT+vaF03xXhLnDYoui6j/PTQIw8091lgTqbRWCDRtCSGAyAKkmPyPFA4oWpYdoFVw+DGBvLzpM+9qjDNdcENkjm5+53Dn5DUSnZ888Ld2K+I15Rz7tyEMRYlH8E9DYL6SdVzR02rjxpg2TizyssHrEV5vcCEbuTWt+/fADESCz5EzocdtJfgQ5UFwjq0nh+ahh+UidN/u+uru/+lM9NDdXOzdsHPfF10e/Qar9F+sypqcMG+zT5gjo0Jm1P8Kx3hPwXIGEb4yyzc/dAT8Re2g/bKi7COaMaSprrIKuuDDaXned+J8vSmHVuh/Op8W9oPO79IK7GBocMr5p5NsURfXEXPChGxM8zSZ76aOIWRQpGNSQiRDsja6vj7ZwdcL8Zlbio0bXwkTjyi4k7HO3qhKlntjgiL6TC/WDy0R86no0cd5NzXsGketTbIFJ8JzwTPlYbtiuhbdq5X+FemZK52TFi5YJGTLPc98Pe8tGkj0IehJkBR+zF2Aj9xJPr7eHKFLhTxqcld7yyZJZx4OssLnS4UcedJ3kfjxZGaPwrDM4GdOLp8LHaoV/FmkIOrG6fnL0VuoO/jdqwrIVd8UHDMzPCXFO961n3uGB3t8K3Nrhbw6Ozbo6JgzNHIV8m+dueByEMXvi3GJwZtxHIROFj41F5vV/96le/Hgb9CzV2SV78vvFEAAAAAElFTkSuQmCC");
        }

        // ---------------------------------------------------------------------
        // CONFIGURATION AND BINDING
        // ---------------------------------------------------------------------
        public static bool IsActive => FinalMod.FinalModulesConfig.EnableWeaponAttributes == null || FinalMod.FinalModulesConfig.EnableWeaponAttributes.Value;

        /// <summary>
        /// Creates four admin-only entries in section "02. Weapon Attributes", then lets the soul
        /// extraction and sacred idol systems bind their own entries into the same file. Run it
        /// before damage is computed, so that the two V2 entries are not null.
        /// </summary>
        public static void BindConfigs(ConfigFile config)
        {
            // Marks the entries for the configuration manager as admin-controlled. All four
            // descriptions below share this one attributes instance.
            ConfigurationManagerAttributes admin = new ConfigurationManagerAttributes { IsAdminOnly = true };

            // Default 7 means 7% of raw combat damage per enchant level.
            // GetEnchantDamagePerAttribute floors the value at 0.5 and divides it by 100, so a
            // setting of 0 still gives 0.5% per level.
            BaseDamagePercentPerLevelV2 = config.Bind("02. Weapon Attributes", "BaseDamagePercentPerLevelV2", 7f,
                new ConfigDescription("Base enchantment bonus per level (Levels 1..5) as % of weapon combat damage before weapon-archetype scaling (default 7% per level => 7%..35% on standard 1H weapons).", null, admin));

            // Applies to each element only when a soul has more than one attribute, and is read
            // back clamped to 0.25..1.50. With the default, each of a two-element soul's elements
            // gets 0.65 of what a single-element soul would give.
            DualAttributeFactorPerElementV2 = config.Bind("02. Weapon Attributes", "DualAttributeFactorPerElementV2", 0.65f,
                new ConfigDescription("Multiplier applied to each element on dual-attribute late-game Boss Souls (The Queen, Fader). 0.65 = 65% per element (130% combined total vs 100% single-element Boss Souls).", null, admin));

            // Bound with the same admin-only flag as the other entries; the damage formula in this
            // class reads only the V2 entries.
            BaseAttributeDamage = config.Bind("02. Weapon Attributes", "BaseAttributeDamage", 10f,
                new ConfigDescription("[Legacy] Unused in v1.0.6+ dynamic weapon-archetype balance.", null, admin));

            DualAttributeSplit = config.Bind("02. Weapon Attributes", "DualAttributeSplit", false,
                new ConfigDescription("[Legacy] Replaced by DualAttributeFactorPerElementV2 in v1.0.6+.", null, admin));

            // The sub-system configs are bound after this module's entries, into the same
            // ConfigFile.
            SoulExtractionSystem.BindConfigs(config);
            SacredIdolsSystem.BindConfigs(config);
        }

        /// <summary>
        /// Does nothing while s_initialized is set. It registers, in order, localization, the
        /// icons, the PrefabManager subscription and then the two sub-systems, so the sub-systems
        /// start with icons and strings already present.
        /// </summary>
        public static void Init(BepInEx.Logging.ManualLogSource logger)
        {
            if (s_initialized) return;

            WeaponAttributesLocalization.RegisterAll();
            LoadEmbeddedIcons();

            // Subscribing to the event, and not registering now, puts off creating the table until
            // Jotunn reports that prefabs are registered. Shutdown removes the same method group.
            Jotunn.Managers.PrefabManager.OnPrefabsRegistered += CustomEnchantingTable.RegisterCustomTable;

            SoulExtractionSystem.Init();
            SacredIdolsSystem.Init();

            // The flag is set last, so an exception in any step above leaves it false, and the
            // next Init call repeats every step from the start.
            s_initialized = true;
            // The null-conditional call lets Init run with no logger passed.
            logger?.LogInfo("[PathOfTheFallen] WeaponAttributes module initialized.");
        }

        /// <summary>
        /// Reverses Init's subscription and stops both sub-systems. Removing a handler that was
        /// never added leaves the event unchanged. BossSprites is not cleared, so the sprites stay
        /// until the next Init overwrites them.
        /// </summary>
        public static void Shutdown()
        {
            Jotunn.Managers.PrefabManager.OnPrefabsRegistered -= CustomEnchantingTable.RegisterCustomTable;
            SoulExtractionSystem.Shutdown();
            SacredIdolsSystem.Shutdown();
            s_initialized = false;
        }

        // =============================================================
        // NATIVE ELIGIBILITY & PREFAB ID LOGIC (Path of the Fallen!)
        // =============================================================

        public static string GetWeaponPrefabName(ItemDrop.ItemData item)
        {
            // Returns an empty string, not null, for a null item, so callers can call StartsWith
            // or compare the result without a null check.
            if (item == null) return "";
            // The drop prefab name takes precedence whenever it is present and not empty; the
            // shared-name table below is used only when it is missing.
            if (item.m_dropPrefab != null && !string.IsNullOrEmpty(item.m_dropPrefab.name))
            {
                string pName = item.m_dropPrefab.name;
                // Instantiated objects carry Unity's "(Clone)" suffix, which is cut off together
                // with any spaces before it. For example "AxeBronze (Clone)" becomes "AxeBronze".
                int cloneIndex = pName.IndexOf("(Clone)", StringComparison.OrdinalIgnoreCase);
                if (cloneIndex >= 0) return pName.Substring(0, cloneIndex).Trim();
                return pName;
            }

            // With no usable drop prefab, the shared localization token is mapped by hand to the
            // prefab name that the eligibility and archetype checks compare against. Only the
            // tokens listed in the switch are recognised.
            if (item.m_shared != null && !string.IsNullOrEmpty(item.m_shared.m_name))
            {
                string rawName = item.m_shared.m_name;
                switch (rawName)
                {
                    case "$item_staff_shield": return "StaffShield";
                    case "$item_staff_blackforest": return "StaffBlackForest";
                    case "$item_staff_plains": return "StaffPlains";
                    case "$item_staff_meadows": return "StaffMeadows";
                    case "$item_staff_swamp": return "StaffSwamp";
                    case "$item_staff_mountain": return "StaffMountain";
                    case "$item_staff_skeleton": return "StaffSkeleton";
                    case "$item_staff_redtroll": return "StaffRedTroll";
                    case "$item_staff_greenroots": return "StaffGreenRoots";
                    case "$item_staff_iceshards": return "StaffIceShards";
                    case "$item_staff_lightning": return "StaffLightning";
                    case "$item_staff_clusterbomb": return "StaffClusterbomb";
                    case "$item_staff_fireball": return "StaffFireball";
                    case "$item_axedual_swamp": return "AxeDualSwamp";
                    case "$item_axedual_plains": return "AxeDualPlains";
                    case "$item_knife_butcher": return "KnifeButcher";
                    case "$item_torch": return "Torch";
                    case "$item_torch_mist": return "TorchMist";
                    case "$item_scythe": return "Scythe";
                    default:
                        // Any token that starts with $item_axe_berzerkr maps to AxeBerzerkr,
                        // whatever follows it, so every variant gets the berserker axe factor.
                        if (rawName.StartsWith("$item_axe_berzerkr", StringComparison.OrdinalIgnoreCase)) return "AxeBerzerkr";
                        break;
                }
            }
            // Unmapped tokens, and items with neither a drop prefab nor a shared name, give an
            // empty string. That string matches none of the exact-name checks in IsWeapon or
            // GetWeaponArchetypeFactor, so those items are judged only by item type, skill and
            // damage.
            return "";
        }

        /// <summary>
        /// True for the two staves whose enchantment goes onto summoned minions. ApplyEnchantDamage
        /// returns early for these, so their bonus reaches combat only through the ZDO values that
        /// TryImbueSummonedCharacter writes.
        /// </summary>
        public static bool IsPureSummonStaff(ItemDrop.ItemData item)
        {
            string pName = GetWeaponPrefabName(item);
            return string.Equals(pName, "StaffSkeleton", StringComparison.OrdinalIgnoreCase) ||
                   string.Equals(pName, "StaffRedTroll", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// StaffGreenRoots counts as hybrid. ApplyEnchantDamage does not skip it, so its own hits
        /// receive the bonus, and IsWeapon accepts it before the damage test, as it does the pure
        /// summon staves.
        /// </summary>
        public static bool IsHybridSummonStaff(ItemDrop.ItemData item)
        {
            string pName = GetWeaponPrefabName(item);
            return string.Equals(pName, "StaffGreenRoots", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Sums the combat damage types at a given quality. A quality of 0 or less means the item's
        /// own m_quality, floored at 1, and GetEnchantDamagePerAttribute passes -1 through from the
        /// ApplyEnchantDamage overload to get that.
        /// </summary>
        public static float GetRawCombatDamage(ItemDrop.ItemData item, int qualityLevel)
        {
            // A null item or missing shared data counts as 0 damage, which makes IsWeapon reject
            // the item and the percentage path return 0.
            if (item == null || item.m_shared == null) return 0f;
            int effectiveQuality = qualityLevel > 0 ? qualityLevel : Mathf.Max(1, item.m_quality);
            HitData.DamageTypes total = item.m_shared.m_damages;
            if (effectiveQuality > 1)
            {
                // Adds m_damagesPerLevel scaled by the number of quality steps above 1. At quality
                // 1 no per-level damage is added.
                total.Add(item.m_shared.m_damagesPerLevel, effectiveQuality - 1);
            }
            // Only the nine combat types are summed; chop and pickaxe damage are left out, so tool
            // damage does not count. For example 20 slash plus 5 fire gives 25. The result is
            // clamped at 0.
            return Mathf.Max(0f, total.m_damage + total.m_blunt + total.m_slash + total.m_pierce + total.m_fire + total.m_frost + total.m_lightning + total.m_poison + total.m_spirit);
        }

        /// <summary>
        /// Decides whether an item can be enchanted. The item must have a weapon item type, not
        /// stack, not be tamed-only, not use the pickaxe skill, and not be on the excluded prefab
        /// list. It must also be a summon staff or deal more than 0.1 combat damage at quality 1.
        /// </summary>
        public static bool IsWeapon(ItemDrop.ItemData item)
        {
            if (item == null || item.m_shared == null) return false;

            // Shields, tools, ammo and every other item type fail here, whatever damage they deal.
            bool isWeaponType = item.m_shared.m_itemType == ItemDrop.ItemData.ItemType.OneHandedWeapon ||
                                item.m_shared.m_itemType == ItemDrop.ItemData.ItemType.TwoHandedWeapon ||
                                item.m_shared.m_itemType == ItemDrop.ItemData.ItemType.Bow ||
                                item.m_shared.m_itemType == ItemDrop.ItemData.ItemType.TwoHandedWeaponLeft;

            if (!isWeaponType) return false;

            // Eligibility guard: stackables, tamed-only items and pickaxes are excluded from enchantment.
            if (item.m_shared.m_maxStackSize > 1) return false;
            if (item.m_shared.m_tamedOnly) return false;
            if (item.m_shared.m_skillType == Skills.SkillType.Pickaxes) return false;

            // The prefab name comes from GetWeaponPrefabName. An item known only by a token
            // missing from its table gives "", skips this exclusion list and falls through to the
            // damage test.
            string pName = GetWeaponPrefabName(item);
            if (string.Equals(pName, "StaffShield", StringComparison.OrdinalIgnoreCase) ||
                string.Equals(pName, "StaffBlackForest", StringComparison.OrdinalIgnoreCase) ||
                string.Equals(pName, "StaffPlains", StringComparison.OrdinalIgnoreCase) ||
                string.Equals(pName, "Torch", StringComparison.OrdinalIgnoreCase) ||
                string.Equals(pName, "TorchMist", StringComparison.OrdinalIgnoreCase) ||
                string.Equals(pName, "Lantern", StringComparison.OrdinalIgnoreCase) ||
                string.Equals(pName, "Scythe", StringComparison.OrdinalIgnoreCase) ||
                string.Equals(pName, "KnifeButcher", StringComparison.OrdinalIgnoreCase) ||
                pName.StartsWith("Tankard", StringComparison.OrdinalIgnoreCase) ||
                string.Equals(pName, "Sparkler", StringComparison.OrdinalIgnoreCase) ||
                string.Equals(pName, "DvergrKey", StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }

            // Summon staves are accepted before the damage test, so their eligibility does not
            // depend on their hit damage.
            if (IsPureSummonStaff(item) || IsHybridSummonStaff(item)) return true;
            // Passing quality 1 keeps eligibility the same across upgrades, and the 0.1 threshold
            // rejects items whose combat damage is zero.
            return GetRawCombatDamage(item, 1) > 0.1f;
        }

        // =============================================================
        // BOSS SOUL MAPPING & FUZZY MATCHING HELPERS
        // =============================================================
        public static string GetBossKeyFromItem(ItemDrop.ItemData item)
        {
            // Gives a boss key such as "queen" for a boss trophy item, and null for a null item or
            // one that matches no trophy in BossNameMap.
            if (item == null) return null;
            // The fast path looks up the drop prefab name, ignoring case. A name still carrying
            // "(Clone)" misses here and falls to the scan below.
            if (item.m_dropPrefab != null && BossNameMap.TryGetValue(item.m_dropPrefab.name, out var k)) return k;
            if (item.m_shared != null && !string.IsNullOrEmpty(item.m_shared.m_name))
            {
                // The scan compares the item's shared name token with each trophy prefab's through
                // IsItemMatch, and the first match wins. Unless the drop prefab name itself
                // matched, this needs ObjectDB to be loaded.
                foreach (var kvp in BossNameMap)
                {
                    if (IsItemMatch(item, kvp.Key)) return kvp.Value;
                }
            }
            return null;
        }

        /// <summary>
        /// Uses the same two-step lookup as GetBossKeyFromItem but returns the trophy's attribute
        /// array from BossEnchantMap. The array returned is the table's own instance, so changing
        /// its contents changes the mapping for every later caller.
        /// </summary>
        public static string[] GetBossAttributesFromItem(ItemDrop.ItemData item)
        {
            if (item == null) return null;
            if (item.m_dropPrefab != null && BossEnchantMap.TryGetValue(item.m_dropPrefab.name, out var a)) return a;
            if (item.m_shared != null && !string.IsNullOrEmpty(item.m_shared.m_name))
            {
                foreach (var kvp in BossEnchantMap)
                {
                    if (IsItemMatch(item, kvp.Key)) return kvp.Value;
                }
            }
            return null;
        }

        /// <summary>
        /// Matches on the exact drop prefab name first. It then compares the item's shared name
        /// token with the token of the named prefab in ObjectDB, which covers items with no drop
        /// prefab or a cloned prefab name.
        /// </summary>
        public static bool IsItemMatch(ItemDrop.ItemData item, string prefabName)
        {
            if (item == null || string.IsNullOrEmpty(prefabName)) return false;
            if (item.m_dropPrefab != null && string.Equals(item.m_dropPrefab.name, prefabName, StringComparison.OrdinalIgnoreCase)) return true;
            // Without ObjectDB only the direct name test above can succeed, so early callers see
            // fewer matches.
            if (ObjectDB.instance != null)
            {
                GameObject prefab = ObjectDB.instance.GetItemPrefab(prefabName);
                if (prefab != null)
                {
                    ItemDrop drop = prefab.GetComponent<ItemDrop>();
                    // Both items must have shared data, and the tokens are compared ignoring case.
                    if (drop != null && drop.m_itemData != null && drop.m_itemData.m_shared != null &&
                        item.m_shared != null && string.Equals(item.m_shared.m_name, drop.m_itemData.m_shared.m_name, StringComparison.OrdinalIgnoreCase))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Sums stack sizes, not slots, across every matching item; two stacks of 3 and 4 give 7. A
        /// null inventory or empty name gives 0.
        /// </summary>
        public static int CountInventoryItem(Inventory inv, string prefabName)
        {
            if (inv == null || string.IsNullOrEmpty(prefabName)) return 0;
            int count = 0;
            var allItems = inv.GetAllItems();
            for (int i = 0; i < allItems.Count; i++)
            {
                ItemDrop.ItemData item = allItems[i];
                if (item != null && IsItemMatch(item, prefabName))
                {
                    count += item.m_stack;
                }
            }
            return count;
        }

        /// <summary>
        /// Returns the first matching item in GetAllItems order, or null; the stack it returns may
        /// hold fewer than the total count.
        /// </summary>
        public static ItemDrop.ItemData FindInventoryItem(Inventory inv, string prefabName)
        {
            if (inv == null || string.IsNullOrEmpty(prefabName)) return null;
            var allItems = inv.GetAllItems();
            for (int i = 0; i < allItems.Count; i++)
            {
                ItemDrop.ItemData item = allItems[i];
                if (item != null && IsItemMatch(item, prefabName)) return item;
            }
            return null;
        }

        /// <summary>
        /// Removes up to amount items across matching stacks and returns how many were taken. That
        /// is less than amount when too few are held: asking for 10 from stacks of 3 and 4 removes
        /// both and returns 7.
        /// </summary>
        public static int RemoveInventoryItem(Inventory inv, string prefabName, int amount)
        {
            // An amount of 0 or less removes nothing and returns 0.
            if (inv == null || string.IsNullOrEmpty(prefabName) || amount <= 0) return 0;
            int remaining = amount;
            var allItems = inv.GetAllItems();
            // Walks from the end of the list and stops early once nothing remains to remove.
            for (int i = allItems.Count - 1; i >= 0 && remaining > 0; i--)
            {
                // Re-checks the index against the current Count on each step, so the loop still
                // works if RemoveItem takes an emptied stack out of the list it is walking.
                if (i < allItems.Count)
                {
                    ItemDrop.ItemData item = allItems[i];
                    if (item != null && IsItemMatch(item, prefabName))
                    {
                        // Takes the smaller of this stack's size and the amount still needed, so
                        // no single stack is asked for more than it holds.
                        int take = Mathf.Min(item.m_stack, remaining);
                        inv.RemoveItem(item, take);
                        remaining -= take;
                    }
                }
            }
            // The returned count is the sum of the per-stack amounts requested, not a fresh count
            // of the inventory.
            return amount - remaining;
        }

        // =============================================================
        // ENCHANTMENT RETRIEVAL & DMG MODIFICATION HELPERS
        // =============================================================
        public static string GetAttributeEnchantString(ItemDrop.ItemData item)
        {
            // The raw comma-joined attribute string, or null when the item has no custom data or
            // no enchantment.
            if (item == null || item.m_customData == null) return null;
            if (item.m_customData.TryGetValue(CUSTOM_DATA_KEY, out string val)) return val;
            return null;
        }

        /// <summary>
        /// The boss key as stored by SetAttributeEnchant, or null if the enchantment was written
        /// without one.
        /// </summary>
        public static string GetEnchantBossKey(ItemDrop.ItemData item)
        {
            if (item == null || item.m_customData == null) return null;
            if (item.m_customData.TryGetValue(CUSTOM_DATA_BOSS_KEY, out string val)) return val;
            return null;
        }

        /// <summary>
        /// Returns the stored level clamped to 1..5. If the level key is missing or cannot be
        /// parsed, the result is 1 when an attribute string exists and 0 when it does not, so 0
        /// always means not enchanted.
        /// </summary>
        public static int GetEnchantLevel(ItemDrop.ItemData item)
        {
            if (item == null || item.m_customData == null) return 0;
            if (item.m_customData.TryGetValue(CUSTOM_DATA_LEVEL_KEY, out string valStr))
            {
                // A stored "7" reads as 5 and "0" as 1, so any level that parses counts as
                // enchanted.
                if (int.TryParse(valStr, out int l)) return Mathf.Clamp(l, 1, 5);
            }
            // An attribute string with no readable level key counts as level 1.
            string atk = GetAttributeEnchantString(item);
            return string.IsNullOrEmpty(atk) ? 0 : 1;
        }

        /// <summary>
        /// Gives the mob trophies needed per target level: 1, 5, 10, 15 and 20 for levels 1 to 5.
        /// Any other value, including 0 or 6, asks for 1.
        /// </summary>
        public static int GetMobTrophyCountForLevel(int targetLevel)
        {
            switch (targetLevel)
            {
                case 1: return 1;
                case 2: return 5;
                case 3: return 10;
                case 4: return 15;
                case 5: return 20;
                default: return 1;
            }
        }

        /// <summary>
        /// The mob trophy tied to a boss key, case-insensitive, or null for an empty or unknown
        /// key; HasEnchantMaterialsInInventory then counts 0 mob trophies.
        /// </summary>
        public static string GetMobTrophyPrefab(string bossKey)
        {
            if (string.IsNullOrEmpty(bossKey)) return null;
            if (BossMobTrophyMap.TryGetValue(bossKey, out string prefab)) return prefab;
            return null;
        }

        /// <summary>
        /// A boss counts as unlocked if any one check passes: its defeated global key is set, the
        /// inventory holds its trophy, the player's trophy set contains it, or the trophy's name
        /// token is a known material for the player. bossPrefab is the trophy prefab name used by
        /// the player checks.
        /// </summary>
        public static bool IsBossUnlockedForEnchanting(Player player, Inventory inv, string bossKey, string bossPrefab)
        {
            // An empty key unlocks nothing, even when the trophy checks would pass.
            if (string.IsNullOrEmpty(bossKey)) return false;

            // 1. Check Global Key (server-side world progression / defeated boss)
            if (ZoneSystem.instance != null && BossDefeatedGlobalKeyMap.TryGetValue(bossKey, out string gKey))
            {
                // This world-progression check does not depend on the player, so it can unlock a
                // boss even when player is null.
                if (!string.IsNullOrEmpty(gKey) && ZoneSystem.instance.GetGlobalKey(gKey)) return true;
            }

            // 2. Local Player Checks (Inventory or Player Trophies or Known Material)
            if (player != null)
            {
                // Holding one trophy in the given inventory is enough; the inventory need not be
                // the player's own.
                if (inv != null && !string.IsNullOrEmpty(bossPrefab) && CountInventoryItem(inv, bossPrefab) >= 1) return true;

                if (!string.IsNullOrEmpty(bossPrefab))
                {
                    // Reads the private m_trophies field directly when reflection found it. The
                    // as-cast gives null if the field is not a HashSet<string>; then this check
                    // fails and the public GetTrophies path is not tried.
                    if (s_playerTrophiesField != null)
                    {
                        HashSet<string> trophies = s_playerTrophiesField.GetValue(player) as HashSet<string>;
                        if (trophies != null && trophies.Contains(bossPrefab)) return true;
                    }
                    else
                    {
                        // Used only when the field itself was not found when the class was loaded.
                        List<string> allTrophies = player.GetTrophies();
                        if (allTrophies != null && allTrophies.Contains(bossPrefab)) return true;
                    }

                    // The known-material check matches on the trophy's shared name token, so the
                    // player need not hold the trophy now for this check to pass.
                    if (ObjectDB.instance != null)
                    {
                        GameObject soulPrefab = ObjectDB.instance.GetItemPrefab(bossPrefab);
                        ItemDrop soulDrop = soulPrefab != null ? soulPrefab.GetComponent<ItemDrop>() : null;
                        if (soulDrop != null && soulDrop.m_itemData != null && soulDrop.m_itemData.m_shared != null &&
                            !string.IsNullOrEmpty(soulDrop.m_itemData.m_shared.m_name) && player.IsKnownMaterial(soulDrop.m_itemData.m_shared.m_name))
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Only checks whether the materials are present and removes nothing. Level 1 needs one
        /// boss trophy and one mob trophy; higher levels need the mob trophy count from
        /// GetMobTrophyCountForLevel and no boss trophy.
        /// </summary>
        public static bool HasEnchantMaterialsInInventory(Inventory inv, string bossKey, string bossPrefab, int targetLevel)
        {
            if (inv == null || string.IsNullOrEmpty(bossKey)) return false;

            // Mob trophy gathering: elder also accepts TrophyFrostTroll alongside its mob trophy.
            string requiredMobTrophy = GetMobTrophyPrefab(bossKey);
            int mobCount = !string.IsNullOrEmpty(requiredMobTrophy)
                ? CountInventoryItem(inv, requiredMobTrophy)
                : 0;

            // For elder, frost troll trophies add to the same count: 3 TrophyForestTroll and 2
            // TrophyFrostTroll make 5, enough for level 2.
            if (string.Equals(bossKey, "elder", StringComparison.OrdinalIgnoreCase))
            {
                mobCount += CountInventoryItem(inv, "TrophyFrostTroll");
            }

            // Target levels of 0 or below take this level 1 branch.
            if (targetLevel <= 1)
            {
                // Level 1 also needs the boss trophy itself, so an empty bossPrefab always fails
                // here.
                if (string.IsNullOrEmpty(bossPrefab) || CountInventoryItem(inv, bossPrefab) < 1)
                {
                    return false;
                }
                return mobCount >= 1;
            }
            else
            {
                // Level 2 needs 5 and level 5 needs 20; a target above 5 needs only 1, from the
                // default case.
                int requiredCount = GetMobTrophyCountForLevel(targetLevel);
                return mobCount >= requiredCount;
            }
        }

        /// <summary>
        /// Writes the enchantment into m_customData, creating the dictionary if it is null. Nothing
        /// is written when attrs is null or empty, so an existing enchantment is left as it was.
        /// </summary>
        public static void SetAttributeEnchant(ItemDrop.ItemData item, string bossKey, string[] attrs, int level)
        {
            if (item == null || attrs == null || attrs.Length == 0) return;
            if (item.m_customData == null) item.m_customData = new Dictionary<string, string>();

            // The attributes are joined with commas and no spaces, which matches the Split on ','
            // in ApplyEnchantDamage and TryImbueSummonedCharacter.
            string joined = string.Join(",", attrs);
            item.m_customData[CUSTOM_DATA_KEY] = joined;

            // An empty bossKey leaves any earlier boss key in place instead of removing it, so the
            // stored key can come from an earlier enchantment.
            if (!string.IsNullOrEmpty(bossKey)) item.m_customData[CUSTOM_DATA_BOSS_KEY] = bossKey;

            // The level is stored as a string clamped to 1..5; a level of 0 is stored as "1" and 9
            // as "5".
            item.m_customData[CUSTOM_DATA_LEVEL_KEY] = Mathf.Clamp(level, 1, 5).ToString();
        }

        // ---------------------------------------------------------------------
        // NATIVE EXPLICIT WEAPON-TYPE & SKILL ARCHETYPE MULTIPLIER
        // ---------------------------------------------------------------------
        public static float GetWeaponArchetypeFactor(ItemDrop.ItemData item, out float fixedPerLevelBase, out float minEffectiveBaseDamage)
        {
            fixedPerLevelBase = 0f;
            minEffectiveBaseDamage = 0f;
            // Returns the factor by which the percentage bonus is multiplied. Through the out
            // parameters it may also give a flat per-level bonus, which replaces the percentage
            // formula, or a minimum base damage for that formula; 0 means not used. Checks run in
            // order and the first match wins, so a named staff is never reached by the skill
            // rules. A null item gives 1.0 with both outs at 0.
            if (item == null || item.m_shared == null) return 1.0f;

            string prefab = GetWeaponPrefabName(item);

            // 1. EXPLICIT FIXED FLAT BONUS (Summon Staves)
            if (string.Equals(prefab, "StaffSkeleton", StringComparison.OrdinalIgnoreCase))
            {
                fixedPerLevelBase = 5.0f; // Lvl 1=5, Lvl 2=10, Lvl 3=15, Lvl 4=20, Lvl 5=25
                return 1.0f;
            }
            if (string.Equals(prefab, "StaffRedTroll", StringComparison.OrdinalIgnoreCase))
            {
                fixedPerLevelBase = 9.0f; // Lvl 1=9, Lvl 2=18, Lvl 3=27, Lvl 4=36, Lvl 5=45
                return 1.0f;
            }
            if (string.Equals(prefab, "StaffGreenRoots", StringComparison.OrdinalIgnoreCase))
            {
                fixedPerLevelBase = 4.0f; // Lvl 1=4, Lvl 2=8, Lvl 3=12, Lvl 4=16, Lvl 5=20
                return 1.0f;
            }

            // 2. EXPLICIT TIER OVERRIDES
            if (string.Equals(prefab, "StaffMountain", StringComparison.OrdinalIgnoreCase))
            {
                // StaffMountain uses at least 220 as its base damage and a 1.05 factor. At level 2
                // with the default 7%, the bonus is 220 * 0.07 * 1.05 * 2 = 32.34, which rounds to
                // 32.
                minEffectiveBaseDamage = 220.0f;
                return 1.05f;
            }
            if (string.Equals(prefab, "StaffSwamp", StringComparison.OrdinalIgnoreCase))
            {
                fixedPerLevelBase = 2.5f; // Lvl 1=2.5, Lvl 2=5, Lvl 3=7.5, Lvl 4=10, Lvl 5=12.5
                return 1.0f;
            }
            if (string.Equals(prefab, "StaffMeadows", StringComparison.OrdinalIgnoreCase))
            {
                // Returning 1.0 here means StaffMeadows returns before any skill threshold below
                // can apply.
                return 1.0f;
            }

            // 3. EXPLICIT CUSTOM STAFF DEBUFFS
            if (string.Equals(prefab, "StaffLightning", StringComparison.OrdinalIgnoreCase)) return 0.80f;
            if (string.Equals(prefab, "StaffIceShards", StringComparison.OrdinalIgnoreCase)) return 0.80f;
            // Factors below 1 shrink the percentage bonus: at 0.75, StaffClusterbomb turns what
            // would be a 10-point bonus into 7.5.
            if (string.Equals(prefab, "StaffClusterbomb", StringComparison.OrdinalIgnoreCase)) return 0.75f;
            if (string.Equals(prefab, "StaffFireball", StringComparison.OrdinalIgnoreCase)) return 0.85f;

            // Prefix matching catches every name that starts with these strings, including the
            // AxeBerzerkr name mapped from tokens.
            if (prefab.StartsWith("AxeBerzerkr", StringComparison.OrdinalIgnoreCase) ||
                prefab.StartsWith("AxeDual", StringComparison.OrdinalIgnoreCase) ||
                prefab.StartsWith("AxeEarly", StringComparison.OrdinalIgnoreCase))
            {
                return 0.80f;
            }

            // 4. SKILL ARCHETYPE THRESHOLDS
            Skills.SkillType skillType = item.m_shared.m_skillType;
            // TwoHandedWeaponLeft counts as two-handed for the sword, axe and club factors below.
            bool isTwoHanded = (item.m_shared.m_itemType == ItemDrop.ItemData.ItemType.TwoHandedWeapon || item.m_shared.m_itemType == ItemDrop.ItemData.ItemType.TwoHandedWeaponLeft);

            // Knives / Unarmed
            if (skillType == Skills.SkillType.Knives || skillType == Skills.SkillType.Unarmed) return 0.75f;

            // Crossbows
            if (skillType == Skills.SkillType.Crossbows) return 1.35f;

            // Bows
            if (skillType == Skills.SkillType.Bows) return 1.35f;

            // Polearms
            if (skillType == Skills.SkillType.Polearms) return 0.95f;

            // Two-handed swords and axes
            if (isTwoHanded)
            {
                // One-handed swords and axes fall through to 1.0 at the end.
                if (skillType == Skills.SkillType.Swords || skillType == Skills.SkillType.Axes) return 1.25f;
            }

            // Two-handed clubs
            if (isTwoHanded && skillType == Skills.SkillType.Clubs) return 1.20f;

            // Elemental / Blood magic
            if (skillType == Skills.SkillType.ElementalMagic || skillType == Skills.SkillType.BloodMagic) return 0.90f;

            // The default for anything unmatched, such as one-handed swords, axes, clubs and
            // spears.
            return 1.0f;
        }

        /// <summary>
        /// Gives the bonus that each listed attribute receives, all getting the same amount. The
        /// result is 0 for null or empty input, or on the percentage path when the base damage is
        /// 0.1 or less; callers treat 0 as no bonus.
        /// </summary>
        public static float GetEnchantDamagePerAttribute(ItemDrop.ItemData item, string[] attrs, int level, int qualityLevel)
        {
            if (item == null || item.m_shared == null || attrs == null || attrs.Length == 0) return 0f;

            int cappedLevel = Mathf.Clamp(level, 1, 5);
            // Turns the configured percentage, floored at 0.5, into a fraction; 0.07 is used when
            // the entry is not bound.
            float basePct = BaseDamagePercentPerLevelV2 != null ? Mathf.Max(0.5f, BaseDamagePercentPerLevelV2.Value) * 0.01f : 0.07f;
            // The ratio to the 7% default. It scales only the flat summon values: a 14% setting
            // doubles StaffSkeleton's 5 per level to 10.
            float pctScaling = basePct / 0.07f;

            // Any soul with two or more attributes gets the dual factor, and a single attribute
            // gets 1.0.
            float elementFactor = attrs.Length > 1
                ? (DualAttributeFactorPerElementV2 != null ? Mathf.Clamp(DualAttributeFactorPerElementV2.Value, 0.25f, 1.50f) : 0.65f)
                : 1.0f;

            float fixedPerLevelBase, minEffectiveBase;
            float skillFactor = GetWeaponArchetypeFactor(item, out fixedPerLevelBase, out minEffectiveBase);

            float perElementBonus;
            if (fixedPerLevelBase > 0f)
            {
                // The flat path ignores weapon damage and the skill factor. StaffRedTroll at level
                // 3 with default settings gives 9 * 3 * 1 = 27.
                perElementBonus = fixedPerLevelBase * cappedLevel * pctScaling;
            }
            else
            {
                // minEffectiveBase is 0 except for StaffMountain, so this is normally the raw
                // damage at the requested quality.
                float baseDmg = Mathf.Max(minEffectiveBase, GetRawCombatDamage(item, qualityLevel));
                // The check comes after the floor is applied, so StaffMountain never returns 0
                // here.
                if (baseDmg <= 0.1f) return 0f;
                // A two-handed sword with 80 raw damage at level 3 gives 80 * 0.07 * 1.25 * 3 =
                // 21.
                perElementBonus = baseDmg * basePct * skillFactor * cappedLevel;
            }

            // Dual souls scale each element: 21 * 0.65 = 13.65 for each of the two elements.
            float totalPerAttrValue = perElementBonus * elementFactor;

            // Rounding: whole numbers from 10 upward, half steps below
            float perAttrValOut;
            // Rounding steps change at 10: whole numbers at 10 and above, half steps below.
            // Mathf.Round sends halves to the even number, so 10.5 gives 10 and 11.5 gives 12.
            if (totalPerAttrValue >= 10.0f)
            {
                // A value of 13.65 becomes 14.
                perAttrValOut = Mathf.Round(totalPerAttrValue);
            }
            else
            {
                // Rounds to the nearest 0.5: 3.3 becomes 3.5. Halves go to even here too, so 2.25
                // gives 2.0 and 2.75 gives 3.0.
                perAttrValOut = Mathf.Round(totalPerAttrValue * 2f) * 0.5f;

                // FLOOR GUARANTEE: at least 0.5 per enchant level
                float floorGuarantee = 0.5f * (float)cappedLevel;
                // At level 4 a computed 1.0 is raised to 2.0. Values of 10 or more never reach
                // this floor.
                if (perAttrValOut < floorGuarantee) perAttrValOut = floorGuarantee;
            }

            // 25% bonus when the local player holds the "ultB" class node
            if (PelroNix.RPClassEvolutionManager.HasBeggarNode(Player.m_localPlayer, "ultB"))
            {
                // Applied after the rounding and the floor, then rounded to one decimal, so 14
                // becomes 17.5 and 3.5 becomes 4.4. The check reads Player.m_localPlayer, so on
                // each client the result follows the local player's node and not the item's
                // holder.
                perAttrValOut = Mathf.Round((perAttrValOut * 1.25f) * 10f) * 0.1f;
            }

            return perAttrValOut;
        }

        /// <summary>
        /// Prints values within 0.05 of a whole number as integers, so 10.02 prints "10". Other
        /// values keep at most one decimal, so 17.5 prints "17.5" and 4.4000001 prints "4.4".
        /// </summary>
        public static string FormatEnchantValue(float val)
        {
            if (Mathf.Abs(val - Mathf.Round(val)) < 0.05f)
            {
                return Mathf.RoundToInt(val).ToString();
            }
            // Invariant culture keeps the decimal separator a dot whatever the client's locale.
            return val.ToString("0.#", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Adds perAttr to the field for each known attribute name, ignoring case and spaces around
        /// the name. Unknown names add nothing, a name listed twice is added twice, and "physical"
        /// goes to the generic m_damage field, not to blunt, slash or pierce.
        /// </summary>
        public static void AddEnchantAttributesToDamageTypes(string[] attrs, float perAttr, ref HitData.DamageTypes dmg)
        {
            // A bonus of 0 or less leaves dmg unchanged, which covers the 0 returned for
            // ineligible damage.
            if (attrs == null || perAttr <= 0f) return;
            for (int i = 0; i < attrs.Length; i++)
            {
                string a = attrs[i].Trim().ToLower();
                switch (a)
                {
                    case "lightning": dmg.m_lightning += perAttr; break;
                    case "poison": dmg.m_poison += perAttr; break;
                    case "frost": dmg.m_frost += perAttr; break;
                    case "fire": dmg.m_fire += perAttr; break;
                    case "spirit": dmg.m_spirit += perAttr; break;
                    case "physical": dmg.m_damage += perAttr; break;
                }
            }
        }

        /// <summary>
        /// This overload passes -1 for quality, so GetRawCombatDamage falls back to the item's own
        /// m_quality.
        /// </summary>
        public static void ApplyEnchantDamage(ItemDrop.ItemData item, ref HitData.DamageTypes dmg)
        {
            ApplyEnchantDamage(item, -1, ref dmg);
        }

        public static void ApplyEnchantDamage(ItemDrop.ItemData item, int qualityLevel, ref HitData.DamageTypes dmg)
        {
            // When the module is disabled, dmg is left exactly as it came in.
            if (!IsActive || item == null) return;

            // Pure summon staves carry their enchantment on the summoned minions instead.
            if (IsPureSummonStaff(item)) return;

            string atkStr = GetAttributeEnchantString(item);
            if (string.IsNullOrEmpty(atkStr)) return;

            // RemoveEmptyEntries drops blanks from strings such as "fire,,spirit". Spaces around
            // names are left for the Trim in AddEnchantAttributesToDamageTypes.
            string[] attrs = atkStr.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            // Split never returns null here; the length check catches strings made only of commas.
            if (attrs == null || attrs.Length == 0) return;

            // This clamp also turns GetEnchantLevel's 0 into 1, but an item with no attribute
            // string has already returned above.
            int cappedLevel = Mathf.Clamp(GetEnchantLevel(item), 1, 5);
            float perAttr = GetEnchantDamagePerAttribute(item, attrs, cappedLevel, qualityLevel);
            // The bonus is added on top of whatever dmg already holds; nothing in dmg is replaced.
            AddEnchantAttributesToDamageTypes(attrs, perAttr, ref dmg);
        }

        // ---------------------------------------------------------------------
        // SUMMON BUFFER PATCH (PER-MINION ZDO CACHE)
        // ---------------------------------------------------------------------

        // Cached reflection field accessor for protected Character.m_nview
        private static readonly System.Reflection.FieldInfo s_charNViewField =
            typeof(Character).GetField("m_nview", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);

        /// <summary>
        /// Prefers the protected m_nview field, read through cached reflection. It falls back to
        /// GetComponent when the field was not found, its value is null, or it is not a ZNetView.
        /// </summary>
        internal static ZNetView GetCharacterNetView(Character ch)
        {
            if (ch == null) return null;
            if (s_charNViewField != null)
            {
                ZNetView nv = s_charNViewField.GetValue(ch) as ZNetView;
                if (nv != null) return nv;
            }
            return ch.GetComponent<ZNetView>();
        }

        /// <summary>
        /// Stores the weapon's attribute string and the per-attribute damage on the minion's ZDO,
        /// so the bonus travels with the networked object. Nothing is written when the module is
        /// off, the weapon has no enchantment, the bonus is 0, or the minion has no valid ZNetView
        /// and ZDO.
        /// </summary>
        public static void TryImbueSummonedCharacter(Character spawnedChar, ItemDrop.ItemData sourceWeapon)
        {
            if (!IsActive || spawnedChar == null || sourceWeapon == null) return;

            string atkStr = GetAttributeEnchantString(sourceWeapon);
            if (string.IsNullOrEmpty(atkStr)) return;

            string[] attrs = atkStr.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            if (attrs == null || attrs.Length == 0) return;

            int cappedLevel = Mathf.Clamp(GetEnchantLevel(sourceWeapon), 1, 5);
            // The damage is computed once, at spawn, from the weapon's quality then and, through
            // the ultB check, the local player's class node. Later upgrades do not change a minion
            // that has already spawned.
            float dmg = GetEnchantDamagePerAttribute(sourceWeapon, attrs, cappedLevel, sourceWeapon.m_quality);
            // A zero bonus, such as from a percentage-path weapon with no base damage, writes
            // nothing to the ZDO.
            if (dmg <= 0f) return;

            ZNetView nview = GetCharacterNetView(spawnedChar);
            // IsValid stops the write when the view has no live ZDO.
            if (nview == null || !nview.IsValid()) return;
            ZDO zdo = nview.GetZDO();
            if (zdo == null) return;

            // The raw string is stored as it is, including any empty entries that Split dropped
            // above, so anyone reading it must split it the same way.
            zdo.Set(ZDO_MINION_ATTRS, atkStr);
            // Stored as a float that is already rounded and boosted, so readers use it directly
            // without working it out again.
            zdo.Set(ZDO_MINION_DMG, dmg);

            string pName = GetWeaponPrefabName(sourceWeapon);
            if (string.Equals(pName, "StaffRedTroll", StringComparison.OrdinalIgnoreCase))
            {
                // Only StaffRedTroll minions get this flag; for other minions the key is not
                // written at all.
                zdo.Set(ZDO_MINION_NOPVP, true);
            }
        }

        /// <summary>
        /// Maps an attribute name to its localized label, ignoring case and spaces. Unknown names
        /// come back exactly as given. attr must not be null, and known names need
        /// Localization.instance to exist.
        /// </summary>
        public static string GetAttributeNameLocalized(string attr)
        {
            switch (attr.Trim().ToLower())
            {
                case "lightning": return Localization.instance.Localize("$inventory_lightning");
                case "poison": return Localization.instance.Localize("$inventory_poison");
                case "frost": return Localization.instance.Localize("$inventory_frost");
                case "fire": return Localization.instance.Localize("$inventory_fire");
                case "spirit": return Localization.instance.Localize("$inventory_spirit");
                case "physical": return Localization.instance.Localize("$inventory_damage");
                default: return attr;
            }
        }

        // Helper to yield distinctive per-boss highlight colors
        public static string GetBossEnchantColor(string bossKey, string enchantStr)
        {
            // The boss key is trimmed and lower-cased, so "Queen " and "queen" give the same
            // colour.
            string k = bossKey?.Trim().ToLower() ?? "";
            if (string.IsNullOrEmpty(k) && !string.IsNullOrEmpty(enchantStr))
            {
                // Fallback inference from element if key is missing
                string e = enchantStr.ToLower();
                // With no key, the colour is worked out from the attribute string. The two-element
                // souls are checked first, so "fire,spirit" maps to fader and not yagluth, and
                // "poison,lightning" maps to queen and not eikthyr.
                if (e.Contains("fire") && e.Contains("spirit")) k = "fader";
                else if (e.Contains("poison") && e.Contains("lightning")) k = "queen";
                else if (e.Contains("lightning")) k = "eikthyr";
                else if (e.Contains("physical")) k = "elder";
                else if (e.Contains("poison")) k = "bonemass";
                else if (e.Contains("frost")) k = "moder";
                else if (e.Contains("fire")) k = "yagluth";
            }

            // An unknown key, or no key and no known element, gives null, so the caller must pick
            // its own colour.
            switch (k)
            {
                case "eikthyr": return "#FFD700"; // Gold
                case "elder": return "#707070"; // Gray
                case "bonemass": return "#48D858"; // Green
                case "moder": return "#1E90FF"; // Blue
                case "yagluth": return "#FF453A"; // Orange-Red
                case "queen": return "#BA55D3"; // Medium Orchid
                case "fader": return "#8B4513"; // Dark Brown
                default: return null;
            }
        }
    }
}
