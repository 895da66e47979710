// Stand-ins for the game's network layer in one local game: ZNet (server and client at once), ZNetView, ZDO, ZDOID, ZDOMan, ZRoutedRpc, ZRpc, ZNetPeer and ZPackage; RPCs are delivered in-process and ZDOs live in memory.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public partial class ZNet : MonoBehaviour
{
    public static ZNet instance;

    private double m_netTime = 2040.0;

    public virtual void Awake()
    {
        instance = this;
    }

    public virtual void Update()
    {
        m_netTime += Time.deltaTime;
    }

    /// <summary>
    /// This is always true here, and IsDedicated is always false, because one process plays both
    /// sides; the game answers from its actual role.
    /// </summary>
    public bool IsServer()
    {
        return true;
    }

    public bool IsDedicated()
    {
        return false;
    }

    public double GetTimeSeconds()
    {
        return m_netTime;
    }

    /// <summary>
    /// Reports fixed, perfect values here; the game measures them from the server connection.
    /// </summary>
    public void GetNetStats(out float localQuality, out float remoteQuality, out int ping, out float outByteSec, out float inByteSec)
    {
        localQuality = 1f;
        remoteQuality = 1f;
        ping = 0;
        outByteSec = 0f;
        inByteSec = 0f;
    }

    public ZNetPeer GetServerPeer()
    {
        return null;
    }

    public ZRpc GetServerRPC()
    {
        return null;
    }
}

public partial class ZNetPeer
{
    public long m_uid;
}

public partial class ZRpc
{
    private static float m_pingInterval = 1f;
    private float m_pingTimer;
    private float m_timeSinceLastPing;

    /// <summary>
    /// Only runs the timers here; the game sends a ping package each time the interval passes, and
    /// its ReceivePing also answers the ping.
    /// </summary>
    public void UpdatePing(float dt)
    {
        m_pingTimer += dt;
        m_timeSinceLastPing += dt;
        if (m_pingTimer > m_pingInterval)
        {
            m_pingTimer = 0f;
        }
    }

    public void ReceivePing(ZPackage package)
    {
        m_timeSinceLastPing = 0f;
    }
}

public partial struct ZDOID : IEquatable<ZDOID>
{
    public static readonly ZDOID None = new ZDOID(0L, 0u);

    public long UserID;
    public uint ID;

    public ZDOID(long userID, uint id)
    {
        UserID = userID;
        ID = id;
    }

    public bool IsNone()
    {
        return UserID == 0L && ID == 0u;
    }

    public bool Equals(ZDOID other)
    {
        return UserID == other.UserID && ID == other.ID;
    }

    public override bool Equals(object obj)
    {
        return obj is ZDOID other && Equals(other);
    }

    public override int GetHashCode()
    {
        return UserID.GetHashCode() ^ ID.GetHashCode();
    }

    public override string ToString()
    {
        return UserID + ":" + ID;
    }
}

public partial class ZDO
{
    public enum ObjectType
    {
        Default
    }

    public ZDOID m_uid;
    public ObjectType Type;
    public bool Persistent = true;
    public bool Distant;
    private int m_prefab;
    private Vector3 m_position;
    private Quaternion m_rotation = Quaternion.identity;
    private long m_owner;

    /// <summary>
    /// Holds one value per hash whatever its type, so setting a float under a name replaces an int
    /// stored there; the game keeps each type apart.
    /// </summary>
    private readonly Dictionary<int, object> m_values = new Dictionary<int, object>();

    public int GetPrefab()
    {
        return m_prefab;
    }

    public void SetPrefab(int prefab)
    {
        m_prefab = prefab;
    }

    public Vector3 GetPosition()
    {
        return m_position;
    }

    public void SetPosition(Vector3 pos)
    {
        m_position = pos;
    }

    public Quaternion GetRotation()
    {
        return m_rotation;
    }

    public void SetRotation(Quaternion rot)
    {
        m_rotation = rot;
    }

    public void SetOwner(long uid)
    {
        m_owner = uid;
    }

    private void SetValue(int hash, object value)
    {
        m_values[hash] = value;
    }

    private T GetValue<T>(int hash, T defaultValue)
    {
        object value;
        if (m_values.TryGetValue(hash, out value) && value is T)
        {
            return (T)value;
        }
        return defaultValue;
    }

    public void Set(string name, int value) { SetValue(name.GetStableHashCode(), value); }
    public void Set(string name, float value) { SetValue(name.GetStableHashCode(), value); }
    public void Set(string name, bool value) { SetValue(name.GetStableHashCode(), value); }
    public void Set(string name, string value) { SetValue(name.GetStableHashCode(), value); }
    public void Set(string name, long value) { SetValue(name.GetStableHashCode(), value); }
    public void Set(string name, Vector3 value) { SetValue(name.GetStableHashCode(), value); }
    public void Set(string name, Quaternion value) { SetValue(name.GetStableHashCode(), value); }
    public void Set(string name, byte[] value) { SetValue(name.GetStableHashCode(), value); }
    public void Set(string name, ZDOID value) { SetValue(name.GetStableHashCode(), value); }
    public void Set(int hash, int value) { SetValue(hash, value); }
    public void Set(int hash, float value) { SetValue(hash, value); }
    public void Set(int hash, bool value) { SetValue(hash, value); }
    public void Set(int hash, string value) { SetValue(hash, value); }
    public void Set(int hash, long value) { SetValue(hash, value); }
    public void Set(int hash, Vector3 value) { SetValue(hash, value); }
    public void Set(int hash, Quaternion value) { SetValue(hash, value); }
    public void Set(int hash, byte[] value) { SetValue(hash, value); }

    public int GetInt(string name, int defaultValue = 0) { return GetValue(name.GetStableHashCode(), defaultValue); }
    public float GetFloat(string name, float defaultValue = 0f) { return GetValue(name.GetStableHashCode(), defaultValue); }
    public bool GetBool(string name, bool defaultValue = false) { return GetValue(name.GetStableHashCode(), defaultValue); }
    public string GetString(string name, string defaultValue = "") { return GetValue(name.GetStableHashCode(), defaultValue); }
    public long GetLong(string name, long defaultValue = 0L) { return GetValue(name.GetStableHashCode(), defaultValue); }
    public Vector3 GetVec3(string name, Vector3 defaultValue) { return GetValue(name.GetStableHashCode(), defaultValue); }
}

public partial class ZDOMan
{
    private static ZDOMan s_instance;
    private static readonly long s_localPeerID = 1L;

    private uint m_nextUid = 1u;
    private readonly Dictionary<ZDOID, ZDO> m_objectsByID = new Dictionary<ZDOID, ZDO>();

    public static ZDOMan instance
    {
        get
        {
            if (s_instance == null)
            {
                s_instance = new ZDOMan();
            }
            return s_instance;
        }
    }

    public static long GetLocalPeerID()
    {
        return s_localPeerID;
    }

    /// <summary>
    /// Each ID pairs the fixed local peer ID with a counter that starts at 1. The ZDO lives only in
    /// this dictionary, with no sync to peers and no save.
    /// </summary>
    public ZDO CreateNewZDO(Vector3 position, int prefabHash = 0)
    {
        ZDO zdo = new ZDO();
        zdo.m_uid = new ZDOID(s_localPeerID, m_nextUid++);
        zdo.SetPosition(position);
        zdo.SetPrefab(prefabHash);
        zdo.SetOwner(s_localPeerID);
        m_objectsByID[zdo.m_uid] = zdo;
        return zdo;
    }

    public ZDO GetZDO(ZDOID id)
    {
        ZDO zdo;
        return m_objectsByID.TryGetValue(id, out zdo) ? zdo : null;
    }

    public void DestroyZDO(ZDO zdo)
    {
        if (zdo != null)
        {
            m_objectsByID.Remove(zdo.m_uid);
        }
    }
}

public partial class ZNetView : MonoBehaviour
{
    internal static ZDO s_pendingZdo;

    public bool m_persistent;
    public bool m_distant;
    public ZDO.ObjectType m_type;

    private ZDO m_zdo;
    private Dictionary<int, Delegate> m_functions = new Dictionary<int, Delegate>();

    public virtual void Awake()
    {
        // A copy starts with its own object data and no handlers, as a new network object does.
        m_zdo = null;
        m_functions = new Dictionary<int, Delegate>();
        if (s_pendingZdo != null)
        {
            m_zdo = s_pendingZdo;
            s_pendingZdo = null;
            RegisterInstance();
        }
    }

    public virtual void OnDestroy()
    {
        if (m_zdo != null && ZNetScene.instance != null)
        {
            ZNetScene.instance.m_instances.Remove(m_zdo);
        }
    }

    private void RegisterInstance()
    {
        if (ZNetScene.instance != null && m_zdo != null)
        {
            ZNetScene.instance.m_instances[m_zdo] = this;
        }
    }

    /// <summary>
    /// A view made without a pending ZDO gets one here on its first call, so IsValid never returns
    /// false; the game creates the ZDO in Awake, and its IsValid only checks it.
    /// </summary>
    public ZDO GetZDO()
    {
        if (m_zdo == null)
        {
            int prefab = Utils.GetPrefabName(gameObject).GetStableHashCode();
            m_zdo = ZDOMan.instance.CreateNewZDO(transform.position, prefab);
            m_zdo.SetRotation(transform.rotation);
            m_zdo.Type = m_type;
            m_zdo.Persistent = m_persistent;
            m_zdo.Distant = m_distant;
            RegisterInstance();
        }
        return m_zdo;
    }

    public bool IsValid()
    {
        return GetZDO() != null;
    }

    /// <summary>
    /// Always true here; the game compares the ZDO's owner with the local peer.
    /// </summary>
    public bool IsOwner()
    {
        return true;
    }

    public void ClaimOwnership()
    {
        GetZDO().SetOwner(ZDOMan.GetLocalPeerID());
    }

    public void Destroy()
    {
        if (ZNetScene.instance != null)
        {
            ZNetScene.instance.Destroy(gameObject);
        }
        else
        {
            UnityEngine.Object.Destroy(gameObject);
        }
    }

    public void Register(string name, Action<long> f) { m_functions[name.GetStableHashCode()] = f; }
    public void Register<T>(string name, Action<long, T> f) { m_functions[name.GetStableHashCode()] = f; }
    public void Register<T, U>(string name, Action<long, T, U> f) { m_functions[name.GetStableHashCode()] = f; }

    public void InvokeRPC(string method, params object[] parameters)
    {
        InvokeRPC(ZNetView.Everybody, method, parameters);
    }

    /// <summary>
    /// Ignores targetID and calls only this view's own handler, at once; the game routes the call
    /// through ZRoutedRpc to the target peers. An unregistered name does nothing.
    /// </summary>
    public void InvokeRPC(long targetID, string method, params object[] parameters)
    {
        Delegate f;
        if (m_functions.TryGetValue(method.GetStableHashCode(), out f))
        {
            ZRoutedRpc.Deliver(f, ZDOMan.GetLocalPeerID(), parameters);
        }
    }

    public static long Everybody = 0L;
}

public partial class ZRoutedRpc
{
    public static ZRoutedRpc instance;
    public static long Everybody = 0L;

    private readonly Dictionary<int, Delegate> m_functions = new Dictionary<int, Delegate>();

    public ZRoutedRpc(bool server = true)
    {
        instance = this;
    }

    public void Register(string name, Action<long> f) { m_functions[name.GetStableHashCode()] = f; }
    public void Register<T>(string name, Action<long, T> f) { m_functions[name.GetStableHashCode()] = f; }
    public void Register<T, U>(string name, Action<long, T, U> f) { m_functions[name.GetStableHashCode()] = f; }
    public void Register<T, U, V>(string name, Action<long, T, U, V> f) { m_functions[name.GetStableHashCode()] = f; }

    public void InvokeRoutedRPC(long targetPeerID, string methodName, params object[] parameters)
    {
        InvokeRoutedRPC(targetPeerID, ZDOID.None, methodName, parameters);
    }

    /// <summary>
    /// Ignores targetPeerID, so every call runs in this process, either on the view found for
    /// targetZDO or on a handler registered here.
    /// </summary>
    public void InvokeRoutedRPC(long targetPeerID, ZDOID targetZDO, string methodName, params object[] parameters)
    {
        if (!targetZDO.IsNone())
        {
            ZDO zdo = ZDOMan.instance.GetZDO(targetZDO);
            ZNetView view = zdo != null && ZNetScene.instance != null ? ZNetScene.instance.FindInstance(zdo) : null;
            if (view != null)
            {
                view.InvokeRPC(methodName, parameters);
            }
            return;
        }
        Delegate f;
        if (m_functions.TryGetValue(methodName.GetStableHashCode(), out f))
        {
            Deliver(f, ZDOMan.GetLocalPeerID(), parameters);
        }
    }

    // Calls a registered handler with the sender first, converting plain values to the handler's parameter types.
    internal static void Deliver(Delegate f, long sender, object[] parameters)
    {
        f.DynamicInvoke(BuildArgs(sender, parameters ?? new object[0], f));
    }

    private static object[] BuildArgs(long sender, object[] parameters, Delegate f)
    {
        // Delegates may be closed over a target (instance methods and lambdas): the invoke list is the sender then the values.
        Type[] types = f.GetType().GetGenericArguments();
        object[] args = new object[parameters.Length + 1];
        args[0] = sender;
        for (int i = 0; i < parameters.Length; i++)
        {
            object value = parameters[i];
            Type want = i + 1 < types.Length ? types[i + 1] : (value != null ? value.GetType() : typeof(object));
            if (value != null && !want.IsInstanceOfType(value) && value is IConvertible && typeof(IConvertible).IsAssignableFrom(want))
            {
                value = Convert.ChangeType(value, want);
            }
            else if (value is ZPackage && want == typeof(ZPackage))
            {
                value = new ZPackage(((ZPackage)value).GetArray());
            }
            args[i + 1] = value;
        }
        return args;
    }
}

public partial class ZPackage
{
    private MemoryStream m_stream = new MemoryStream();
    private BinaryWriter m_writer;
    private BinaryReader m_reader;

    public ZPackage()
    {
        m_writer = new BinaryWriter(m_stream);
        m_reader = new BinaryReader(m_stream);
    }

    public ZPackage(byte[] data) : this()
    {
        m_writer.Write(data);
        m_stream.Position = 0;
    }



    public byte[] GetArray()
    {
        m_writer.Flush();
        return m_stream.ToArray();
    }

    public void Clear()
    {
        m_stream.SetLength(0);
    }
}
