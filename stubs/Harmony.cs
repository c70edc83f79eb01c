// Stand-in for HarmonyX, BepInEx's Harmony: its UnpatchSelf, handed on to Lib.Harmony.
namespace HarmonyLib;

public static class HarmonyX
{
    // Retire les greffes de cette instance seulement : UnpatchAll sans id retirerait celles de tous les mods.
    public static void UnpatchSelf(this Harmony harmony)
    {
        harmony.UnpatchAll(harmony.Id);
    }
}
