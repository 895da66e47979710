// Replacement for Jotunn's ItemManager: custom items, recipes and status effects added to the game's ObjectDB.
using System;
using System.Collections.Generic;
using Jotunn.Entities;
using UnityEngine;

namespace Jotunn.Managers
{
    public partial class ItemManager
    {
        private static ItemManager s_instance;

        static ItemManager()
        {
            Main.EnsureStarted();
        }

        public static ItemManager Instance
        {
            get
            {
                Main.EnsureStarted();
                if (s_instance == null)
                {
                    s_instance = new ItemManager();
                }
                return s_instance;
            }
        }

        /// <summary>
        /// Forgets everything after the engine has destroyed all objects.
        /// </summary>

        /// <summary>Fired each time the custom items are in the running game's ObjectDB.</summary>
        public static event Action OnItemsRegistered;

        /// <summary>Fired each time the custom items are in the main menu's ObjectDB.</summary>
        public static event Action OnItemsRegisteredFejd;

        internal readonly List<CustomItem> Items = new List<CustomItem>();
        internal readonly List<CustomRecipe> Recipes = new List<CustomRecipe>();
        internal readonly List<CustomStatusEffect> StatusEffects = new List<CustomStatusEffect>();

        public bool AddItem(CustomItem customItem)
        {
            if (customItem == null || !customItem.IsValid())
            {
                JotunnLog.Warning("Item not added: no prefab with an ItemDrop");
                return false;
            }
            string name = customItem.ItemPrefab.name;
            if (GetItem(name) != null)
            {
                JotunnLog.Warning("Item already added: " + name);
                return false;
            }
            Items.Add(customItem);
            PrefabManager.Instance.AddPrefab(customItem.ItemPrefab);
            if (customItem.Recipe != null)
            {
                AddRecipe(customItem.Recipe);
            }
            if (Main.Registered && ObjectDB.instance != null)
            {
                RegisterItem(ObjectDB.instance, customItem);
                ObjectDB.instance.UpdateRegisters();
            }
            return true;
        }

        public CustomItem GetItem(string itemName)
        {
            if (string.IsNullOrEmpty(itemName))
            {
                return null;
            }
            foreach (CustomItem item in Items)
            {
                if (item.ItemPrefab != null && item.ItemPrefab.name == itemName)
                {
                    return item;
                }
            }
            return null;
        }

        public bool AddRecipe(CustomRecipe customRecipe)
        {
            if (customRecipe == null || customRecipe.Recipe == null || Recipes.Contains(customRecipe))
            {
                return false;
            }
            Recipes.Add(customRecipe);
            if (Main.Registered && ObjectDB.instance != null)
            {
                RegisterRecipe(ObjectDB.instance, customRecipe);
            }
            return true;
        }

        public bool AddStatusEffect(CustomStatusEffect customStatusEffect)
        {
            if (customStatusEffect == null || customStatusEffect.StatusEffect == null)
            {
                return false;
            }
            foreach (CustomStatusEffect existing in StatusEffects)
            {
                if (existing.StatusEffect == customStatusEffect.StatusEffect
                    || (existing.StatusEffect != null && existing.StatusEffect.name == customStatusEffect.StatusEffect.name))
                {
                    JotunnLog.Warning("Status effect already added: " + customStatusEffect.StatusEffect.name);
                    return false;
                }
            }
            StatusEffects.Add(customStatusEffect);
            if (Main.Registered && ObjectDB.instance != null)
            {
                RegisterStatusEffect(ObjectDB.instance, customStatusEffect);
            }
            return true;
        }

        /// <summary>
        /// Puts every custom item, recipe and status effect into the given ObjectDB.
        /// </summary>
        internal void RegisterAll(ObjectDB db)
        {
            foreach (CustomItem item in Items)
            {
                RegisterItem(db, item);
            }
            db.UpdateRegisters();
            foreach (CustomRecipe recipe in Recipes)
            {
                RegisterRecipe(db, recipe);
            }
            foreach (CustomStatusEffect effect in StatusEffects)
            {
                RegisterStatusEffect(db, effect);
            }
        }

        private static void RegisterItem(ObjectDB db, CustomItem item)
        {
            GameObject prefab = item.ItemPrefab;
            if (prefab == null)
            {
                return;
            }
            // A clone still names its donor as the prefab it drops; the item drops itself.
            if (item.ItemDrop != null && item.ItemDrop.m_itemData != null)
            {
                item.ItemDrop.m_itemData.m_dropPrefab = prefab;
            }
            db.m_items.RemoveAll(existing => existing == null || (existing != prefab && existing.name == prefab.name));
            if (!db.m_items.Contains(prefab))
            {
                db.m_items.Add(prefab);
            }
        }

        private static void RegisterRecipe(ObjectDB db, CustomRecipe customRecipe)
        {
            Recipe recipe = customRecipe.Recipe;
            customRecipe.Resolve();
            db.m_recipes.RemoveAll(existing => existing == null || (existing != recipe && existing.name == recipe.name));
            if (!db.m_recipes.Contains(recipe))
            {
                db.m_recipes.Add(recipe);
            }
        }

        private static void RegisterStatusEffect(ObjectDB db, CustomStatusEffect customEffect)
        {
            StatusEffect effect = customEffect.StatusEffect;
            db.m_StatusEffects.RemoveAll(existing => existing == null || (existing != effect && existing.name == effect.name));
            if (!db.m_StatusEffects.Contains(effect))
            {
                db.m_StatusEffects.Add(effect);
            }
        }

        internal static void FireItemsRegistered()
        {
            Main.SafeInvoke(OnItemsRegistered, "OnItemsRegistered");
        }
    }
}
