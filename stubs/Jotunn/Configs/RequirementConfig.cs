// Replacement for Jotunn's RequirementConfig: one ingredient of a recipe or piece, turned into the game's Piece.Requirement.
using UnityEngine;

namespace Jotunn.Configs
{
    public partial class RequirementConfig
    {
        public string Item = string.Empty;
        public int Amount = 1;
        public int AmountPerLevel = 0;
        public bool Recover = true;
        public int ExtraAmountOnlyOneIngredient = 0;

        public RequirementConfig()
        {
        }

        public RequirementConfig(string item, int amount = 1, int amountPerLevel = 0, bool recover = true)
        {
            Item = item;
            Amount = amount;
            AmountPerLevel = amountPerLevel;
            Recover = recover;
        }

        internal bool IsValid()
        {
            return !string.IsNullOrEmpty(Item) && (Amount > 0 || AmountPerLevel > 0);
        }

        /// <summary>
        /// Builds the game's requirement, resolving the item name through the prefab lookup.
        /// Returns null when the item cannot be found.
        /// </summary>
        internal Piece.Requirement GetRequirement()
        {
            if (!IsValid())
            {
                return null;
            }
            // The item is looked up right away, and the ingredient is dropped when it is missing,
            // unlike Jotunn, which puts in a mock reference that is resolved later.
            GameObject itemPrefab = Managers.PrefabManager.Instance.GetPrefab(Item);
            ItemDrop drop = itemPrefab != null ? itemPrefab.GetComponent<ItemDrop>() : null;
            if (drop == null)
            {
                JotunnLog.Warning("Requirement item not found: " + Item);
                return null;
            }
            Piece.Requirement req = new Piece.Requirement();
            req.m_resItem = drop;
            req.m_amount = Amount;
            req.m_amountPerLevel = AmountPerLevel;
            req.m_recover = Recover;
            req.m_extraAmountOnlyOneIngredient = ExtraAmountOnlyOneIngredient;
            return req;
        }

        internal static Piece.Requirement[] BuildAll(System.Collections.Generic.List<RequirementConfig> configs)
        {
            System.Collections.Generic.List<Piece.Requirement> result = new System.Collections.Generic.List<Piece.Requirement>();
            foreach (RequirementConfig config in configs)
            {
                Piece.Requirement req = config != null ? config.GetRequirement() : null;
                if (req != null)
                {
                    result.Add(req);
                }
            }
            return result.ToArray();
        }
    }
}
