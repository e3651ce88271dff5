// Plays the hosts' part for the tests, as the example does: MelonLoader loads the mod once per run,
// and each test gets a freshly loaded Main scene, default settings and the phone app.
using System;
using System.IO;
using System.Linq;
using Il2CppScheduleOne;
using Il2CppScheduleOne.DevUtilities;
using Il2CppScheduleOne.Map;
using Il2CppScheduleOne.PlayerScripts;
using Il2CppScheduleOne.UI.Phone.Map;
using MelonLoader;
using S1API.PhoneApp;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LannoVio.Tests;

internal static class World
{
    /// <summary>
    /// Console output is redirected here in the static constructor; tests search it for log lines.
    /// </summary>
    public static readonly StringWriter Log = new();
    public static readonly string ConfigFile = Path.Combine(AppContext.BaseDirectory, "UserData", "MelonPreferences.cfg");

    /// <summary>
    /// Runs once per run, before the first use of World. The stale settings file is removed and
    /// Console is redirected before the mod loads, so its loading messages land in Log.
    /// </summary>
    static World()
    {
        if (File.Exists(ConfigFile)) File.Delete(ConfigFile);
        Console.SetOut(Log);
        // MultiMiniMap counts as installed: its assembly is loaded before the mod looks for it.
        System.Reflection.Assembly.Load("MultiMiniMap");
        MelonHost.Load(typeof(GpsMod).Assembly);
    }

    public static GpsCore Start()
    {
        // Entries are read through reflection so that every entry type can be handled the same
        // way; each Value is set back to DefaultValue.
        foreach (MelonPreferences_Entry e in GpsMod.Cfg.Category.Entries)
            e.GetType().GetProperty("Value").SetValue(e, e.GetType().GetProperty("DefaultValue").GetValue(e));
        if (File.Exists(ConfigFile)) File.Delete(ConfigFile);
        // A new game session: the phone and its apps are made anew.
        PhoneAppHost.DestroyApps();
        MainScene.Load();
        MelonHost.SceneInitialized(1, "Main");
        PhoneAppHost.CreateApps();
        // New devices drop any key or button still held by an earlier test.
        Mouse.current = new Mouse();
        Keyboard.current = new Keyboard();
        Log.GetStringBuilder().Clear();
        // One engine step runs before GpsCore.Instance is read and returned.
        Frames(1);
        return GpsCore.Instance;
    }

    public static void Frames(int count, float seconds = 0.02f)
    {
        // Each step advances by seconds; at the default 0.02, 50 frames make one second.
        for (int i = 0; i < count; i++) EngineLoop.Step(seconds);
    }

    public static Transform Player => Il2CppScheduleOne.PlayerScripts.Player.Local.transform;
    public static MapApp Map => PlayerSingleton<MapApp>.Instance;

    public static Vector2 ScreenOf(Vector3 world) =>
        Map.PoIContainer.TransformPoint(Singleton<MapPositionUtility>.Instance.GetMapPosition(world));

    /// <summary>
    /// Presses at press, holds for holdFrames frames, then releases at release and steps one more
    /// frame; when press and release differ, this makes a drag.
    /// </summary>
    public static void Click(Vector2 press, Vector2 release, bool right = false, int holdFrames = 1)
    {
        var button = right ? Mouse.current.rightButton : Mouse.current.leftButton;
        Mouse.current.position.value = press;
        button.isPressed = true;
        Frames(holdFrames);
        Mouse.current.position.value = release;
        button.isPressed = false;
        Frames(1);
    }

    public static void Press(Key key)
    {
        Keyboard.current[key].isPressed = true;
        Frames(1);
        // The key is released without another frame, so the next step sees it up.
        Keyboard.current[key].isPressed = false;
    }

    /// <summary>
    /// Inactive objects count too; the first match by name wins, or null when none match.
    /// </summary>
    public static GameObject Find(string name) => UnityEngine.Object.FindObjectsOfType<GameObject>(true).FirstOrDefault(g => g.name == name);

    public static Vector2 XZ(Vector3 v) => new(v.x, v.z);

    public static Vector3[] Positions(LineRenderer line) => Enumerable.Range(0, line.positionCount).Select(line.GetPosition).ToArray();

    // ---- the phone app ----

    public static PhoneApp App => PhoneAppHost.Apps.First(a => a is GpsPhoneApp);

    public static Text[] Texts => App.Container.GetComponentsInChildren<Text>(true);

    public static (string title, string detail) Status()
    {
        // Labels come in hierarchy order, and the two after "ROUTE" are taken as title and detail.
        Text[] labels = Texts.Where(t => t.name == "GPS_Label").ToArray();
        int route = Array.FindIndex(labels, t => t.text == "ROUTE");
        return (labels[route + 1].text, labels[route + 2].text);
    }

    // The nearest button around the text: the one labelled so, or the first one.
    public static void Tap(string text, string button = null)
    {
        // Climbs from the text through its parents until one holds a matching button, inactive
        // buttons included; with no button name, any button matches.
        for (Transform t = Texts.First(x => x.text == text).transform; ; t = t.parent)
        {
            Button found = t.GetComponentsInChildren<Button>(true)
                .FirstOrDefault(b => button == null || b.GetComponentInChildren<Text>(true).text == button);
            if (found == null) continue;
            found.onClick.Invoke();
            return;
        }
    }

    /// <summary>
    /// Gathers, in hierarchy order, the texts named "Name" or "GPS_Label" under the places list.
    /// </summary>
    public static string[] Places() => Find("GPS_Places").GetComponentsInChildren<Text>(true)
        .Where(t => t.name == "Name" || t.name == "GPS_Label").Select(t => t.text).ToArray();

    /// <summary>
    /// Setting text directly skips typing but changes the field's text.
    /// </summary>
    public static void Search(string query) => Find("GPS_Search").GetComponent<InputField>().text = query;
}
