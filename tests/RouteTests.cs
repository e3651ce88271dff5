// J2-J7: setting a destination from the phone map and keys, planning walking and road routes, upkeep.
using System.Linq;
using Il2Cpp;
using Il2CppPathfinding;
using Il2CppScheduleOne.DevUtilities;
using Il2CppScheduleOne.PlayerScripts;
using Il2CppScheduleOne.UI;
using Il2CppScheduleOne.Vehicles;
using Il2CppScheduleOne.Vehicles.AI;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

namespace LannoVio.Tests;

/// <summary>
/// Follows a route from choosing a destination to arrival. Map clicks and the clear key reach
/// GpsCore through World's input helpers. RoutePlanner is also called directly to check walking
/// plans and its road requests. The later tests follow GpsCore as the player moves, a road request
/// stalls, a plan is replaced or a followed target moves.
/// </summary>
public class RouteTests
{
    /// <summary>
    /// Takes only the destination out of TryGetMinimapRoute and ignores whether a route exists.
    /// </summary>
    private static Vector3 Destination(GpsCore core)
    {
        core.TryGetMinimapRoute(out _, out _, out Vector3 dest, out _, out _);
        return dest;
    }

    [Fact]
    public void LeftClickOnTheOpenMapSetsADestinationSnappedToTheNavMesh()
    {
        GpsCore core = World.Start();
        World.Map.SetOpen(true);
        // Between the grass and the island there is ground but no NavMesh: the pin moves to the grass edge.
        Vector2 at = World.ScreenOf(new Vector3(5f, 0f, 172f));
        World.Click(at, at);
        World.Frames(1);
        Assert.True(core.HasDestination);
        // A pin set by a map click has an empty label.
        Assert.Equal("", core.DestinationLabel);
        Assert.Equal(new Vector3(5f, 0f, 150f), Destination(core));
        Assert.True(core.TryGetMinimapRoute(out var points, out _, out _, out _, out _));
        Assert.True(points.Count >= 2);
    }

    [Fact]
    public void DragsLongPressesPressesOffTheMapAndAClosedMapSetNothing()
    {
        GpsCore core = World.Start();
        Vector2 at = World.ScreenOf(new Vector3(50f, 0f, 20f));
        // The map is still closed here, so the click sets nothing.
        World.Click(at, at);
        Assert.False(core.HasDestination);

        World.Map.SetOpen(true);
        // Three more tries on the open map: a release 9 px from the press, a press held for 40
        // frames, and a press at (10, 10) released on the map point. None of them sets a
        // destination.
        World.Click(at, at + new Vector2(9f, 0f));
        World.Click(at, at, holdFrames: 40);
        World.Click(new Vector2(10f, 10f), at);
        Assert.False(core.HasDestination);
    }

    [Fact]
    public void RightClickClearsByDefaultAndSetsWhenConfigured()
    {
        GpsCore core = World.Start();
        World.Map.SetOpen(true);
        Vector2 at = World.ScreenOf(new Vector3(50f, 0f, 20f));
        core.SetDestinationWorld(new Vector3(120f, 0f, 40f), "Taco Ticklers");
        // By default, a right click on the open map clears the destination set just before.
        World.Click(at, at, right: true);
        Assert.False(core.HasDestination);

        GpsMod.Cfg.RightClickAction.Value = "set";
        World.Click(at, at, right: true);
        Assert.True(core.HasDestination);
        Assert.Equal(new Vector3(50f, 0f, 20f), Destination(core));
    }

    [Fact]
    public void ClearKeyClearsAndABadKeyNameIsLoggedOnce()
    {
        GpsCore core = World.Start();
        core.SetDestinationWorld(new Vector3(120f, 0f, 40f), "Taco Ticklers");
        // G clears the route under the default ClearKey.
        World.Press(Key.G);
        Assert.False(core.HasDestination);

        GpsMod.Cfg.ClearKey.Value = "NoSuchKey";
        core.SetDestinationWorld(new Vector3(120f, 0f, 40f), "Taco Ticklers");
        World.Press(Key.G);
        World.Frames(3);
        Assert.True(core.HasDestination);
        // After the press and three more frames, the bad name appears on only one log line.
        Assert.Single(World.Log.ToString().Split('\n'), l => l.Contains("'NoSuchKey' is not a key name"));
    }

    [Fact]
    public void WalkingRouteKeepsToRoadsAndPathsWithShortBridges()
    {
        World.Start();
        var planner = new RoutePlanner(new GameObject("host"));
        // The walk from (0, 10) goes 3 m to the sidewalk at z 7, then 100 m along it, then 5 m to
        // (100, 12).
        RouteResult walk = planner.PlanWalk(new Vector3(0f, 0f, 10f), new Vector3(100f, 0f, 12f));
        Assert.True(walk.Complete);
        Assert.Equal(RouteMode.Walk, walk.Mode);
        Assert.Equal(new[] { new Vector2(0f, 10f), new Vector2(0f, 7f), new Vector2(100f, 7f), new Vector2(100f, 12f) },
                     walk.Points.Select(World.XZ));

        // Within 1.5 m of the sidewalk no bridge is walked: the route starts on it.
        RouteResult close = planner.PlanWalk(new Vector3(0f, 0f, 8f), new Vector3(100f, 0f, 7.5f));
        // The start is 1 m and the end 0.5 m from the sidewalk, so both are replaced by their
        // points on it.
        Assert.Equal(new[] { new Vector2(0f, 7f), new Vector2(100f, 7f) }, close.Points.Select(World.XZ));

        GpsMod.Cfg.RoadsAndPathsOnly.Value = false;
        RouteResult open = planner.PlanWalk(new Vector3(0f, 0f, 10f), new Vector3(100f, 0f, 12f));
        // With RoadsAndPathsOnly off, the plan is a straight line between the two points.
        Assert.Equal(new[] { new Vector2(0f, 10f), new Vector2(100f, 12f) }, open.Points.Select(World.XZ));
    }

    [Fact]
    public void WalkingRouteFallsBackToTheWholeNavMeshAndMarksPartialRoutes()
    {
        World.Start();
        var planner = new RoutePlanner(new GameObject("host"));
        // The plan to (0, 100) is complete, and its info names the whole-NavMesh fallback.
        RouteResult far = planner.PlanWalk(new Vector3(0f, 0f, 10f), new Vector3(0f, 0f, 100f));
        Assert.True(far.Complete);
        Assert.Contains("whole NavMesh", far.Info);

        RouteResult island = planner.PlanWalk(new Vector3(0f, 0f, 10f), new Vector3(5f, 0f, 205f));
        Assert.False(island.Complete);
        Assert.Contains("PARTIAL", island.Info);
        // The island plan ends near z 150, the same grass edge that the map click snaps to.
        Assert.Equal(150f, island.Points.Last().z, 0.5f);

        RouteResult none = planner.PlanWalk(new Vector3(0f, 0f, 10f), new Vector3(1000f, 0f, 1000f));
        // Where nothing can be reached, the plan has no points at all.
        Assert.Empty(none.Points);
    }

    [Fact]
    public void RoadNetworkRouteUsesOwnSeekersAndFinishesOnFoot()
    {
        GpsCore core = World.Start();
        core.SetDestinationWorld(new Vector3(120f, 0f, 40f), "Taco Ticklers");
        World.Frames(1);
        // After Start, even a player on foot gets a road route, so RoadNetworkAlways is on by
        // default.
        Assert.Equal(RouteMode.Drive, core.CurrentMode);
        core.TryGetMinimapRoute(out var points, out _, out _, out _, out _);
        // The route starts on the road at (0, 0, 0), passes the road point (120, 0, 0) and ends
        // with a walk to (120, 0, 40).
        Assert.Equal(new Vector3(0f, 0f, 0f), points[0]);
        Assert.Contains(new Vector3(120f, 0f, 0f), points);
        Assert.Equal(new Vector3(120f, 0f, 40f), points.Last());

        Seeker vehicle = Object.FindObjectOfType<VehicleAgent>().roadSeeker;
        Seeker own = World.Find("GPS_RoadSeeker").GetComponent<Seeker>();
        Assert.Equal(vehicle.graphMask, own.graphMask);
        Assert.NotSame(vehicle.tagPenalties, own.tagPenalties);
        // The own seeker copies the vehicle seeker's graph mask and holds a separate array of
        // equal tag penalties.
        Assert.Equal(vehicle.tagPenalties.ToArray(), own.tagPenalties.ToArray());
    }

    [Fact]
    public void RoadNetworkIsUsedInAVehicleAndFallsBackToWalkingWhenUnavailableOrTooSlow()
    {
        GpsCore core = World.Start();
        GpsMod.Cfg.RoadNetworkAlways.Value = false;
        core.SetDestinationWorld(new Vector3(120f, 0f, 40f), "Taco Ticklers");
        // With the setting off, a walker gets a walking route at once, with no frame run.
        Assert.Equal(RouteMode.Walk, core.CurrentMode);

        Player.Local.CurrentVehicle = Object.FindObjectOfType<LandVehicle>();
        core.Reroute();
        World.Frames(1);
        // Once the player is in a vehicle, Reroute plus one frame gives a road route.
        Assert.Equal(RouteMode.Drive, core.CurrentMode);

        // The A* stand-in stops answering: after 8 s the walking route takes over.
        AstarPath.active.enabled = false;
        core.SetDestinationWorld(new Vector3(-80f, 0f, -20f), "Gas-Mart");
        // Moving on meanwhile doesn't restart the request, so the timeout still comes.
        for (int i = 0; i < 15; i++)
        {
            World.Player.position += new Vector3(-1f, 0f, 0f);
            // Fifteen half-second frames make 7.5 s, short of the 8 s timeout, so no route is
            // shown yet; three more make 9 s, past it.
            World.Frames(1, 0.5f);
        }
        Assert.False(core.TryGetMinimapRoute(out _, out _, out _, out _, out _));
        World.Frames(3, 0.5f);
        Assert.Equal(RouteMode.Walk, core.CurrentMode);
        Assert.Contains("timed out", World.Log.ToString());

        // No vehicle to copy road settings from: walking at once.
        GpsCore fresh = World.Start();
        Object.Destroy(Object.FindObjectOfType<LandVehicle>().gameObject);
        fresh.SetDestinationWorld(new Vector3(-80f, 0f, -20f), "Gas-Mart");
        Assert.Equal(RouteMode.Walk, fresh.CurrentMode);
        Assert.True(fresh.TryGetMinimapRoute(out _, out _, out _, out _, out _));
    }

    [Fact]
    public void ANewPlanReplacesAPendingRoadRequest()
    {
        GpsCore core = World.Start();
        core.SetDestinationWorld(new Vector3(120f, 0f, 40f), "Taco Ticklers");
        GpsMod.Cfg.Set(GpsMod.Cfg.RoadNetworkAlways, false);
        // Turning the setting off through Set makes the route a walk within 30 frames.
        World.Frames(30);
        Assert.Equal(RouteMode.Walk, core.CurrentMode);

        // Switching it on requests a road route; Re-route from farther on replaces that request.
        GpsMod.Cfg.Set(GpsMod.Cfg.RoadNetworkAlways, true);
        World.Player.position = new Vector3(60f, 0f, 10f);
        core.Reroute();
        World.Frames(1);
        core.TryGetMinimapRoute(out var points, out _, out _, out _, out _);
        Assert.Equal(RouteMode.Drive, core.CurrentMode);
        // The route starts at (60, 0, 0), the road point by the new position, so the later Reroute
        // request won over the one from the setting.
        Assert.Equal(new Vector3(60f, 0f, 0f), points[0]);

        // The planner itself: a second request while one is pending replaces it, and only its callback fires.
        var planner = new RoutePlanner(new GameObject("host"));
        var results = new System.Collections.Generic.List<float>();
        Assert.True(planner.RequestDrive(Vector3.zero, new Vector3(60f, 0f, 0f), r => results.Add(-1f)));
        Assert.True(planner.RequestDrive(Vector3.zero, new Vector3(120f, 0f, 0f), r => results.Add(r.Points.Last().x)));
        World.Frames(1);
        // Both requests are accepted, yet after one frame only the second callback has run, with
        // 120 as its last x.
        Assert.Equal(new[] { 120f }, results);
    }

    [Fact]
    public void RouteIsReplannedWhileMovingAndClearsOnArrivalWithANotification()
    {
        GpsCore core = World.Start();
        GpsMod.Cfg.RoadNetworkAlways.Value = false;
        GpsMod.Cfg.VerboseLogging.Value = true;
        core.SetDestinationWorld(new Vector3(100f, 0f, 12f), "Shop");
        // If the start is (0, 10), as in the planner test, the route is 3 + 100 + 5 = 108 m. At
        // (20, 7), 80 + 5 = 85 m remain, which is more than 15 m less.
        float start = core.RemainingMeters;

        World.Frames(60);
        // Standing still for 60 frames brings no moving replan.
        Assert.DoesNotContain("(moving)", World.Log.ToString());
        World.Player.position = new Vector3(20f, 0f, 7f);
        World.Frames(1);
        Assert.True(core.RemainingMeters < start - 15f);
        World.Frames(60);
        // After the move, a moving replan comes within 60 frames and finds a complete NavMesh
        // walk.
        Assert.Contains("Recalculating route (moving)", World.Log.ToString());
        Assert.Contains("NavMesh complete", World.Log.ToString());

        World.Player.position = new Vector3(50f, 0f, 40f);
        World.Frames(1);
        // (50, 40) is 40 - 7 = 33 m from the sidewalk at z 7, the figure in the log.
        Assert.Contains("Recalculating route (off route by 33 m)", World.Log.ToString());

        World.Player.position = new Vector3(97f, 0f, 12f);
        World.Frames(1);
        // (97, 12) is 3 m from the destination, which clears it and sends the arrival
        // notification.
        Assert.False(core.HasDestination);
        Assert.Contains(("LannoVio", "Arrived at Shop"), Singleton<NotificationsManager>.Instance.Sent);
    }

    [Fact]
    public void FollowedTargetIsTrackedAndArrivalNotifiesOnlyWhenEnabled()
    {
        GpsCore core = World.Start();
        GpsMod.Cfg.RoadNetworkAlways.Value = false;
        GpsMod.Cfg.NotifyOnArrival.Value = false;
        Transform target = new GameObject("Target").transform;
        target.position = new Vector3(60f, 0f, 10f);
        core.SetDestinationFollow(target, "Friend");

        target.position = new Vector3(60f, 0f, 30f);
        World.Frames(60);
        core.TryGetMinimapRoute(out var points, out _, out _, out _, out _);
        // Sixty frames after the target moves, the route ends at its new place.
        Assert.Equal(new Vector3(60f, 0f, 30f), points.Last());

        target.position = new Vector3(2f, 0f, 12f);
        World.Frames(1);
        Assert.False(core.HasDestination);
        // Arrival also counts when the target comes to the player. With NotifyOnArrival off,
        // nothing is sent.
        Assert.Empty(Singleton<NotificationsManager>.Instance.Sent);
    }
}
