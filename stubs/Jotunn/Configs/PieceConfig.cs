// Replacement for Jotunn's PieceConfig: a build piece's texts, icon, table, category, station and cost.
using System.Collections.Generic;
using UnityEngine;

namespace Jotunn.Configs
{
    public partial class PieceConfig
    {
        public string Name = string.Empty;
        public string Description = string.Empty;
        public Sprite Icon;
        public string PieceTable = string.Empty;
        public string Category = string.Empty;
        public string CraftingStation = string.Empty;

        /// <summary>
        /// Unlike Jotunn's PieceConfig, which also has a public Requirements array, this stub takes
        /// requirements only through AddRequirement.
        /// </summary>
        private readonly List<RequirementConfig> m_requirements = new List<RequirementConfig>();

        public void AddRequirement(RequirementConfig requirement)
        {
            if (requirement != null)
            {
                m_requirements.Add(requirement);
            }
        }

        internal List<RequirementConfig> RequirementList
        {
            get { return m_requirements; }
        }
    }
}
