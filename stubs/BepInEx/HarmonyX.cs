// Replacement of the one member of HarmonyX (the Harmony fork that BepInEx ships) that src/ calls
// and that the real Lib.Harmony package lacks: UnpatchSelf removes every patch of this instance's id.
namespace HarmonyLib
{
    public static partial class HarmonyXExtensions
    {
        public static void UnpatchSelf(this Harmony harmony)
        {
            harmony.UnpatchAll(harmony.Id);
        }
    }
}
