// Replacement for Jotunn's CraftingStations: the prefab names of the game's crafting stations.
namespace Jotunn.Configs
{
    public static partial class CraftingStations
    {
        public static string Workbench => "piece_workbench";
        public static string Forge => "forge";
        public static string Cauldron => "piece_cauldron";
    }
}
