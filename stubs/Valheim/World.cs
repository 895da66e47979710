// Stand-ins for the game's world classes (Heightmap, WorldGenerator, ZoneSystem, Location, Vegvisir, Teleport, DungeonGenerator, Room, EnvMan, GameCamera): plain, a flat world whose biomes lie in rings around its centre.
using System;
using System.Collections.Generic;
using UnityEngine;

public partial class Heightmap : MonoBehaviour
{
    [Flags]
    public enum Biome
    {
        None = 0,
        Meadows = 1,
        Swamp = 2,
        Mountain = 4,
        BlackForest = 8,
        Plains = 16,
        AshLands = 32,
        DeepNorth = 64,
        Ocean = 256,
        Mistlands = 512
    }

    public static Biome s_defaultBiome = Biome.Meadows;

    public static Biome FindBiome(Vector3 point)
    {
        // In this stub the biome comes from WorldGenerator when there is one, else from
        // s_defaultBiome (Meadows); the game's FindBiome reads the heightmap under the point and
        // gives None where there is none.
        if (WorldGenerator.instance != null)
        {
            return WorldGenerator.instance.GetBiome(point);
        }
        return s_defaultBiome;
    }
}

public partial class WorldGenerator
{
    public static WorldGenerator instance;

    // The biomes outwards from the world's centre, one ring each, in the order the game's world
    // grows harder; past the last ring lies ocean.
    private static readonly Heightmap.Biome[] s_rings =
    {
        Heightmap.Biome.Meadows, Heightmap.Biome.BlackForest, Heightmap.Biome.Swamp, Heightmap.Biome.Mountain,
        Heightmap.Biome.Plains, Heightmap.Biome.Mistlands, Heightmap.Biome.AshLands, Heightmap.Biome.DeepNorth
    };
    private const float c_ringWidth = 1000f;

    private readonly int m_seed;

    public WorldGenerator(int seed = 1337)
    {
        m_seed = seed;
        instance = this;
    }

    public int GetSeed()
    {
        return m_seed;
    }

    public Heightmap.Biome GetBiome(Vector3 point)
    {
        return GetBiome(point.x, point.z);
    }

    public Heightmap.Biome GetBiome(float wx, float wy, float oceanLevel = 0.02f, bool waterAlwaysOcean = false)
    {
        // This stub ignores the seed, oceanLevel and waterAlwaysOcean and uses only the distance
        // from the centre: (1500, 0) is ring 1, BlackForest, and 8000 or more out is Ocean. The
        // game's generator uses noise and terrain height.
        int ring = Mathf.FloorToInt(new Vector2(wx, wy).magnitude / c_ringWidth);
        return ring < s_rings.Length ? s_rings[ring] : Heightmap.Biome.Ocean;
    }
}

public partial struct Vector2s : IEquatable<Vector2s>
{
    public short x;
    public short y;

    public Vector2s(int x, int y)
    {
        this.x = (short)x;
        this.y = (short)y;
    }

    public bool Equals(Vector2s other)
    {
        return x == other.x && y == other.y;
    }

    public override bool Equals(object obj)
    {
        return obj is Vector2s other && Equals(other);
    }

    public override int GetHashCode()
    {
        return x * 31 + y;
    }

    public static bool operator ==(Vector2s a, Vector2s b)
    {
        return a.Equals(b);
    }

    public static bool operator !=(Vector2s a, Vector2s b)
    {
        return !a.Equals(b);
    }

    public override string ToString()
    {
        return "(" + x + ", " + y + ")";
    }
}

// Reference to a prefab that the game loads on demand; here it holds the prefab's name.
public partial struct SoftReference<T>
{
    public string m_name;

    public SoftReference(string name)
    {
        m_name = name;
    }

    public bool IsValid
    {
        get
        {
            return !string.IsNullOrEmpty(m_name);
        }
    }

    public string Name
    {
        get
        {
            return m_name;
        }
    }
}

public partial class ZoneSystem : MonoBehaviour
{
    [Serializable]
    public partial class ZoneLocation
    {
        public string m_prefabName = "";
        public SoftReference<GameObject> m_prefab;
    }

    public partial struct LocationInstance
    {
        public ZoneLocation m_location;
        public Vector3 m_position;
        public bool m_placed;
    }

    public static ZoneSystem instance;
    public const float c_ZoneSize = 64f;

    public float m_waterLevel = 30f;
    public List<ZoneLocation> m_locations = new List<ZoneLocation>();
    public Dictionary<Vector2s, LocationInstance> m_locationInstances = new Dictionary<Vector2s, LocationInstance>();
    private readonly HashSet<string> m_globalKeys = new HashSet<string>();

    public virtual void Awake()
    {
        instance = this;
    }

    public virtual void OnDestroy()
    {
        if (instance == this)
        {
            instance = null;
        }
    }

    public static Vector2s GetZone(Vector3 point)
    {
        return new Vector2s(Mathf.FloorToInt((point.x + c_ZoneSize / 2f) / c_ZoneSize), Mathf.FloorToInt((point.z + c_ZoneSize / 2f) / c_ZoneSize));
    }

    public bool GetSolidHeight(Vector3 p, out float height, int heightMargin = 1000)
    {
        // In this stub every point reports success at the water level; the game raycasts against
        // the ground and can fail.
        height = m_waterLevel;
        return true;
    }

    public bool GetGlobalKey(string name)
    {
        return m_globalKeys.Contains(name.ToLowerInvariant());
    }

    public bool GetGlobalKey(GlobalKeys key)
    {
        return GetGlobalKey(key.ToString());
    }

    public void SetGlobalKey(string name)
    {
        m_globalKeys.Add(name.ToLowerInvariant());
    }

    public void RemoveGlobalKey(string name)
    {
        m_globalKeys.Remove(name.ToLowerInvariant());
    }

    public List<string> GetGlobalKeys()
    {
        return new List<string>(m_globalKeys);
    }

    public ZoneLocation GetLocation(string name)
    {
        return m_locations.Find(l => l.m_prefabName == name);
    }

    // Places a location instance and spawns its prefab through the ZDO path, as the game does when a zone loads.
    public GameObject SpawnLocation(string prefabName, Vector3 position)
    {
        ZoneLocation location = GetLocation(prefabName);
        if (location == null)
        {
            location = new ZoneLocation();
            location.m_prefabName = prefabName;
            location.m_prefab = new SoftReference<GameObject>(prefabName);
            m_locations.Add(location);
        }
        LocationInstance inst = new LocationInstance();
        inst.m_location = location;
        inst.m_position = position;
        inst.m_placed = true;
        Vector2s zone = GetZone(position);
        m_locationInstances[zone] = inst;
        GameObject prefab = ZNetScene.instance != null ? ZNetScene.instance.GetPrefab(prefabName) : null;
        if (prefab == null)
        {
            return null;
        }
        return ZNetScene.instance.SpawnObject(position, Quaternion.identity, prefab);
    }
}

public partial class Location : MonoBehaviour
{
    public static List<Location> s_allLocations = new List<Location>();

    public bool m_hasInterior;
    public DungeonGenerator m_generator;
    public Heightmap.Biome m_biome;

    public virtual void Awake()
    {
        if (m_generator == null)
        {
            m_generator = GetComponentInChildren<DungeonGenerator>();
        }
        s_allLocations.Add(this);
    }

    public virtual void OnDestroy()
    {
        s_allLocations.Remove(this);
    }

    public static Location GetZoneLocation(Vector3 point)
    {
        Vector2s zone = ZoneSystem.GetZone(point);
        foreach (Location loc in s_allLocations)
        {
            if (loc != null && ZoneSystem.GetZone(loc.transform.position) == zone)
            {
                return loc;
            }
        }
        return null;
    }
}

public partial class Vegvisir : MonoBehaviour, Hoverable, Interactable
{
    [Serializable]
    public partial class VegvisrLocation
    {
        public string m_locationName = "";
        public string m_pinName = "Pin";
        public Minimap.PinType m_pinType = Minimap.PinType.Boss;
        public bool m_showMap;
    }

    public string m_name = "$piece_vegvisir";
    public string m_useText = "$piece_register_location";
    public string m_hoverName = "Pin";
    public List<VegvisrLocation> m_locations = new List<VegvisrLocation>();

    public string GetHoverText()
    {
        return Localization.instance.Localize(m_name + " " + m_hoverName + "\n[<color=yellow><b>$KEY_Use</b></color>] " + m_useText);
    }

    public string GetHoverName()
    {
        return m_name;
    }

    public bool Interact(Humanoid character, bool hold, bool alt)
    {
        if (hold)
        {
            return false;
        }
        foreach (VegvisrLocation loc in m_locations)
        {
            if (Minimap.instance != null)
            {
                // This stub pins each entry at the runestone's own position and never reads
                // m_locationName; the game finds the closest location of that name and pins that
                // one.
                Minimap.instance.DiscoverLocation(transform.position, loc.m_pinType, loc.m_pinName, loc.m_showMap);
            }
        }
        if (character != null)
        {
            character.Message(MessageHud.MessageType.Center, "$msg_vegvisir_found", 0, null);
        }
        return true;
    }
}

public partial class Teleport : MonoBehaviour, Hoverable, Interactable
{
    public string m_hoverText = "$location_enter";
    public Teleport m_targetPoint;

    public string GetHoverText()
    {
        return Localization.instance.Localize("[<color=yellow><b>$KEY_Use</b></color>] " + m_hoverText);
    }

    public string GetHoverName()
    {
        return "";
    }

    private void OnTriggerEnter(Collider collider)
    {
        Player player = collider != null ? collider.GetComponent<Player>() : null;
        if (player == null || Player.m_localPlayer != player)
        {
            return;
        }
        Interact(player, false, false);
    }

    public bool Interact(Humanoid character, bool hold, bool alt)
    {
        if (hold || m_targetPoint == null)
        {
            return false;
        }
        Player player = character as Player;
        if (player == null)
        {
            return false;
        }
        Vector3 target = m_targetPoint.transform.position + m_targetPoint.transform.forward;
        player.TeleportTo(target, m_targetPoint.transform.rotation, false);
        return true;
    }
}

public partial class DungeonGenerator : MonoBehaviour
{
    public partial class RoomData
    {
        public Room m_room;

        public Room RoomInPrefab
        {
            get
            {
                return m_room;
            }
        }
    }

    public partial struct RoomPlacementData
    {
        public RoomData m_roomData;
        public Vector3 m_position;
        public Quaternion m_rotation;
    }

    public static List<DungeonGenerator> m_instances = new List<DungeonGenerator>();

    public ZNetView m_nview;
    private RoomPlacementData[] m_loadedRooms = new RoomPlacementData[0];

    public virtual void Awake()
    {
        m_nview = GetComponentInParent<ZNetView>();
        m_instances.Add(this);
        Generate();
    }

    public virtual void OnDestroy()
    {
        m_instances.Remove(this);
    }

    public void Generate(ZoneSystem.SpawnMode mode = ZoneSystem.SpawnMode.Full)
    {
        // This stub only collects the Room children already under the object and ignores mode; the
        // game lays out rooms from its room lists by the seed.
        List<RoomPlacementData> placed = new List<RoomPlacementData>();
        foreach (Room room in GetComponentsInChildren<Room>(true))
        {
            RoomData data = new RoomData();
            data.m_room = room;
            RoomPlacementData placement = new RoomPlacementData();
            placement.m_roomData = data;
            placement.m_position = room.transform.position;
            placement.m_rotation = room.transform.rotation;
            placed.Add(placement);
        }
        m_loadedRooms = placed.ToArray();
    }
}

public partial class ZoneSystem
{
    public enum SpawnMode
    {
        Full,
        Ghost = 2
    }
}

public partial class Room : MonoBehaviour
{
    public bool m_entrance;
    public bool m_endCap;
    public bool m_divider;

    public virtual void Awake()
    {
    }
}

[Serializable]
public partial class EnvSetup
{
    public string m_name = "Clear";
    public bool m_isWet;
}

public partial class EnvMan : MonoBehaviour
{
    public static EnvMan instance;

    public EnvSetup m_currentEnv = new EnvSetup();
    public float m_dayLengthSec = 1800f;

    public virtual void Awake()
    {
        instance = this;
    }

    public EnvSetup GetCurrentEnvironment()
    {
        return m_currentEnv;
    }

    public static bool IsWet()
    {
        return instance != null && instance.m_currentEnv.m_isWet;
    }

    public static bool IsNight()
    {
        if (instance == null || ZNet.instance == null)
        {
            return false;
        }
        float dayFraction = (float)(ZNet.instance.GetTimeSeconds() % instance.m_dayLengthSec) / instance.m_dayLengthSec;
        return dayFraction < 0.25f || dayFraction > 0.75f;
    }
}

public partial class GameCamera : MonoBehaviour
{
    public static GameCamera instance;

    public float m_shakeIntensity;

    public virtual void Awake()
    {
        instance = this;
    }

    // Follows the local player from behind its eyes, looking where it looks.
    public virtual void LateUpdate()
    {
        Player player = Player.m_localPlayer;
        if (player == null)
        {
            return;
        }
        Vector3 look = player.GetLookDir();
        transform.position = player.GetEyePoint() - look * 4f;
        transform.rotation = Quaternion.LookRotation(look);
    }

    public void AddShake(Vector3 point, float range, float strength, bool continous)
    {
        // This stub keeps only the strongest strength and ignores point, range and continous; the
        // game weakens the shake with the camera's distance to point and skips it beyond range.
        m_shakeIntensity = Mathf.Max(m_shakeIntensity, strength);
    }
}

