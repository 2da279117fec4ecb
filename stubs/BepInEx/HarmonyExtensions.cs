// Stand-in for HarmonyX's UnpatchSelf, which the mod loader ships and the real Lib.Harmony lacks:
// it removes every patch made under this Harmony instance's id.
namespace HarmonyLib
{
    public static class HarmonyExtensions
    {
        public static void UnpatchSelf(this Harmony harmony) => harmony.UnpatchAll(harmony.Id);
    }
}
