// Stand-in for HarmonyX's Harmony.PatchAll(Type), the one member Lib.Harmony (the real library used here) lacks:
// it hands on to Lib.Harmony's CreateClassProcessor(type).Patch().
using System;

namespace HarmonyLib
{
    public static partial class HarmonyXExtensions
    {
        public static void PatchAll(this Harmony harmony, Type type) => harmony.CreateClassProcessor(type).Patch();
    }
}
