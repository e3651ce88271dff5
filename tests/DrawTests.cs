// J8-J11: the route in the world, on the phone map, on the minimap, and on the HUD.
using System.Linq;
using ClearMinimap;
using Il2CppScheduleOne.DevUtilities;
using Il2CppScheduleOne.Map;
using Il2CppScheduleOne.UI.Compass;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace LannoVio.Tests;

/// <summary>
/// Checks each place the route is drawn: the world line and beacon, the phone map's segments and
/// marker, the minimap overlay and the HUD with its compass element. Settings change through
/// GpsMod.Cfg.Set. Drawn state is read at once, except for the HUD and compass, which are read
/// after a frame.
/// </summary>
public class DrawTests
{
    /// <summary>
    /// Turns RoadNetworkAlways off so the route is planned as a walk, then runs one frame.
    /// </summary>
    private static GpsCore WalkTo(Vector3 destination)
    {
        GpsCore core = World.Start();
        GpsMod.Cfg.RoadNetworkAlways.Value = false;
        core.SetDestinationWorld(destination, "Shop");
        World.Frames(1);
        return core;
    }

    [Fact]
    public void WorldLineFollowsTheSettingsAndShowsOnlyTheDrawDistanceAhead()
    {
        GpsCore core = WalkTo(new Vector3(100f, 0f, 12f));
        LineRenderer line = World.Find("GPS_RouteLine").GetComponent<LineRenderer>();
        LineRenderer beam = World.Find("GPS_Beacon").GetComponent<LineRenderer>();
        Assert.True(line.enabled && beam.enabled);
        Assert.Equal(GpsMod.Cfg.ParseLineColor(), line.startColor);
        Assert.Equal(0.6f, line.startWidth);
        Assert.Equal(LineAlignment.TransformZ, line.alignment);
        // Every line point sits 0.25 above the ground, where the destination's y is 0.
        Assert.All(World.Positions(line), p => Assert.Equal(0.25f, p.y, 0.001f));
        Assert.Equal(new Vector3(100f, 150f, 12f), beam.GetPosition(1));

        GpsMod.Cfg.Set(GpsMod.Cfg.MaxDrawDistance, 50f);
        Vector3[] shown = World.Positions(line);
        // Summing the gaps between successive shown points gives the drawn length: 50, within
        // 0.01.
        Assert.Equal(50f, shown.Zip(shown.Skip(1), Vector3.Distance).Sum(), 0.01f);

        // No frame runs before the material, the alignment and the beacon are read, so Set applies
        // each change at once.
        GpsMod.Cfg.Set(GpsMod.Cfg.DrawThroughWalls, true);
        GpsMod.Cfg.Set(GpsMod.Cfg.FlatLine, false);
        GpsMod.Cfg.Set(GpsMod.Cfg.ShowBeacon, false);
        Assert.Equal(8, line.material.GetInt("_ZTest"));
        Assert.Equal(LineAlignment.View, line.alignment);
        Assert.False(beam.enabled);

        core.ClearRoute("test");
        Assert.False(line.enabled);
    }

    [Fact]
    public void PhoneMapShowsSegmentsAndMarkerAtTheSetWidthUntilHiddenOrCleared()
    {
        GpsCore core = WalkTo(new Vector3(120f, 0f, 40f));
        RectTransform marker = World.Find("GPS_MapDestination").GetComponent<RectTransform>();
        // GetComponentsInChildren(true) also returns inactive images, so the activeSelf filter is
        // what keeps hidden segments out of the count.
        Image[] segments() => World.Find("GPS_MapLayer").GetComponentsInChildren<Image>(true).Where(i => i.name.StartsWith("GPS_MapSeg") && i.gameObject.activeSelf).ToArray();
        Assert.NotEmpty(segments());
        Assert.Equal(Singleton<MapPositionUtility>.Instance.GetMapPosition(new Vector3(120f, 0f, 40f)), marker.anchoredPosition);
        // At the default 6 m a segment is 12 high, and 10 m gives 20: the height is twice the
        // width setting.
        Assert.Equal(6f * 2f, segments()[0].rectTransform.sizeDelta.y);

        GpsMod.Cfg.Set(GpsMod.Cfg.MapLineWidthMeters, 10f);
        Assert.Equal(20f, segments()[0].rectTransform.sizeDelta.y);

        GpsMod.Cfg.Set(GpsMod.Cfg.ShowOnMap, false);
        // Hiding deactivates the segments and the marker; switching it back on restores the
        // segments without a new route.
        Assert.Empty(segments());
        Assert.False(marker.gameObject.activeSelf);
        GpsMod.Cfg.Set(GpsMod.Cfg.ShowOnMap, true);
        Assert.NotEmpty(segments());

        core.ClearRoute("test");
        Assert.Empty(segments());
        Assert.False(marker.gameObject.activeSelf);
    }

    [Fact]
    public void MinimapGetsClippedSegmentsAndAMarkerPulledToTheEdge()
    {
        GpsCore core = WalkTo(new Vector3(50f, 0f, 20f));
        MinimapView view = new GameObject("Minimap").AddComponent<MinimapView>();
        view.draw_content(new Rect(0f, 0f, 200f, 200f), true);
        // The same list is read after each draw_content. Its last entry is the destination marker,
        // and the others are route segments 4 high.
        var drawn = view.overlay.Drawn;
        Assert.True(drawn.Count >= 2);
        Assert.All(drawn.Take(drawn.Count - 1), d => Assert.Equal(4f, d.Rect.height));
        // 220 m across 200 px, map y pointing down: (50, 10) m from the player is (45.5, -9.1) px.
        Rect inside = drawn.Last().Rect;
        Assert.Equal(11f, inside.width);
        Assert.Equal(145.45f, inside.center.x, 0.05f);
        Assert.Equal(90.91f, inside.center.y, 0.05f);

        core.SetDestinationWorld(new Vector3(200f, 0f, -100f), "Far");
        view.draw_content(new Rect(0f, 0f, 200f, 200f), true);
        // When the destination is far off, the marker shrinks from 11 to 8 px wide, and its centre
        // sits 92 px right of the view's centre, inside the 100 px half-width.
        Rect edge = drawn.Last().Rect;
        Assert.Equal(8f, edge.width);
        Assert.Equal(100f + 92f, edge.center.x, 0.05f);

        GpsMod.Cfg.ShowOnMinimap.Value = false;
        view.draw_content(new Rect(0f, 0f, 200f, 200f), true);
        Assert.Empty(drawn);
    }

    [Fact]
    public void HudShowsDistanceAndEtaAndTheCompassMarkerWhileEnabled()
    {
        GpsCore core = WalkTo(new Vector3(100f, 0f, 12f));
        Text hud = World.Find("GPS_HudText").GetComponent<Text>();
        Assert.True(hud.gameObject.activeInHierarchy);
        // 108 m matches the planner tests' walking route to this point: 3 + 100 + 5 m.
        Assert.Equal("108 m  ·  31 s", hud.text);
        // The same walking route from a vehicle: the ETA is at driving speed.
        Il2CppScheduleOne.PlayerScripts.Player.Local.CurrentVehicle = Object.FindObjectOfType<Il2CppScheduleOne.Vehicles.LandVehicle>();
        World.Frames(1);
        Assert.Equal("108 m  ·  9 s", hud.text);
        var compass = Singleton<CompassManager>.Instance.Elements;
        Assert.Equal(new Vector3(100f, 0f, 12f), Assert.Single(compass).Transform.position);

        GpsMod.Cfg.Set(GpsMod.Cfg.ShowHud, false);
        GpsMod.Cfg.Set(GpsMod.Cfg.ShowOnCompass, false);
        World.Frames(1);
        Assert.False(hud.gameObject.activeInHierarchy);
        // After a frame with both off, the text is hidden and the element is gone. Turning the
        // compass back on restores the element, and ClearRoute removes it at once.
        Assert.Empty(compass);

        GpsMod.Cfg.Set(GpsMod.Cfg.ShowOnCompass, true);
        World.Frames(1);
        Assert.Single(compass);
        core.ClearRoute("test");
        Assert.Empty(compass);
    }

    /// <summary>
    /// 999.4 m still rounds to 999 m, while 1250 m shows in kilometres with one decimal.
    /// </summary>
    [Theory]
    [InlineData(0f, "0 m")]
    [InlineData(999.4f, "999 m")]
    [InlineData(1250f, "1.3 km")]
    public void DistanceIsInMetresThenKilometres(float meters, string text) => Assert.Equal(text, GpsHud.FormatDistance(meters));

    /// <summary>
    /// These cases round minutes up. 61 s gives 2 min. 3725 s, which is 62 min 5 s, gives 1 h 03
    /// min, with the minutes in two digits.
    /// </summary>
    [Theory]
    [InlineData(42f, "42 s")]
    [InlineData(61f, "2 min")]
    [InlineData(3725f, "1 h 03 min")]
    public void EtaIsInSecondsMinutesThenHours(float seconds, string text) => Assert.Equal(text, GpsHud.FormatEta(seconds));
}
