// Stand-ins for the game's small helpers: Utils, StringExtensionMethods, Vector2i, GlobalKeys, the Hoverable/Interactable interfaces and the Splatform namespace.
using System;
using System.Collections.Generic;
using UnityEngine;

public static partial class Utils
{
    public static string GetPrefabName(GameObject gameObject)
    {
        return gameObject == null ? "" : GetPrefabName(gameObject.name);
    }

    public static string GetPrefabName(string name)
    {
        if (name == null)
        {
            return "";
        }
        int cut = name.IndexOf('(');
        if (cut >= 0)
        {
            name = name.Substring(0, cut);
        }
        cut = name.IndexOf(' ');
        if (cut >= 0)
        {
            name = name.Substring(0, cut);
        }
        return name;
    }

    public static float DistanceXZ(Vector3 a, Vector3 b)
    {
        float dx = a.x - b.x;
        float dz = a.z - b.z;
        return Mathf.Sqrt(dx * dx + dz * dz);
    }
}

public static partial class StringExtensionMethods
{
    // Deterministic string hash, the same in every run (string.GetHashCode is randomised per process).
    public static int GetStableHashCode(this string str)
    {
        // A null string gives 0 here, while the game's extension reads str.Length and so throws on
        // null.
        if (str == null)
        {
            return 0;
        }
        unchecked
        {
            int h1 = 5381;
            int h2 = h1;
            for (int i = 0; i < str.Length; i += 2)
            {
                h1 = ((h1 << 5) + h1) ^ str[i];
                if (i == str.Length - 1)
                {
                    break;
                }
                h2 = ((h2 << 5) + h2) ^ str[i + 1];
            }
            return h1 + h2 * 1566083941;
        }
    }
}

public partial struct Vector2i : IEquatable<Vector2i>
{
    public static readonly Vector2i zero = new Vector2i(0, 0);

    public int x;
    public int y;

    public Vector2i(int x, int y)
    {
        this.x = x;
        this.y = y;
    }

    public bool Equals(Vector2i other)
    {
        return x == other.x && y == other.y;
    }

    public override bool Equals(object obj)
    {
        return obj is Vector2i other && Equals(other);
    }

    public override int GetHashCode()
    {
        return x * 73856093 ^ y * 19349663;
    }

    public override string ToString()
    {
        return "(" + x + ", " + y + ")";
    }
}

public enum GlobalKeys
{
    PlayerDamage,
    NoCraftCost = 13
}

public partial interface Hoverable
{
    string GetHoverText();
    string GetHoverName();
}

public partial interface Interactable
{
    bool Interact(Humanoid user, bool hold, bool alt);
}

namespace Splatform
{
    public partial struct PlatformUserID
    {
        public string m_platform;
        public string m_userID;

        public override string ToString()
        {
            return (m_platform ?? "") + "_" + (m_userID ?? "");
        }
    }
}
