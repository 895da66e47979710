// Replacement for Jotunn's CustomRecipe: a recipe whose stations and ingredients are resolved by name when it joins ObjectDB.
using System.Collections.Generic;
using Jotunn.Configs;
using UnityEngine;

namespace Jotunn.Entities
{
    public partial class CustomRecipe
    {
        public Recipe Recipe { get; set; }
        public bool FixReference { get; set; }
        public bool FixRequirementReferences { get; set; }

        internal List<RequirementConfig> Requirements;
        internal string CraftingStationName;
        internal string RepairStationName;

        public CustomRecipe(Recipe recipe, bool fixReference, bool fixRequirementReferences)
        {
            Recipe = recipe;
            // Neither flag is read in this stub; Jotunn resolves the recipe's mock references, and
            // those of its requirements, to real prefabs when they are true.
            FixReference = fixReference;
            FixRequirementReferences = fixRequirementReferences;
        }

        /// <summary>
        /// Fills in the stations and ingredients now that the game's prefabs are known.
        /// </summary>
        internal void Resolve()
        {
            if (Recipe == null)
            {
                return;
            }
            if (!string.IsNullOrEmpty(CraftingStationName))
            {
                Recipe.m_craftingStation = FindStation(CraftingStationName);
            }
            if (!string.IsNullOrEmpty(RepairStationName))
            {
                Recipe.m_repairStation = FindStation(RepairStationName);
            }
            if (Requirements != null)
            {
                Recipe.m_resources = RequirementConfig.BuildAll(Requirements);
            }
        }

        internal static CraftingStation FindStation(string name)
        {
            GameObject prefab = Managers.PrefabManager.Instance.GetPrefab(name);
            CraftingStation station = prefab != null ? prefab.GetComponent<CraftingStation>() : null;
            if (station == null)
            {
                JotunnLog.Warning("Crafting station not found: " + name);
            }
            return station;
        }

        public override string ToString()
        {
            return Recipe != null ? Recipe.name : "(no recipe)";
        }
    }
}
