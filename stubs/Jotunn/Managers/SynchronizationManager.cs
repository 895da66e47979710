// Replacement for Jotunn's SynchronizationManager: admin state and the configuration synchronisation event of the local game.
using System;

namespace Jotunn.Managers
{
    public partial class SynchronizationManager
    {
        private static SynchronizationManager s_instance;

        static SynchronizationManager()
        {
            Main.EnsureStarted();
        }

        public static SynchronizationManager Instance
        {
            get
            {
                Main.EnsureStarted();
                if (s_instance == null)
                {
                    s_instance = new SynchronizationManager();
                }
                return s_instance;
            }
        }

        /// <summary>
        /// Forgets everything after the engine has destroyed all objects.
        /// </summary>

        /// <summary>
        /// Fired when the server's admin-only settings have been received; the local game is
        /// its own server, so it fires once after the game starts.
        /// </summary>
        public static event EventHandler<ConfigurationSynchronizationEventArgs> OnConfigurationSynchronized;

        /// <summary>
        /// True when the local player may change admin-only settings: always on the local server.
        /// </summary>
        public bool PlayerIsAdmin
        {
            get { return ZNet.instance != null && ZNet.instance.IsServer(); }
        }

        internal static void FireConfigurationSynchronized(bool initial)
        {
            EventHandler<ConfigurationSynchronizationEventArgs> handler = OnConfigurationSynchronized;
            if (handler == null)
            {
                return;
            }
            foreach (Delegate d in handler.GetInvocationList())
            {
                try
                {
                    ((EventHandler<ConfigurationSynchronizationEventArgs>)d)(Instance, new ConfigurationSynchronizationEventArgs(initial));
                }
                catch (Exception ex)
                {
                    JotunnLog.Error("Exception in OnConfigurationSynchronized: " + ex);
                }
            }
        }
    }

    public partial class ConfigurationSynchronizationEventArgs : EventArgs
    {
        public bool InitialSynchronization { get; set; }

        public ConfigurationSynchronizationEventArgs(bool initialSynchronization)
        {
            InitialSynchronization = initialSynchronization;
        }
    }
}
