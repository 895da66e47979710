// Replacement for Jotunn's CustomItem: an item prefab with the recipe built from its ItemConfig.
using Jotunn.Configs;
using UnityEngine;

namespace Jotunn.Entities
{
    public partial class CustomItem
    {
        public GameObject ItemPrefab { get; set; }
        public ItemDrop ItemDrop { get; set; }
        public CustomRecipe Recipe { get; set; }
        public bool FixReference { get; set; }
        public ItemConfig Config { get; private set; }

        public CustomItem(GameObject itemPrefab, bool fixReference)
        {
            ItemPrefab = itemPrefab;
            // A null prefab leaves ItemDrop null here, while Jotunn's constructor calls
            // GetComponent on the prefab and throws.
            ItemDrop = itemPrefab != null ? itemPrefab.GetComponent<ItemDrop>() : null;
            FixReference = fixReference;
        }

        public CustomItem(GameObject itemPrefab, bool fixReference, ItemConfig itemConfig) : this(itemPrefab, fixReference)
        {
            Config = itemConfig;
            if (itemConfig != null)
            {
                itemConfig.Apply(itemPrefab);
                Recipe recipe = itemConfig.GetRecipe(itemPrefab);
                if (recipe != null)
                {
                    Recipe = new CustomRecipe(recipe, true, true);
                    Recipe.Requirements = itemConfig.RequirementList;
                    Recipe.CraftingStationName = itemConfig.CraftingStation;
                    Recipe.RepairStationName = itemConfig.RepairStation;
                }
            }
        }

        public bool IsValid()
        {
            return ItemPrefab != null && ItemDrop != null;
        }

        public override string ToString()
        {
            return ItemPrefab != null ? ItemPrefab.name : "(no prefab)";
        }
    }
}
