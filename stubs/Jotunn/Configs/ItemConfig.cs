// Replacement for Jotunn's ItemConfig: item texts and icons, and the recipe that crafts the item.
using System.Collections.Generic;
using UnityEngine;

namespace Jotunn.Configs
{
    public partial class ItemConfig
    {
        public string Name = string.Empty;
        public string Description = string.Empty;
        public Sprite[] Icons;
        public int Amount = 1;
        public bool Enabled = true;
        public string CraftingStation = string.Empty;
        public string RepairStation = string.Empty;
        public int MinStationLevel = 1;

        private readonly List<RequirementConfig> m_requirements = new List<RequirementConfig>();

        public void AddRequirement(RequirementConfig requirement)
        {
            if (requirement != null)
            {
                m_requirements.Add(requirement);
            }
        }

        /// <summary>
        /// Writes the configured texts and icons onto the item's shared data.
        /// </summary>
        internal void Apply(GameObject prefab)
        {
            ItemDrop drop = prefab != null ? prefab.GetComponent<ItemDrop>() : null;
            if (drop == null || drop.m_itemData == null || drop.m_itemData.m_shared == null)
            {
                return;
            }
            ItemDrop.ItemData.SharedData shared = drop.m_itemData.m_shared;
            if (!string.IsNullOrEmpty(Name))
            {
                shared.m_name = Name;
            }
            if (!string.IsNullOrEmpty(Description))
            {
                shared.m_description = Description;
            }
            if (Icons != null && Icons.Length > 0)
            {
                shared.m_icons = Icons;
            }
        }

        /// <summary>
        /// Builds the recipe for the item, or null when the config names no ingredient.
        /// Station names are resolved when the recipe is added to the game.
        /// </summary>
        internal Recipe GetRecipe(GameObject prefab)
        {
            if (m_requirements.Count == 0 || prefab == null)
            {
                return null;
            }
            Recipe recipe = ScriptableObject.CreateInstance<Recipe>();
            recipe.name = "Recipe_" + prefab.name;
            recipe.m_item = prefab.GetComponent<ItemDrop>();
            recipe.m_amount = Amount;
            recipe.m_enabled = Enabled;
            recipe.m_minStationLevel = MinStationLevel;
            return recipe;
        }

        internal List<RequirementConfig> RequirementList
        {
            get { return m_requirements; }
        }
    }
}
