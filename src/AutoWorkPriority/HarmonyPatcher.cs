/*
 * Runs once at game startup and applies every Harmony patch in this assembly under one Harmony ID.
 */
using HarmonyLib;
using Verse;

namespace AutoWorkPriority
{
    [StaticConstructorOnStartup]
    public static class HarmonyPatcher
    {
        static HarmonyPatcher()
        {
            var harmony = new Harmony("com.solvoria.autoworkpriority");
            harmony.PatchAll();
        }
    }
}
