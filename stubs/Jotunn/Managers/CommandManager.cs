// Replacement for Jotunn's CommandManager: registers the plugin's console commands into the game's Terminal.
using System;
using System.Collections.Generic;
using Jotunn.Entities;

namespace Jotunn.Managers
{
    public partial class CommandManager
    {
        private static CommandManager s_instance;

        static CommandManager()
        {
            Main.EnsureStarted();
        }

        public static CommandManager Instance
        {
            get
            {
                Main.EnsureStarted();
                if (s_instance == null)
                {
                    s_instance = new CommandManager();
                }
                return s_instance;
            }
        }

        /// <summary>
        /// Forgets everything after the engine has destroyed all objects.
        /// </summary>

        private readonly List<ConsoleCommand> m_commands = new List<ConsoleCommand>();
        private readonly Dictionary<string, Terminal.ConsoleCommand> m_gameCommands = new Dictionary<string, Terminal.ConsoleCommand>();

        public void AddConsoleCommand(ConsoleCommand cmd)
        {
            if (cmd == null || string.IsNullOrEmpty(cmd.Name))
            {
                return;
            }
            foreach (ConsoleCommand existing in m_commands)
            {
                if (string.Equals(existing.Name, cmd.Name, StringComparison.OrdinalIgnoreCase))
                {
                    JotunnLog.Warning("Console command already added: " + cmd.Name);
                    return;
                }
            }
            m_commands.Add(cmd);
            Register(cmd);
        }

        /// <summary>
        /// Puts every command into the game's command table again, e.g. after the console
        /// has been set up anew.
        /// </summary>
        internal void RegisterAll()
        {
            foreach (ConsoleCommand cmd in m_commands)
            {
                Register(cmd);
            }
        }

        private void Register(ConsoleCommand cmd)
        {
            string name = cmd.Name.ToLowerInvariant();
            Terminal.ConsoleCommand existing;
            Terminal.ConsoleCommand mine;
            if (Terminal.commands.TryGetValue(name, out existing) && m_gameCommands.TryGetValue(name, out mine) && existing == mine)
            {
                return;
            }
            Terminal.ConsoleCommand gameCommand = new Terminal.ConsoleCommand(name, cmd.Help, args => Run(cmd, args), cmd.IsCheat);
            m_gameCommands[name] = gameCommand;
            Terminal.commands[name] = gameCommand;
        }

        private static void Run(ConsoleCommand cmd, Terminal.ConsoleEventArgs args)
        {
            string[] words = args != null && args.Args != null ? args.Args : new string[0];
            string[] rest = new string[Math.Max(0, words.Length - 1)];
            Array.Copy(words, words.Length - rest.Length, rest, 0, rest.Length);
            cmd.Run(rest);
        }
    }
}
