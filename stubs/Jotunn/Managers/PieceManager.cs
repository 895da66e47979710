// Replacement for Jotunn's PieceManager: custom build pieces added to the game's piece tables (such as the Hammer's).
using System;
using System.Collections.Generic;
using Jotunn.Entities;
using UnityEngine;

namespace Jotunn.Managers
{
    public partial class PieceManager
    {
        private static PieceManager s_instance;

        static PieceManager()
        {
            Main.EnsureStarted();
        }

        public static PieceManager Instance
        {
            get
            {
                Main.EnsureStarted();
                if (s_instance == null)
                {
                    s_instance = new PieceManager();
                }
                return s_instance;
            }
        }

        /// <summary>
        /// Forgets everything after the engine has destroyed all objects.
        /// </summary>

        /// <summary>Fired each time the custom pieces are in their piece tables.</summary>
        public static event Action OnPiecesRegistered;

        internal readonly List<CustomPiece> Pieces = new List<CustomPiece>();

        public bool AddPiece(CustomPiece customPiece)
        {
            if (customPiece == null || !customPiece.IsValid())
            {
                JotunnLog.Warning("Piece not added: no prefab with a Piece");
                return false;
            }
            string name = customPiece.PiecePrefab.name;
            if (GetPiece(name) != null)
            {
                JotunnLog.Warning("Piece already added: " + name);
                return false;
            }
            Pieces.Add(customPiece);
            PrefabManager.Instance.AddPrefab(customPiece.PiecePrefab);
            if (Main.Registered)
            {
                RegisterPiece(customPiece);
            }
            return true;
        }

        public CustomPiece GetPiece(string pieceName)
        {
            if (string.IsNullOrEmpty(pieceName))
            {
                return null;
            }
            foreach (CustomPiece piece in Pieces)
            {
                if (piece.PiecePrefab != null && piece.PiecePrefab.name == pieceName)
                {
                    return piece;
                }
            }
            return null;
        }

        /// <summary>
        /// Finds a piece table by the name of its prefab, by a short name such as "Hammer"
        /// (its "_HammerPieceTable" prefab), or by the tool item that carries it.
        /// </summary>
        internal PieceTable GetPieceTable(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }
            string[] candidates = { name, "_" + name + "PieceTable" };
            foreach (string candidate in candidates)
            {
                GameObject prefab = PrefabManager.Instance.GetPrefab(candidate);
                PieceTable table = prefab != null ? prefab.GetComponent<PieceTable>() : null;
                if (table != null)
                {
                    return table;
                }
            }
            GameObject tool = PrefabManager.Instance.GetPrefab(name);
            ItemDrop drop = tool != null ? tool.GetComponent<ItemDrop>() : null;
            if (drop != null && drop.m_itemData != null && drop.m_itemData.m_shared != null)
            {
                return drop.m_itemData.m_shared.m_buildPieces;
            }
            return null;
        }

        internal void RegisterAll()
        {
            foreach (CustomPiece piece in Pieces)
            {
                RegisterPiece(piece);
            }
        }

        private void RegisterPiece(CustomPiece customPiece)
        {
            customPiece.Resolve();
            if (string.IsNullOrEmpty(customPiece.PieceTable))
            {
                return;
            }
            PieceTable table = GetPieceTable(customPiece.PieceTable);
            if (table == null)
            {
                JotunnLog.Warning("Piece table " + customPiece.PieceTable + " not found for " + customPiece.PiecePrefab.name);
                return;
            }
            GameObject prefab = customPiece.PiecePrefab;
            table.m_pieces.RemoveAll(existing => existing == null || (existing != prefab && existing.name == prefab.name));
            if (!table.m_pieces.Contains(prefab))
            {
                table.m_pieces.Add(prefab);
            }
        }

        internal static void FirePiecesRegistered()
        {
            Main.SafeInvoke(OnPiecesRegistered, "OnPiecesRegistered");
        }
    }
}
