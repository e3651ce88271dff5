// Stand-in for the MelonLoader loader itself: what the game's launcher does to load a mod and pass it scene events.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace MelonLoader;

public static class MelonHost
{
    private static readonly List<MelonMod> s_mods = new List<MelonMod>();
    private static readonly MelonLogger.Instance s_log = new MelonLogger.Instance("MelonLoader");

    public static MelonMod Load(Assembly asm)
    {
        MelonInfoAttribute info = asm.GetCustomAttribute<MelonInfoAttribute>();
        if (info == null) throw new InvalidOperationException(asm.GetName().Name + " has no MelonInfo attribute.");
        s_log.Msg("Loading " + info.Name + " v" + info.Version + " by " + info.Author);

        MelonMod mod = (MelonMod)Activator.CreateInstance(info.SystemType);
        mod.LoggerInstance = new MelonLogger.Instance(info.Name);
        mod.HarmonyInstance = new HarmonyLib.Harmony(asm.GetName().Name);
        s_mods.Add(mod);
        mod.OnInitializeMelon();
        return mod;
    }

    /// <summary>
    /// Only initialization and scene-initialized events reach mods in this stub; MelonLoader also
    /// calls per-frame and quit callbacks.
    /// </summary>
    public static void SceneInitialized(int buildIndex, string sceneName)
    {
        foreach (MelonMod mod in s_mods.ToArray())
            mod.OnSceneWasInitialized(buildIndex, sceneName);
    }
}
