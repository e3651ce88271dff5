using System;
using System.Collections.Generic;
using Il2CppScheduleOne.DevUtilities;
using Il2CppScheduleOne.PlayerScripts;
using Il2CppScheduleOne.UI;
using UnityEngine;
using UnityEngine.InputSystem;

namespace LannoVio;

/// <summary>
/// The GPS itself: holds the destination and the current route, re-plans it while you move, detects
/// arrival, and keeps the map overlay, world line, HUD and phone app in step. Built by GpsController.
/// </summary>
internal class GpsCore
{
    // Assumed travel speeds for the ETA: a running player, and town driving.
    private const float WalkSpeed = 3.5f;
    private const float DriveSpeed = 12f;

    public static GpsCore Instance { get; private set; }

    /// <summary>Set by the phone app; invoked once per frame so the app needs no update loop of its own.</summary>
    public static Action UiTick;

    private readonly RoutePlanner _planner;
    private readonly MapOverlay _map = new();
    private readonly RouteLine _line;
    private readonly GpsHud _hud;

    private Vector3 _destination;
    private Transform _follow;
    private List<Vector3> _route = new();
    private int _nearest;
    private float _offRoute;
    private float _nextRecalc;
    private Vector3 _plannedFrom;
    private Vector3 _plannedTo;
    private string _clearKeyName;
    private Key _clearKey;
    private string _routingSettings;

    public bool HasDestination { get; private set; }
    public string DestinationLabel { get; private set; } = "";
    public bool RouteFailed { get; private set; }
    public float RemainingMeters { get; private set; }
    public float EtaSeconds { get; private set; }
    public RouteMode CurrentMode { get; private set; }

    public GpsCore(GameObject host)
    {
        _planner = new RoutePlanner(host);
        _line = new RouteLine(host);
        _hud = new GpsHud(host);
        _routingSettings = RoutingSettings();
        GpsMod.Cfg.Changed += OnConfigChanged;
        Instance = this;
    }

    public void Update()
    {
        _planner.EnsureNavInfo();
        _planner.Tick();
        _map.HandleInput(this);
        CheckClearKey();
        if (HasDestination) KeepRouteCurrent();
        _hud.Update(HasDestination, _route.Count >= 2, _destination, RemainingMeters, EtaSeconds);
        UiTick?.Invoke();
    }

    private void CheckClearKey()
    {
        string name = GpsMod.Cfg.ClearKey.Value;
        if (name != _clearKeyName)
        {
            // Parsed only when the setting changes, so a bad name is logged once, not every frame.
            _clearKeyName = name;
            if (!Enum.TryParse((name ?? "").Trim(), true, out _clearKey) || !Enum.IsDefined(typeof(Key), _clearKey))
            {
                _clearKey = Key.None;
                GpsMod.Log.Warning($"ClearKey '{name}' is not a key name (UnityEngine.InputSystem.Key); the clear key is off.");
            }
        }
        Keyboard keyboard = Keyboard.current;
        if (_clearKey != Key.None && keyboard != null && keyboard[_clearKey].wasPressedThisFrame)
            ClearRoute("key " + _clearKey);
    }

    // ---- destinations ---------------------------------------------------------

    /// <summary>A map pin: the clicked XZ is snapped to the ground and the NavMesh first.</summary>
    public void SetDestination(Vector2 worldXZ, string source)
    {
        Vector3 reference = PlayerPosition() ?? Vector3.zero;
        // On failure the point still holds the click at ground height, so the pin is kept and the
        // route keeps retrying.
        _planner.ResolveDestination(worldXZ.x, worldXZ.y, reference.y, out Vector3 point, out string how);
        GpsMod.Log.Msg($"Destination from {source}: {RoutePlanner.Fmt(point)} ({how}).");
        Begin(point, null, "");
    }

    public void SetDestinationWorld(Vector3 position, string label) => Begin(position, null, label);

    public void SetDestinationFollow(Transform target, string label) => Begin(target.position, target, label);

    private void Begin(Vector3 destination, Transform follow, string label)
    {
        HasDestination = true;
        _destination = destination;
        _follow = follow;
        DestinationLabel = label ?? "";
        _route = new List<Vector3>();
        RouteFailed = false;
        RemainingMeters = EtaSeconds = 0f;
        _map.ClearMap();
        _line.Hide();
        Plan("new destination");
    }

    public void ClearRoute(string reason)
    {
        _planner.CancelDrive();
        if (HasDestination) GpsMod.Log.Msg($"Route cleared ({reason}).");
        HasDestination = false;
        _follow = null;
        DestinationLabel = "";
        _route = new List<Vector3>();
        RouteFailed = false;
        RemainingMeters = EtaSeconds = 0f;
        _map.ClearMap();
        _line.Hide();
        _hud.Hide();
    }

    public void Reroute()
    {
        if (HasDestination) Plan("re-route");
    }

    // ---- planning ----------------------------------------------------------------

    private void Plan(string why)
    {
        // A road request still pending is from an older plan; its result must not replace this one.
        _planner.CancelDrive();
        Player player = LocalPlayer();
        if (player == null) return;
        Vector3 from = player.transform.position;
        _plannedFrom = from;
        _plannedTo = _destination;
        _nextRecalc = Time.unscaledTime + GpsMod.Cfg.RecalcInterval.Value;
        GpsMod.Verbose($"Recalculating route ({why}) from {RoutePlanner.Fmt(from)} to {RoutePlanner.Fmt(_destination)}.");

        if (GpsMod.Cfg.RoadNetworkAlways.Value || (InVehicle(player) && GpsMod.Cfg.UseRoadsWhenDriving.Value))
        {
            Vector3 to = _destination;
            if (_planner.RequestDrive(from, to, r => OnDriveResult(r, from, to))) return;
            GpsMod.Verbose("Road network unavailable; using the walking route.");
        }
        Accept(_planner.PlanWalk(from, _destination));
    }

    private void OnDriveResult(RouteResult result, Vector3 from, Vector3 to)
    {
        if (result.Points.Count >= 2)
        {
            Accept(result);
            return;
        }
        GpsMod.Verbose($"Road network gave no route ({result.Info}); using the walking route.");
        Accept(_planner.PlanWalk(from, to));
    }

    private void Accept(RouteResult result)
    {
        GpsMod.Verbose($"Route ({result.Mode}): {result.Points.Count} points, {result.Length():F0} m in {result.Millis:F1} ms - {result.Info}");
        if (result.Points.Count < 2)
        {
            // The previous route, if any, stays on screen until a new one is found.
            RouteFailed = true;
            return;
        }
        // Each recalculation is logged only when verbose; the first route to a destination always is.
        if (_route.Count < 2)
            GpsMod.Log.Msg($"Route found ({result.Mode}): {result.Points.Count} points, {result.Length():F0} m{(result.Complete ? "" : ", partial")}.");
        RouteFailed = false;
        _route = result.Points;
        CurrentMode = result.Mode;
        Vector3? position = PlayerPosition();
        if (position != null) Measure(position.Value);
        _map.DrawRoute(_route, _destination);
        _line.Draw(_route, _nearest, _destination);
    }

    // ---- upkeep --------------------------------------------------------------------

    private void KeepRouteCurrent()
    {
        Vector3? position = PlayerPosition();
        if (position == null) return;
        Vector3 player = position.Value;
        // A destroyed target compares equal to null, so the route stays at its last position.
        if (_follow != null) _destination = _follow.position;

        if (RoutePlanner.HorizontalDistance(player, _destination) <= GpsMod.Cfg.ArrivalRadius.Value)
        {
            Arrive();
            return;
        }

        // Half a metre of movement counts as moving; standing still never re-plans.
        bool moved = (player - _plannedFrom).sqrMagnitude > 0.25f || (_destination - _plannedTo).sqrMagnitude > 0.25f;
        // Upkeep waits for a pending road request rather than replacing it: restarted on every move,
        // it would never finish or time out. The clock runs on, so the re-plan follows its answer.
        bool waiting = _planner.DriveInFlight;
        if (_route.Count >= 2)
        {
            Measure(player);
            _line.Draw(_route, _nearest, _destination);
            // Off-route re-plans at once, but only after moving: from the same spot it would give
            // the same route again every frame.
            if (!waiting && _offRoute > GpsMod.Cfg.OffRouteDistance.Value && moved)
            {
                Plan($"off route by {_offRoute:F0} m");
                return;
            }
        }
        // A failed route retries on the same clock, so a route can appear once the world has loaded.
        if (!waiting && (moved || RouteFailed) && Time.unscaledTime >= _nextRecalc) Plan(RouteFailed ? "retry" : "moving");
    }

    /// <summary>Nearest route segment to the player, how far off it they are, and what is left along it.</summary>
    private void Measure(Vector3 player)
    {
        float best = float.MaxValue;
        Vector3 closest = _route[0];
        for (int i = 0; i < _route.Count - 1; i++)
        {
            Vector3 a = _route[i], b = _route[i + 1];
            var ab = new Vector2(b.x - a.x, b.z - a.z);
            var ap = new Vector2(player.x - a.x, player.z - a.z);
            float t = ab.sqrMagnitude > 1e-6f ? Mathf.Clamp01((ap.x * ab.x + ap.y * ab.y) / ab.sqrMagnitude) : 0f;
            Vector3 c = Vector3.Lerp(a, b, t);
            float d = RoutePlanner.HorizontalDistance(player, c);
            if (d < best) { best = d; _nearest = i; closest = c; }
        }
        _offRoute = best;
        float remaining = Vector3.Distance(closest, _route[_nearest + 1]);
        for (int i = _nearest + 1; i < _route.Count - 1; i++) remaining += Vector3.Distance(_route[i], _route[i + 1]);
        RemainingMeters = remaining;
        // The speed follows how the player travels, not which graph the route came from.
        EtaSeconds = remaining / (InVehicle(LocalPlayer()) ? DriveSpeed : WalkSpeed);
    }

    private void Arrive()
    {
        string label = string.IsNullOrEmpty(DestinationLabel) ? "your map pin" : DestinationLabel;
        ClearRoute("arrived");
        GpsMod.Log.Msg("Arrived at " + label + ".");
        if (!GpsMod.Cfg.NotifyOnArrival.Value) return;
        try
        {
            if (Singleton<NotificationsManager>.InstanceExists)
                Singleton<NotificationsManager>.Instance.SendNotification("LannoVio", "Arrived at " + label, GpsIcon.Get(), 5f, true);
        }
        catch (Exception ex)
        {
            GpsMod.Verbose("Arrival notification failed: " + ex.Message);
        }
    }

    // ---- settings, minimap, teardown ----------------------------------------------------

    private static string RoutingSettings()
    {
        GpsConfig cfg = GpsMod.Cfg;
        return $"{cfg.RoadsAndPathsOnly.Value}/{cfg.UseRoadsWhenDriving.Value}/{cfg.RoadNetworkAlways.Value}";
    }

    private void OnConfigChanged()
    {
        _map.ApplyStyle();
        _line.ApplyStyle();
        if (_route.Count >= 2)
        {
            // Redrawn at once so width, visibility and the beam follow the new settings.
            _map.DrawRoute(_route, _destination);
            _line.Draw(_route, _nearest, _destination);
        }
        string routing = RoutingSettings();
        if (routing == _routingSettings) return;
        _routingSettings = routing;
        Reroute();
    }

    public bool TryGetMinimapRoute(out List<Vector3> points, out int start, out Vector3 destination, out Vector3 player, out MapProjection projection)
    {
        points = _route;
        start = _nearest;
        destination = _destination;
        projection = _map.Projection;
        Vector3? position = PlayerPosition();
        player = position ?? Vector3.zero;
        return HasDestination && _route.Count >= 2 && position != null && projection.Calibrate();
    }

    public void Destroy()
    {
        ClearRoute("GPS shut down");
        GpsMod.Cfg.Changed -= OnConfigChanged;
        _map.Destroy();
        _line.Destroy();
        _hud.Destroy();
        if (Instance == this) Instance = null;
    }

    private static Player LocalPlayer()
    {
        try { return Player.Local; }
        catch (Exception ex)
        {
            GpsMod.Verbose("Player lookup failed: " + ex.Message);
            return null;
        }
    }

    private static bool InVehicle(Player player)
    {
        try { return player != null && player.IsInVehicle; }
        catch (Exception ex)
        {
            GpsMod.Verbose("Vehicle check failed: " + ex.Message);
            return false;
        }
    }

    private static Vector3? PlayerPosition()
    {
        Player player = LocalPlayer();
        return player != null ? player.transform.position : null;
    }
}
