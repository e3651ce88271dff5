// J12-J14: the phone app's icon, status, destination list and settings controls.
using System.IO;
using System.Linq;
using Il2CppScheduleOne.Map;
using Il2CppScheduleOne.NPCs;
using S1API.PhoneApp;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace LannoVio.Tests;

/// <summary>
/// Drives the phone app through the World helper. Each test starts the world, opens the app, and
/// taps or searches by visible text. It then checks the status line, the destination list,
/// GpsCore's route or the GpsMod.Cfg values. Settings changed through the controls are checked in
/// memory, on the drawn LineRenderer and in the saved config file.
/// </summary>
public class AppTests
{
    /// <summary>
    /// Runs one frame after opening, before any caller reads the app's texts or taps its controls.
    /// </summary>
    private static GpsCore OpenApp()
    {
        GpsCore core = World.Start();
        PhoneAppHost.Open(World.App);
        World.Frames(1);
        return core;
    }

    [Fact]
    public void AppHasItsIconAndSectionsAndRefreshesItsStatus()
    {
        GpsCore core = OpenApp();
        Assert.Same(GpsIcon.Get(), World.Find("LannoVio_Icon").GetComponent<Image>().sprite);
        string[] texts = World.Texts.Select(t => t.text).ToArray();
        Assert.Subset(texts.ToHashSet(), new[] { "ROUTE", "DESTINATIONS", "LOOK", "MAP & HUD", "ROUTING" }.ToHashSet());
        Assert.Equal("No destination", World.Status().title);

        core.SetDestinationWorld(new Vector3(120f, 0f, 40f), "Taco Ticklers");
        // The status is read only after 30 frames, here and after each later change of route.
        World.Frames(30);
        // A road-graph route, but on foot: the ETA is at walking speed.
        Assert.Equal(("Taco Ticklers", "160 m  ·  ETA 46 s  ·  Road network"), World.Status());

        World.Tap("Clear route");
        World.Frames(30);
        Assert.Equal("No destination", World.Status().title);

        // RoadNetworkAlways is off and the player is on foot, so a walking plan is made, and the
        // status reports a retry. The title shows Map pin, not the label "test" passed to
        // SetDestination.
        GpsMod.Cfg.RoadNetworkAlways.Value = false;
        core.SetDestination(new Vector2(1000f, 1000f), "test");
        World.Frames(30);
        Assert.Equal(("Map pin", "No route found yet - retrying..."), World.Status());

        // The re-route log line is checked only with VerboseLogging on.
        GpsMod.Cfg.VerboseLogging.Value = true;
        World.Tap("Clear route", "Re-route");
        Assert.Contains("Recalculating route (re-route)", World.Log.ToString());
    }

    [Fact]
    public void DestinationListOffersYourVehicleAndPinsAndPeopleOnlyWhenSearching()
    {
        GpsCore core = OpenApp();
        Assert.Empty(World.Places());
        // The button's count of 7 is taken before those filters, which leave 5 rows.
        World.Tap("Show nearby (7)");
        // Nearest first; the duplicate Motel, the pin you stand on, the unexpanded token and the
        // inactive pin are left out, and so are people.
        Assert.Equal(new[] { "Your vehicle", "Motel", "Warehouse", "Gas-Mart", "Taco Ticklers" }, World.Places());

        World.Search("kyle");
        Assert.Equal(new[] { "Kyle Cooley  (person)" }, World.Places());
        World.Search("zzz");
        Assert.Equal(new[] { "Nothing matches \"zzz\"." }, World.Places());
        // Clearing the search with X brings back the 5 nearby rows.
        World.Tap("Search places & people...", "X");
        Assert.Equal(5, World.Places().Length);

        World.Tap("Motel", "Go");
        Assert.Equal("Motel", core.DestinationLabel);

        // Choosing a person makes the route follow that NPC: after he moves and 60 frames run, the
        // route's destination is his new position.
        World.Search("benji");
        World.Tap("Benji Coleman  (person)", "Go");
        NPC benji = NPCManager.NPCRegistry.First(n => n.FullName == "Benji Coleman");
        benji.Movement.transform.position = new Vector3(30f, 0f, -30f);
        World.Frames(60);
        core.TryGetMinimapRoute(out _, out _, out Vector3 dest, out _, out _);
        Assert.Equal(new Vector3(30f, 0f, -30f), dest);
    }

    [Fact]
    public void LongListsAreCutToTwentyOrThirtyRowsWithACount()
    {
        // Forty stalls are added before the app opens, which raises the nearby count from 7 to 47.
        World.Start();
        for (int i = 0; i < 40; i++)
        {
            var go = new GameObject("Stall");
            go.transform.position = new Vector3(-150f + i * 7f, 0f, 100f);
            go.AddComponent<POI>().MainText = "Stall " + i;
        }
        PhoneAppHost.Open(World.App);
        World.Frames(1);
        World.Tap("Show nearby (47)");
        // As 7 gave 5, the filters leave 45 of the 47: 20 are shown, plus one row counting the
        // other 25.
        Assert.Equal(21, World.Places().Length);
        Assert.Equal("+25 more - refine your search.", World.Places().Last());

        World.Search("stall");
        // A search for stall matches all 40 stalls, and the cap rises to 30 rows: 30 rows plus one
        // row counting the other 10.
        Assert.Equal(31, World.Places().Length);
        Assert.Equal("+10 more - refine your search.", World.Places().Last());
    }

    [Fact]
    public void ControlsChangeSavedSettingsAndWhatIsDrawnAtOnce()
    {
        GpsCore core = OpenApp();
        GpsMod.Cfg.RoadNetworkAlways.Value = false;
        core.SetDestinationWorld(new Vector3(100f, 0f, 12f), "Shop");
        LineRenderer line = World.Find("GPS_RouteLine").GetComponent<LineRenderer>();
        int changed = 0;
        void Count() => changed++;
        // Counts Changed events: one tap of a control gives 1, and the fourth control gives 4.
        GpsMod.Cfg.Changed += Count;
        try
        {
            World.Tap("Transparency", "+");
            Assert.Equal(1f, GpsMod.Cfg.LineOpacity.Value);
            Assert.Equal(1f, line.startColor.a);
            Assert.Equal(1, changed);
            // The new value is already in the config file, with no frame run.
            Assert.Contains("LineOpacity = 1", File.ReadAllText(World.ConfigFile));

            World.Tap("Line width", "-");
            // 0.4 is one step down from the 0.6 that the drawing tests read as the starting width.
            Assert.Equal(0.4f, line.startWidth);

            // The swatch is pressed by invoking its onClick. The chosen swatch then shows X, and
            // the others show nothing.
            World.Find("Swatch_Red").GetComponent<Button>().onClick.Invoke();
            Assert.Equal("#FF3B3B", GpsMod.Cfg.LineColor.Value);
            Assert.Equal("X", World.Find("Swatch_Red").GetComponentInChildren<Text>().text);
            Assert.Equal("", World.Find("Swatch_Cyan").GetComponentInChildren<Text>().text);

            World.Tap("Flat on the ground");
            Assert.Equal(LineAlignment.View, line.alignment);
            Assert.Equal(4, changed);
        }
        finally
        {
            // Cfg is reached through a static member, so the handler is removed even when an
            // assert fails.
            GpsMod.Cfg.Changed -= Count;
        }
    }

    [Fact]
    public void SteppersSnapToTheNearestPresetAndStopAtTheEnds()
    {
        OpenApp();
        GpsMod.Cfg.LineOpacity.Value = 0.33f;
        // 0.33 lies off the presets, and one step up gives 0.4.
        World.Tap("Transparency", "+");
        Assert.Equal(0.4f, GpsMod.Cfg.LineOpacity.Value);

        GpsMod.Cfg.RecalcInterval.Value = 5f;
        // At 5 s the + step leaves the value as it is, and the label still reads every 5 s.
        World.Tap("Refresh rate", "+");
        Assert.Equal(5f, GpsMod.Cfg.RecalcInterval.Value);
        Assert.Contains("every 5 s", World.Texts.Select(t => t.text));
    }
}
