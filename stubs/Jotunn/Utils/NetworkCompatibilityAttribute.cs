// Replacement for Jotunn's NetworkCompatibility attribute: how strictly peers must share the plugin and its version.
using System;

namespace Jotunn.Utils
{
    public enum CompatibilityLevel
    {
        NotEnforced,
        EveryoneMustHaveMod
    }

    /// <summary>
    /// Only None and Minor exist here, while Jotunn's VersionStrictness also has Major and Patch.
    /// </summary>
    public enum VersionStrictness
    {
        None,
        Minor
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public partial class NetworkCompatibilityAttribute : Attribute
    {
        public CompatibilityLevel EnforceModOnClients { get; set; }
        public VersionStrictness EnforceSameVersion { get; set; }

        public NetworkCompatibilityAttribute(CompatibilityLevel enforceModOnClients, VersionStrictness enforceSameVersion)
        {
            EnforceModOnClients = enforceModOnClients;
            EnforceSameVersion = enforceSameVersion;
        }
    }
}
