// Stand-ins for the game's Game, Menu, ZInput, TextInput, Terminal and Console classes, and GameHost: the start of one local game (server and client at once) and its console.
using System;
using System.Collections.Generic;
using UnityEngine;

public partial class Game : MonoBehaviour
{
    public static Game instance;
    public static int m_worldLevel;

    public GameObject m_playerPrefab;
    public float m_worldLevelGearBaseDamage = 8f;
    public bool m_started;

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

    private void Start()
    {
        m_started = true;
        if (m_playerPrefab == null && ZNetScene.instance != null)
        {
            m_playerPrefab = ZNetScene.instance.GetPrefab("Player");
        }
    }

    public Player SpawnPlayer(Vector3 spawnPoint)
    {
        if (m_playerPrefab == null && ZNetScene.instance != null)
        {
            m_playerPrefab = ZNetScene.instance.GetPrefab("Player");
        }
        if (m_playerPrefab == null)
        {
            return null;
        }
        GameObject go = UnityEngine.Object.Instantiate(m_playerPrefab, spawnPoint, Quaternion.identity);
        go.name = "Player";
        go.SetActive(true);
        Player player = go.GetComponent<Player>();
        if (player != null)
        {
            player.SetLocalPlayer();
            player.OnSpawned(false);
        }
        return player;
    }

    public void Logout(bool save = true, bool changeToStartScene = true)
    {
        // This stub only destroys the local player and ignores save and changeToStartScene,
        // whereas the game saves the profile and goes back to the start scene.
        if (Player.m_localPlayer != null)
        {
            UnityEngine.Object.Destroy(Player.m_localPlayer.gameObject);
        }
    }
}

public static partial class GameHost
{
    public static GameObject s_root;

    // Starts one local game: network, words, console, prefab registers, Game, then the local player.
    public static void Boot()
    {
        new WorldGenerator(1337);
        s_root = new GameObject("_GameMain");
        s_root.AddComponent<ZNet>();
        new ZRoutedRpc(true);
        Localization.instance.SetLanguage("English");
        s_root.AddComponent<Console>();
        s_root.AddComponent<Chat>();
        s_root.AddComponent<ZoneSystem>();
        s_root.AddComponent<EnvMan>();
        s_root.AddComponent<GameCamera>();

        GameObject gui = new GameObject("_GUI");
        gui.AddComponent<MessageHud>();
        gui.AddComponent<Hud>();
        gui.AddComponent<EnemyHud>();
        gui.AddComponent<InventoryGui>();
        gui.AddComponent<Minimap>();
        gui.AddComponent<StoreGui>();
        gui.AddComponent<TextsDialog>();

        GameObject scene = new GameObject("_ZNetScene");
        scene.AddComponent<ZNetScene>();
        GameObject objectDb = new GameObject("_ObjectDB");
        objectDb.AddComponent<ObjectDB>();

        GameObject gameObject = new GameObject("_Game");
        gameObject.AddComponent<Game>();
        EngineLoop.Step(0.02f);

        Game.instance.SpawnPlayer(new Vector3(0f, 30f, 0f));
        EngineLoop.Step(0.02f);
    }

    public static void RunFrames(int count, float deltaTime = 0.02f)
    {
        for (int i = 0; i < count; i++)
        {
            EngineLoop.Step(deltaTime);
        }
    }

    public static bool RunConsoleLine(string line)
    {
        if (Console.instance == null)
        {
            return false;
        }
        return Console.instance.TryRunCommand(line, false, false);
    }
}

public partial class Menu : MonoBehaviour
{

    /// <summary>
    /// This always returns false here, whereas the game reports whether its pause menu is open.
    /// </summary>
    public static bool IsVisible()
    {
        return false;
    }
}

// The game's buttons on their default keys and mouse buttons.
public static partial class ZInput
{
    /// <summary>
    /// The keys are fixed here, with no rebinding and no gamepad, whereas the game reads the
    /// player's own key bindings.
    /// </summary>
    private static readonly Dictionary<string, KeyCode> s_buttons = new Dictionary<string, KeyCode>
    {
        { "Forward", KeyCode.W }, { "Backward", KeyCode.S }, { "Left", KeyCode.A }, { "Right", KeyCode.D },
        { "Attack", KeyCode.Mouse0 }, { "SecondaryAttack", KeyCode.Mouse2 }, { "Block", KeyCode.Mouse1 },
        { "Jump", KeyCode.Space }, { "Crouch", KeyCode.LeftControl }, { "Run", KeyCode.LeftShift }
    };

    public static bool GetButton(string name)
    {
        KeyCode key;
        return s_buttons.TryGetValue(name, out key) && Input.GetKey(key);
    }

    public static bool GetButtonDown(string name)
    {
        KeyCode key;
        return s_buttons.TryGetValue(name, out key) && Input.GetKeyDown(key);
    }
}

public static partial class TextInput
{
    /// <summary>
    /// This always returns false here, whereas the game reports whether its text entry dialog is
    /// open.
    /// </summary>
    public static bool IsVisible()
    {
        return false;
    }
}

public partial class Terminal : MonoBehaviour
{
    public partial class ConsoleEventArgs
    {
        public string[] Args;
        public string FullLine;
        public Terminal Context;

        public ConsoleEventArgs(string line, Terminal context)
        {
            FullLine = line;
            Context = context;
            Args = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        }
    }

    public delegate List<string> ConsoleOptionsFetcher();

    public partial class ConsoleCommand
    {
        public string Command;
        public string Description;
        public bool IsCheat;
        public bool IsNetwork;
        public bool OnlyServer;
        public bool IsSecret;
        public bool AllowInDevBuild;
        public bool RemoteCommand;
        public bool OnlyAdmin;
        public ConsoleOptionsFetcher m_tabOptionsFetcher;
        private readonly Action<ConsoleEventArgs> m_action;

        public ConsoleCommand(string command, string description, Action<ConsoleEventArgs> action, bool isCheat = false, bool isNetwork = false, bool onlyServer = false, bool isSecret = false, bool allowInDevBuild = false, ConsoleOptionsFetcher optionsFetcher = null, bool alwaysRefreshTabOptions = false, bool remoteCommand = false, bool onlyAdmin = false)
        {
            Command = command.ToLowerInvariant();
            Description = description;
            m_action = action;
            IsCheat = isCheat;
            IsNetwork = isNetwork;
            OnlyServer = onlyServer;
            IsSecret = isSecret;
            AllowInDevBuild = allowInDevBuild;
            m_tabOptionsFetcher = optionsFetcher;
            RemoteCommand = remoteCommand;
            OnlyAdmin = onlyAdmin;
            commands[Command] = this;
        }

        public bool IsValid(Terminal context, bool skipAllowedCheck = false)
        {
            // This stub checks only the cheat flag and ignores context and skipAllowedCheck,
            // whereas the game also weighs flags such as OnlyServer and OnlyAdmin.
            return !IsCheat || m_cheat;
        }

        public void RunAction(ConsoleEventArgs args)
        {
            if (m_action != null)
            {
                m_action(args);
            }
        }
    }

    public static Dictionary<string, ConsoleCommand> commands = new Dictionary<string, ConsoleCommand>();
    public static bool m_cheat;
    private static bool s_defaultsAdded;

    public List<string> m_history = new List<string>();

    public static void InitTerminal()
    {
        if (s_defaultsAdded)
        {
            return;
        }
        s_defaultsAdded = true;
        new ConsoleCommand("help", "Shows the commands", args =>
        {
            List<string> names = new List<string>(commands.Keys);
            names.Sort(StringComparer.Ordinal);
            foreach (string name in names)
            {
                ConsoleCommand cmd = commands[name];
                if (!cmd.IsSecret)
                {
                    args.Context.AddString(name + " - " + cmd.Description);
                }
            }
        });
        new ConsoleCommand("devcommands", "Toggles cheats", args =>
        {
            m_cheat = !m_cheat;
            args.Context.AddString("Dev commands: " + m_cheat);
        });
    }

    public virtual void Awake()
    {
        InitTerminal();
    }

    public bool TryRunCommand(string text, bool silentFail = false, bool skipAllowedCheck = false)
    {
        if (string.IsNullOrWhiteSpace(text))
        {
            return false;
        }
        m_history.Add(text);
        ConsoleEventArgs args = new ConsoleEventArgs(text.Trim(), this);
        ConsoleCommand command;
        if (args.Args.Length == 0 || !commands.TryGetValue(args.Args[0].ToLowerInvariant(), out command))
        {
            if (!silentFail)
            {
                AddString("Unknown command");
            }
            return false;
        }
        if (!command.IsValid(this, skipAllowedCheck))
        {
            AddString("'" + command.Command + "' is a cheat command: type devcommands first");
            return false;
        }
        command.RunAction(args);
        return true;
    }

    public virtual void AddString(string text)
    {
        m_history.Add(text);
        System.Console.WriteLine(text);
    }
}

public partial class Console : Terminal
{
    public static Console instance;

    private bool m_visible;

    public override void Awake()
    {
        base.Awake();
        instance = this;
    }

    public static bool IsVisible()
    {
        // Nothing in this stub sets m_visible, so this always returns false, whereas the game
        // shows the console on a key press.
        return instance != null && instance.m_visible;
    }

    public void Print(string text)
    {
        AddString(text);
    }
}
