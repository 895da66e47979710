// Replacement for Jotunn's CustomPiece: a build piece prefab with the table, category, station and cost of its PieceConfig.
using System;
using Jotunn.Configs;
using UnityEngine;

namespace Jotunn.Entities
{
    public partial class CustomPiece
    {
        public GameObject PiecePrefab { get; set; }
        public Piece Piece { get; set; }
        public string PieceTable { get; set; }
        public string Category { get; set; }
        public bool FixReference { get; set; }
        public PieceConfig Config { get; private set; }

        public CustomPiece(GameObject piecePrefab, bool fixReference, PieceConfig pieceConfig)
        {
            PiecePrefab = piecePrefab;
            Piece = piecePrefab != null ? piecePrefab.GetComponent<Piece>() : null;
            // FixReference is only stored in this stub; Jotunn resolves the prefab's mock
            // references to real game objects when it is true.
            FixReference = fixReference;
            Config = pieceConfig;
            if (pieceConfig != null)
            {
                PieceTable = pieceConfig.PieceTable;
                Category = pieceConfig.Category;
                if (Piece != null)
                {
                    if (!string.IsNullOrEmpty(pieceConfig.Name))
                    {
                        Piece.m_name = pieceConfig.Name;
                    }
                    if (!string.IsNullOrEmpty(pieceConfig.Description))
                    {
                        Piece.m_description = pieceConfig.Description;
                    }
                    if (pieceConfig.Icon != null)
                    {
                        Piece.m_icon = pieceConfig.Icon;
                    }
                    Piece.PieceCategory category;
                    // A category name that is not vanilla leaves m_category unchanged here; Jotunn
                    // instead adds a custom category for it.
                    if (!string.IsNullOrEmpty(pieceConfig.Category) && Enum.TryParse(pieceConfig.Category, true, out category))
                    {
                        Piece.m_category = category;
                    }
                }
            }
        }

        /// <summary>
        /// Fills in the station and the cost now that the game's prefabs are known.
        /// </summary>
        internal void Resolve()
        {
            if (Piece == null || Config == null)
            {
                return;
            }
            if (!string.IsNullOrEmpty(Config.CraftingStation))
            {
                Piece.m_craftingStation = CustomRecipe.FindStation(Config.CraftingStation);
            }
            Piece.m_resources = RequirementConfig.BuildAll(Config.RequirementList);
        }

        public bool IsValid()
        {
            return PiecePrefab != null && Piece != null;
        }

        public override string ToString()
        {
            return PiecePrefab != null ? PiecePrefab.name : "(no prefab)";
        }
    }
}
