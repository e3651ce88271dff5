using System;
using HarmonyLib;
using Il2CppScheduleOne.UI.Phone.Map;
using MelonLoader;

[assembly: MelonInfo(typeof(LannoVio.GpsMod), "LannoVio", "1.0.0", "LannoVio")]
[assembly: MelonGame("TVGS", "Schedule I")]

namespace LannoVio;

/// <summary>
/// The mod's entry point: MelonLoader creates it, it makes the settings, hooks the phone map and the
/// minimap, and starts the GPS controller once the game world exists.
/// </summary>
public class GpsMod : MelonMod
{
    internal static MelonLogger.Instance Log;
    internal static GpsConfig Cfg;

    public override void OnInitializeMelon()
    {
        Log = LoggerInstance;
        Cfg = new GpsConfig();

        // The map overlay learns about the phone's Map app only through this hook; without it map
        // clicks still work once the app's singleton exists.
        try
        {
            HarmonyInstance.Patch(AccessTools.Method(typeof(MapApp), nameof(MapApp.SetOpen)),
                postfix: new HarmonyMethod(typeof(GpsMod), nameof(MapAppSetOpenPostfix)));
        }
        catch (Exception ex)
        {
            Log.Warning("MapApp.SetOpen hook failed: " + ex.Message);
        }
        MinimapBridge.TryPatch(HarmonyInstance);
        Log.Msg("Initialized.");
    }

    public override void OnSceneWasInitialized(int buildIndex, string sceneName)
    {
        // Only the main scene has a player, a map and roads; menus get no GPS.
        if (sceneName == "Main") GpsController.EnsureCreated();
    }

    internal static void Verbose(string message)
    {
        if (Cfg != null && Cfg.VerboseLogging.Value) Log.Msg(message);
    }

    private static void MapAppSetOpenPostfix(MapApp __instance, bool open) => MapOverlay.OnMapAppSetOpen(__instance, open);
}

/// <summary>How a route was found: on foot over the NavMesh, or along the vehicle road graph.</summary>
internal enum RouteMode
{
    Walk,
    Drive,
}
