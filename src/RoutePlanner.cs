using System;
using System.Collections.Generic;
using System.Diagnostics;
using Il2Cpp;
using Il2CppInterop.Runtime;
using Il2CppInterop.Runtime.InteropTypes.Arrays;
using Il2CppPathfinding;
using Il2CppScheduleOne.Math;
using Il2CppScheduleOne.NPCs;
using Il2CppScheduleOne.PlayerScripts;
using Il2CppScheduleOne.Vehicles.AI;
using MelonLoader;
using UnityEngine;
using UnityEngine.AI;
using Object = UnityEngine.Object;

namespace LannoVio;

/// <summary>
/// Route planning without any Google/online service:
///  * Walking  -> the game's own NavMesh (NavMesh.CalculatePath).
///  * Driving  -> the game's vehicle road graph via NavigationUtility.CalculatePath,
///                completed on foot from the last road point to the destination.
/// </summary>
internal class RoutePlanner
{
    private readonly GameObject _host;

    private bool _navInfoReady;
    private float _nextNavInfoAttempt;
    private int _agentTypeId;
    private bool _hasAreaCosts;
    private int _areaMask = -1;
    private int _networkMask;
    private readonly float[] _areaCosts = new float[32];

    // Walking pathfinding entry point, probed once: 1 = NavMesh.CalculatePath(filter) with area costs;
    // 2 = NavMesh.CalculatePathFilterInternal with area costs; 3 = NavMesh.CalculatePath(areaMask),
    // which uses the default agent and the game's area costs.
    private int _pathApi;
    private bool _pathApiLogged;

    /// <summary>Road, sidewalk and path areas; together they form the walking network.</summary>
    private static readonly string[] PreferredAreaNames =
    {
        "Road", "Roads", "Street", "Sidewalk", "Sidewalks", "Pavement",
        "Path", "Paths", "Footpath", "Trail", "Crosswalk", "Walkway",
    };

    /// <summary>Still valid, but slightly discouraged (grass/dirt next to the road).</summary>
    private static readonly string[] OffPathAreaNames =
    {
        "Walkable", "Grass", "Offroad", "Off Road", "OffRoad", "Terrain", "Dirt", "Rough", "Field",
    };

    /// <summary>Widening sample radii used to snap start and destination onto the NavMesh.</summary>
    private static readonly float[] SampleRadii = { 1.5f, 5f, 15f, 40f };

    /// <summary>Other area names that are only reported in the log.</summary>
    private static readonly string[] OtherAreaNames =
    {
        "Indoor", "Interior", "Building", "Door", "Doorway", "Stairs", "Parking",
        "Driveway", "Alley", "Bridge", "Floor", "Water", "Sewer", "Private", "Restricted",
        "Vehicle", "Car",
    };

    /// <summary>Widening sample radii used to snap onto the road/path network.</summary>
    private static readonly float[] NetworkSampleRadii = { 3f, 10f, 25f, 60f };

    // Driving (game road graph)
    private Seeker? _roadSeeker, _generalSeeker;
    private bool _seekersBorrowed;
    private int _driveRequestId;
    private float _driveStartTime;
    private Action<RouteResult>? _driveCallback;
    public bool DriveInFlight { get; private set; }

    private const float DriveTimeout = 8f;

    public RoutePlanner(GameObject host) => _host = host;

    // ---- NavMesh agent info ------------------------------------------------

    public void EnsureNavInfo()
    {
        // Retries at most every 10 s of unscaled time until an NPC exists. After one success the
        // settings are never refreshed.
        if (_navInfoReady || Time.unscaledTime < _nextNavInfoAttempt) return;
        _nextNavInfoAttempt = Time.unscaledTime + 10f;

        var npc = Object.FindObjectOfType<NPCMovement>();
        if (npc == null)
        {
            GpsMod.Verbose("No NPCMovement found yet; using default NavMesh agent settings for now.");
            return;
        }

        var agent = npc._agent;
        if (agent == null) agent = npc.GetComponent<NavMeshAgent>();
        if (agent != null) _agentTypeId = agent.agentTypeID;

        // A mask of 0 means the NPC has none set; fall back to all areas (-1).
        _areaMask = npc.NavMeshAreaMask != 0 ? npc.NavMeshAreaMask : -1;

        // Start from the game's per-area costs (at least 1), then apply our road and off-path costs.
        for (var i = 0; i < _areaCosts.Length; i++)
        {
            var c = SafeAreaCost(i);
            // Clamping to at least 1 matters because Unity rejects area costs below 1. A cost of
            // -1 from SafeAreaCost also ends up as 1.
            _areaCosts[i] = c >= 1f ? c : 1f;
        }

        var named = new List<string>();
        _hasAreaCosts = false;

        var hasRoad = false;
        _networkMask = 0;
        foreach (var name in PreferredAreaNames)
        {
            var idx = NavMesh.GetAreaFromName(name);
            if (idx < 0) continue;
            _networkMask |= 1 << idx;
            var isRoadish = name.StartsWith("Road") || name == "Street";
            // Only "Road*" and "Street" get the configurable road cost. Sidewalks and paths stay
            // at 1, the cheapest possible, so footpaths are preferred over roads when RoadAreaCost
            // is above 1.
            _areaCosts[idx] = isRoadish ? Mathf.Max(1f, GpsMod.Cfg.RoadAreaCost.Value) : 1f;
            named.Add($"{name}={idx} (game cost {SafeAreaCost(idx):0.##} -> {_areaCosts[idx]:0.##})");
            // Set for any preferred area, not only roadish ones. Custom costs are passed to the
            // pathfinder only when at least one network area exists.
            hasRoad = true;
        }
        foreach (var name in OffPathAreaNames)
        {
            var idx = NavMesh.GetAreaFromName(name);
            if (idx < 0) continue;
            _areaCosts[idx] = Mathf.Max(1f, GpsMod.Cfg.OffPathAreaCost.Value);
            named.Add($"{name}={idx} (game cost {SafeAreaCost(idx):0.##} -> {_areaCosts[idx]:0.##})");
        }
        foreach (var name in new[] { "Not Walkable", "Jump" })
        {
            var idx = NavMesh.GetAreaFromName(name);
            if (idx >= 0) named.Add($"{name}={idx}");
        }
        foreach (var name in OtherAreaNames)
        {
            var idx = NavMesh.GetAreaFromName(name);
            if (idx >= 0) named.Add($"{name}={idx} (game cost {SafeAreaCost(idx):0.##})");
        }

        _hasAreaCosts = hasRoad;
        // Intersecting with the NPC mask keeps the walking network inside what the game's agents
        // may enter. If no named area survives, the mask is 0 and PlanWalk doesn't prefer roads.
        _networkMask &= _areaMask; // roads/paths the game's NPCs can use

        _navInfoReady = true;
        GpsMod.Log.Msg($"NavMesh settings from NPC '{npc.gameObject.name}': agentTypeID={_agentTypeId}, areaMask=0x{_areaMask:X8}");
        GpsMod.Log.Msg("NavMesh areas found: " + (named.Count > 0 ? string.Join(", ", named) : "(none of the known names)"));
        if (_networkMask != 0)
        {
            GpsMod.Log.Msg($"Road+path network mask=0x{_networkMask:X8}. " +
                           "Walking routes stay on roads/paths (RoadsAndPathsOnly) except the first/last stretch.");
        }
        else
        {
            GpsMod.Log.Msg("NavMesh has no road/sidewalk/path areas by name; walking routes use the whole walkable NavMesh.");
        }
    }

    /// <summary>Returns -1 if the area cost can't be read, so our own default is used.</summary>
    private static float SafeAreaCost(int idx)
    {
        // A negative cost is the "unreadable" marker. Callers clamp it to 1.
        try { return NavMesh.GetAreaCost(idx); } catch { return -1f; }
    }

    private Il2CppStructArray<float> CostArray()
    {
        var costs = new Il2CppStructArray<float>(_areaCosts.Length);
        for (var i = 0; i < _areaCosts.Length; i++) costs[i] = _areaCosts[i];
        return costs;
    }

    private NavMeshQueryFilter MakeFilter(int agentTypeId, int mask)
    {
        var filter = new NavMeshQueryFilter();
        // The area costs are set through the filter's backing field.
        filter.agentTypeID = agentTypeId;
        filter.areaMask = mask;
        // Without a network area the filter keeps its default costs, which leaves the game's own
        // costs in effect.
        if (_hasAreaCosts) filter._costs_k__BackingField = CostArray();
        return filter;
    }

    /// <summary>
    /// Tried in this order:
    ///   NavMesh.CalculatePath(from, to, filter, path)
    ///   NavMesh.CalculatePathFilterInternal(from, to, path, agentTypeID,
    ///                                       areaMask, costs)
    ///   NavMesh.CalculatePath(from, to, areaMask, path)
    /// </summary>
    private bool CalculatePath(Vector3 from, Vector3 to, int agentTypeId, int mask, NavMeshPath path)
    {
        // _pathApi starts at 0 and is pinned by ReportPathApi to whichever overload first works,
        // so later calls skip overloads that threw NotSupportedException.
        if (_pathApi <= 1)
        {
            try
            {
                var ok = NavMesh.CalculatePath(from, to, MakeFilter(agentTypeId, mask), path);
                ReportPathApi(1, "NavMesh.CalculatePath(filter) with area costs");
                return ok;
            }
            catch (NotSupportedException e)
            {
                // Probe once and go straight to the next overload afterwards.
                GpsMod.Log.Warning("NavMesh.CalculatePath(filter) unavailable: " + e.Message);
                _pathApi = 2;
            }
        }

        if (_pathApi <= 2)
        {
            try
            {
                // A null cost array is passed when no custom costs apply.
                var ok = NavMesh.CalculatePathFilterInternal(from, to, path, agentTypeId, mask,
                                                             _hasAreaCosts ? CostArray() : null);
                ReportPathApi(2, "NavMesh.CalculatePathFilterInternal with area costs");
                return ok;
            }
            catch (NotSupportedException e)
            {
                GpsMod.Log.Warning("NavMesh.CalculatePathFilterInternal unavailable: " + e.Message);
                _pathApi = 3;
            }
        }

        // Final fallback. Any exception here reaches the caller, and agentTypeId and the custom
        // costs are ignored.
        var legacyOk = NavMesh.CalculatePath(from, to, mask, path);
        ReportPathApi(3, "NavMesh.CalculatePath(areaMask) - default agent, game's area costs");
        return legacyOk;
    }

    private void ReportPathApi(int api, string desc)
    {
        _pathApi = api;
        // Logs only the first overload that works. A later switch is not logged again.
        if (_pathApiLogged) return;
        _pathApiLogged = true;
        GpsMod.Log.Msg("Walking pathfinder: " + desc);
    }

    private bool Sample(Vector3 p, float radius, int agentTypeId, out Vector3 result)
        => Sample(p, radius, agentTypeId, _areaMask, out result);

    private bool Sample(Vector3 p, float radius, int agentTypeId, int mask, out Vector3 result)
    {
        var filter = new NavMeshQueryFilter { agentTypeID = agentTypeId, areaMask = mask };
        if (NavMesh.SamplePosition(p, out var hit, radius, filter))
        {
            result = hit.position;
            return true;
        }
        result = p;
        return false;
    }

    private bool SampleExpanding(Vector3 p, int agentTypeId, int mask, float[] radii, out Vector3 result)
    {
        foreach (var r in radii)
        {
            if (Sample(p, r, agentTypeId, mask, out result)) return true;
        }
        result = p;
        return false;
    }

    /// <summary>
    /// Map a click (x,z) to a walkable NavMesh position.
    /// Ignores the click's Y coordinate and raycasts straight down instead; the nearest ground hit that
    /// lies close to the NavMesh wins, otherwise the NavMesh is searched in widening radii.
    /// </summary>
    public bool ResolveDestination(float x, float z, float referenceY, out Vector3 result, out string how)
    {
        EnsureNavInfo();

        // The ray starts at y=1000 and reaches 2000 down, so it covers heights from -1000 to 1000.
        // The mask ~4 clears bit 2, Unity's built-in Ignore Raycast layer.
        var hits = Physics.RaycastAll(new Vector3(x, 1000f, z), Vector3.down, 2000f,
                                       ~4, QueryTriggerInteraction.Ignore);
        var list = new List<RaycastHit>();
        if (hits != null) for (var i = 0; i < hits.Length; i++) list.Add(hits[i]);
        // RaycastAll returns hits in no particular order, so sorting by distance makes the topmost
        // surface win, e.g. a roof before the street under it.
        list.Sort((a, b) => a.distance.CompareTo(b.distance));

        foreach (var hit in list)
        {
            // A 4 m snap radius means a roof well above the walkable mesh is skipped in favour of
            // lower hits.
            if (Sample(hit.point, 4f, _agentTypeId, out result))
            {
                var name = hit.collider != null ? hit.collider.gameObject.name : "?";
                how = $"ground '{name}' y={hit.point.y:F1}, snapped {Vector3.Distance(hit.point, result):F1}m to NavMesh";
                return true;
            }
        }

        // No ground hit close to the NavMesh: search around the lowest hit (or the reference height).
        var baseY = list.Count > 0 ? list[list.Count - 1].point.y : referenceY;
        foreach (var r in new[] { 10f, 30f, 80f, 200f })
        {
            var probe = new Vector3(x, baseY, z);
            if (Sample(probe, r, _agentTypeId, out result))
            {
                how = $"no NavMesh at click, nearest walkable point {Vector3.Distance(probe, result):F1}m away";
                return true;
            }
        }

        // On failure result still holds a usable position at the click, so callers can show the
        // pin.
        result = new Vector3(x, baseY, z);
        how = $"no NavMesh within 200m (ground hits: {list.Count})";
        return false;
    }

    /// <summary>
    /// Walking route along the game's NavMesh.  The NPC agent type is tried first, then the default agent
    /// type 0.  With RoadsAndPathsOnly the road/path network is preferred, otherwise (or if that fails) the
    /// whole walkable NavMesh is used.  A route that can't reach the destination is returned as partial.
    /// </summary>
    public RouteResult PlanWalk(Vector3 from, Vector3 to)
    {
        EnsureNavInfo();
        var sw = Stopwatch.StartNew();
        var result = new RouteResult { Mode = RouteMode.Walk };

        var agents = new List<int> { _agentTypeId };
        // Agent type 0 is Unity's default humanoid agent and serves as the fallback. The list
        // never holds it twice.
        if (_agentTypeId != 0) agents.Add(0);
        var preferRoads = GpsMod.Cfg.RoadsAndPathsOnly.Value && _networkMask != 0;

        var lastFailure = "";
        foreach (var agentId in agents)
        {
            // Snapping uses the full NPC mask rather than the network mask, so start and goal may
            // lie on grass. PlanOnNetwork bridges them to the network.
            if (!SampleExpanding(from, agentId, _areaMask, SampleRadii, out var start))
            {
                lastFailure = $"start {Fmt(from)} is not near the NavMesh (agent {agentId})";
                continue;
            }
            if (!SampleExpanding(to, agentId, _areaMask, SampleRadii, out var goal))
            {
                lastFailure = $"destination {Fmt(to)} is not near the NavMesh (agent {agentId})";
                continue;
            }

            List<Vector3>? pts = null;
            var complete = false;
            var how = "";

            if (preferRoads)
            {
                pts = PlanOnNetwork(start, goal, agentId, out complete, out how);
                if (pts == null) GpsMod.Verbose($"Road/path-only route failed ({how}); using the whole walkable NavMesh.");
            }

            if (pts == null)
            {
                pts = new List<Vector3>();
                int queries;
                complete = AppendPath(start, goal, agentId, _areaMask, pts, out queries);
                how = $"whole NavMesh, {queries} query(s){(preferRoads ? " (road/path network unreachable)" : "")}";
            }

            // A single corner, or none, is treated as no route, and the next agent is tried.
            if (pts.Count < 2) { lastFailure = $"NavMesh.CalculatePath found no path (agent {agentId})"; continue; }

            // Remember the agent type that actually worked for next time.
            if (agentId != _agentTypeId)
            {
                GpsMod.Log.Warning($"NavMesh agent {_agentTypeId} failed, agent {agentId} works; switching to it.");
                // Stores the agent that worked, so later walks and destination snapping try it
                // first.
                _agentTypeId = agentId;
            }

            result.Points = pts;
            result.Complete = complete;
            result.Millis = sw.Elapsed.TotalMilliseconds;
            result.Info = $"NavMesh {(complete ? "complete" : "PARTIAL (nearest reachable point)")}, {how}, " +
                          $"start snap {Vector3.Distance(from, start):F1}m, end snap {Vector3.Distance(to, goal):F1}m";
            return result;
        }

        // Points stays empty on failure, and Complete keeps its default value.
        result.Millis = sw.Elapsed.TotalMilliseconds;
        result.Info = "walk route failed: " + lastFailure;
        return result;
    }

    /// <summary>
    /// Walking route restricted to the road/path NavMesh: to the nearest road/path point first, then along
    /// the network, then (if off the road at all) up to the destination itself.  Returns null if the
    /// network can't be reached or doesn't connect the two points (the caller then falls back to a walk
    /// over everything).  <paramref name="complete"/> is true only when both final stretches succeeded.
    /// </summary>
    private List<Vector3>? PlanOnNetwork(Vector3 start, Vector3 end, int agentId, out bool complete, out string how)
    {
        complete = false;

        if (!SampleExpanding(start, agentId, _networkMask, NetworkSampleRadii, out var roadStart))
        {
            how = "no road/path within 60m of you";
            return null;
        }
        if (!SampleExpanding(end, agentId, _networkMask, NetworkSampleRadii, out var roadEnd))
        {
            how = "no road/path within 60m of the destination";
            return null;
        }

        var network = new List<Vector3>();
        var connected = AppendPath(roadStart, roadEnd, agentId, _networkMask, network, out var queries);
        // A partial network path is rejected entirely, and the caller falls back to the whole
        // NavMesh instead of following a route that stops short.
        if (network.Count < 2 || !connected)
        {
            how = "road/path network doesn't connect these points";
            return null;
        }

        var result = new List<Vector3>();
        var startGap = Vector3.Distance(start, roadStart);
        var endGap = Vector3.Distance(roadEnd, end);

        // 1) Off-road approach to the road/path segment (usually a few metres).
        var startOk = true;
        // Bridges shorter than 1.5 m are skipped, since the snap distance is already negligible.
        if (startGap > 1.5f)
            startOk = AppendPath(start, roadStart, agentId, _areaMask, result, out _);
        Append(result, network);

        // 2) Off-road exit to the destination pin (usually a few metres).
        var endOk = true;
        if (endGap > 1.5f)
        {
            var tail = new List<Vector3>();
            endOk = AppendPath(roadEnd, end, agentId, _areaMask, tail, out _);
            Append(result, tail);
        }

        // A failed bridge still keeps its gathered points, so the route is returned but marked
        // incomplete.
        complete = startOk && endOk;
        how = $"roads+paths only, {queries} query(s), {startGap:F0}m to reach the road/path, {endGap:F0}m off it at the end";
        return result;
    }

    private static void Append(List<Vector3> dst, List<Vector3> src)
    {
        for (var i = 0; i < src.Count; i++)
        {
            // Drops only a leading point that lies within 0.1 m of the current tail (squared
            // 0.01), so joined segments don't repeat a corner.
            if (dst.Count > 0 && i == 0 && (dst[dst.Count - 1] - src[0]).sqrMagnitude < 0.01f) continue;
            dst.Add(src[i]);
        }
    }

    /// <summary>
    /// Append an on-mesh path from a to b to `pts` (skipping a first point that duplicates the last one).
    /// A partial path is continued from its end point, up to 6 queries in total.  Returns true only if
    /// some segment reached `b` (Complete); the points gathered so far are kept either way.
    /// </summary>
    private bool AppendPath(Vector3 a, Vector3 b, int agentId, int mask, List<Vector3> pts, out int segments)
    {
        var path = new NavMeshPath();
        var tmp = new List<Vector3>();
        var complete = false;
        var current = a;
        segments = 0;

        // Capped at 6 queries so a graph that keeps returning partial results cannot loop forever.
        for (var q = 0; q < 6; q++)
        {
            path.ClearCorners();
            // Each retry starts where the last partial path ended, so CalculatePath may see the
            // off-mesh goal again and again.
            if (!CalculatePath(current, b, agentId, mask, path)) break;
            if (path.status == NavMeshPathStatus.PathInvalid) break;

            var corners = path.corners;
            if (corners == null || corners.Length == 0) break;
            segments++;

            // From the second segment on, the first corner equals the previous segment's end and
            // is skipped.
            for (var i = tmp.Count > 0 ? 1 : 0; i < corners.Length; i++) tmp.Add(corners[i]);

            if (path.status == NavMeshPathStatus.PathComplete) { complete = true; break; }

            // Partial path: continue from wherever this segment reached, unless it made no progress.
            var end = corners[corners.Length - 1];
            // Less than 1 m of progress (squared 1) means the mesh is cut off here, so further
            // queries would return the same dead end.
            if ((end - current).sqrMagnitude < 1f) break;
            current = end;
        }

        // Points are merged only once, here, so pts gets a partial path even when the loop stopped
        // early.
        Append(pts, tmp);
        return complete;
    }

    // ---- Driving (vehicle road graph) -------------------------------------

    /// <summary>
    /// Seekers for NavigationUtility.CalculatePath, i.e. paths on the vehicle road graph.  We prefer our
    /// own seekers so the in-game vehicle agent isn't disturbed by our requests; their settings are copied
    /// from a live VehicleAgent's seekers.  If that fails, the vehicle's seekers are borrowed.
    /// </summary>
    private bool EnsureSeekers()
    {
        // Seekers are created once and reused. Borrowed vehicle seekers are kept too, so later
        // requests run on the vehicle's own seekers.
        if (_roadSeeker != null && _generalSeeker != null) return true;
        if (AstarPath.active == null)
        {
            GpsMod.Log.Warning("Driving route: AstarPath.active is null (no A* graphs loaded).");
            return false;
        }

        var template = FindTemplateAgent();
        if (template == null)
        {
            GpsMod.Log.Warning("Driving route: no VehicleAgent with seekers found in the scene to copy road settings from.");
            return false;
        }

        LogGraphs(template);

        try
        {
            var roadSeekerObject = new GameObject("GPS_RoadSeeker");
            // Parented to the host so the seekers share its lifetime, without a separate object to
            // clean up.
            roadSeekerObject.transform.SetParent(_host.transform, false);
            var generalSeekerObject = new GameObject("GPS_GeneralSeeker");
            generalSeekerObject.transform.SetParent(_host.transform, false);
            _roadSeeker = roadSeekerObject.AddComponent<Seeker>();
            _generalSeeker = generalSeekerObject.AddComponent<Seeker>();
            CopySeeker(template.roadSeeker, _roadSeeker);
            CopySeeker(template.generalSeeker, _generalSeeker);
            _seekersBorrowed = false;
            GpsMod.Log.Msg($"Driving route: created own A* seekers (settings copied from vehicle '{template.gameObject.name}').");
        }
        catch (Exception e)
        {
            GpsMod.Log.Warning("Driving route: could not create own seekers, borrowing the vehicle's: " + e.Message);
            _roadSeeker = template.roadSeeker;
            _generalSeeker = template.generalSeeker;
            // Borrowing shares the vehicle's seekers, so its own A* requests and ours use the same
            // components.
            _seekersBorrowed = true;
        }

        return _roadSeeker != null && _generalSeeker != null;
    }

    /// <summary>Prefers the player's current vehicle, else any agent with seekers.</summary>
    private static VehicleAgent? FindTemplateAgent()
    {
        try
        {
            var player = Player.Local;
            if (player != null && player.CurrentVehicle != null)
            {
                var a = player.CurrentVehicle.GetComponentInChildren<VehicleAgent>(true);
                if (a != null && a.roadSeeker != null && a.generalSeeker != null) return a;
            }
        }
        catch (Exception e)
        {
            GpsMod.Verbose($"Player vehicle agent lookup failed: {e.Message}");
        }

        var agents = Object.FindObjectsOfType<VehicleAgent>(true);
        if (agents == null) return null;
        foreach (var a in agents)
        {
            if (a != null && a.roadSeeker != null && a.generalSeeker != null) return a;
        }
        return null;
    }

    private static void CopySeeker(Seeker src, Seeker dst)
    {
        // A null template seeker leaves dst with default Seeker settings.
        if (src == null || dst == null) return;
        dst.graphMask = src.graphMask;
        dst.traversableTags = src.traversableTags;

        // Clone tagPenalties rather than sharing the template's array.
        var penalties = src.tagPenalties;
        // A null tagPenalties leaves dst's own default array in place.
        if (penalties != null)
        {
            var copy = new Il2CppStructArray<int>(penalties.Length);
            for (var i = 0; i < copy.Length; i++) copy[i] = penalties[i];
            dst.tagPenalties = copy;
        }

        // Only the flags are copied, and only when both seekers have a start/end modifier.
        if (src.startEndModifier != null && dst.startEndModifier != null)
        {
            dst.startEndModifier.exactStartPoint = src.startEndModifier.exactStartPoint;
            dst.startEndModifier.exactEndPoint = src.startEndModifier.exactEndPoint;
            dst.startEndModifier.addPoints = src.startEndModifier.addPoints;
        }
    }

    private bool _graphsLogged;

    private void LogGraphs(VehicleAgent template)
    {
        // Logged once per planner, even if seeker creation fails and is retried later.
        if (_graphsLogged) return;
        _graphsLogged = true;
        try
        {
            GpsMod.Log.Msg($"Vehicle graphs: VehicleGraphName='{VehicleAgent.VehicleGraphName}', " +
                           $"RoadNodesGraphName='{VehicleAgent.RoadNodesGraphName}' (template '{template.gameObject.name}')");
            var graphs = AstarPath.active.data.graphs;
            if (graphs == null) return;
            for (var i = 0; i < graphs.Length; i++)
            {
                var g = graphs[i];
                if (g == null) continue;
                GpsMod.Log.Msg($"  A* graph[{i}] '{g.name}' type={g.GetIl2CppType().Name} nodes={g.CountNodes()}");
            }
        }
        catch (Exception e)
        {
            GpsMod.Log.Warning("Could not list A* graphs: " + e.Message);
        }
    }

    /// <summary>
    /// Request a vehicle-road-graph path from "from" to "to"; returns false if it couldn't even start.
    /// The callback fires once later unless CancelDrive() or a newer RequestDrive() comes first.
    /// </summary>
    public bool RequestDrive(Vector3 from, Vector3 to, Action<RouteResult> callback)
    {
        // Only one vehicle request runs at a time: a new request replaces one still in flight, whose
        // callback is then never invoked.
        if (DriveInFlight) CancelDrive();
        if (!EnsureSeekers()) return false;

        var settings = new NavigationSettings
        {
            endAtRoad = false,
            ensureProximityToGraph = true,
            teleportToGraphIfCalculationFails = false,
        };
        var flags = new DriveFlags { UseRoads = true };

        // The request id is taken before the call, so a synchronous completion inside
        // CalculatePath already matches it.
        var id = ++_driveRequestId;
        DriveInFlight = true;
        _driveStartTime = Time.unscaledTime;
        _driveCallback = callback;

        var sw = Stopwatch.StartNew();
        Action<NavigationUtility.ENavigationCalculationResult, PathSmoothingUtility.SmoothedPath> onDone =
            (NavigationUtility.ENavigationCalculationResult result, PathSmoothingUtility.SmoothedPath path) =>
            OnDriveDone(id, result, path, to, sw);

        try
        {
            NavigationUtility.CalculatePath(from, to, settings, flags, _generalSeeker, _roadSeeker, onDone);
        }
        catch (Exception e)
        {
            // Undo the in-flight state so Tick doesn't later fire a timeout for a request that
            // never started.
            DriveInFlight = false;
            _driveCallback = null;
            GpsMod.Log.Error("NavigationUtility.CalculatePath threw: " + e);
            return false;
        }

        return true;
    }

    private void OnDriveDone(int id, NavigationUtility.ENavigationCalculationResult result,
                             PathSmoothingUtility.SmoothedPath path, Vector3 to, Stopwatch sw)
    {
        // The id is captured when the request starts and bumped by Tick and CancelDrive, so a late
        // A* callback for an orphaned request returns here and never fires a second callback.
        if (id != _driveRequestId) return; // superseded or cancelled, discard silently

        DriveInFlight = false;
        var cb = _driveCallback;
        _driveCallback = null;

        var rr = new RouteResult { Mode = RouteMode.Drive, Millis = sw.Elapsed.TotalMilliseconds };

        try
        {
            // Failure leaves Points empty, so the on-foot tail below is skipped and only the
            // reason is reported.
            if (result != NavigationUtility.ENavigationCalculationResult.Success || path == null || path.vectorPath == null)
            {
                rr.Info = $"vehicle graph returned {result}" + (_seekersBorrowed ? " (borrowed seekers)" : "");
            }
            else
            {
                var vp = path.vectorPath;
                for (var i = 0; i < vp.Count; i++) rr.Points.Add(vp[i]);
                rr.Complete = true;
                rr.Info = $"road graph, {rr.Points.Count} points";
            }

            // Finish off-road: the road graph only covers the road network.
            if (rr.Points.Count > 0)
            {
                var last = rr.Points[rr.Points.Count - 1];
                var gap = HorizontalDistance(last, to);
                // Gaps up to 8 m horizontally are left open. Height is ignored, so a bridge above
                // the pin counts as arrived.
                if (gap > 8f)
                {
                    // PlanWalk runs synchronously inside the A* callback. Its partial or complete
                    // state does not change rr.Complete.
                    var tail = PlanWalk(last, to);
                    if (tail.Points.Count >= 2)
                    {
                        // Index 0 of the walk is its snapped start near the road end, so it is
                        // skipped to avoid a duplicate.
                        for (var i = 1; i < tail.Points.Count; i++) rr.Points.Add(tail.Points[i]);
                        rr.Info += $" + {tail.Points.Count} on-foot points for the last {gap:F0}m";
                    }
                    else
                    {
                        rr.Info += $" (ends {gap:F0}m from destination)";
                    }
                }
            }
        }
        catch (Exception e)
        {
            // Any exception drops all points, including a valid road path, so the callback never
            // gets a half-built route.
            rr.Points.Clear();
            rr.Info = "reading vehicle path failed: " + e.Message;
        }

        // The callback is taken out before any work, so a re-entrant RequestDrive from inside it
        // starts a fresh request.
        cb?.Invoke(rr);
    }

    /// <summary>Call once per frame (from OnUpdate): time out stuck vehicle-graph requests.</summary>
    public void Tick()
    {
        if (DriveInFlight && Time.unscaledTime - _driveStartTime > DriveTimeout)
        {
            // Bumping the id makes the callback still pending in A* a no-op when it finally
            // arrives, so the caller gets exactly one result: this timeout.
            _driveRequestId++; // orphan the in-flight callback
            DriveInFlight = false;
            var cb = _driveCallback;
            _driveCallback = null;
            GpsMod.Log.Warning($"Driving route timed out after {DriveTimeout:F0}s.");
            cb?.Invoke(new RouteResult { Mode = RouteMode.Drive, Info = "vehicle route timed out" });
        }
    }

    /// <summary>Drop any in-flight vehicle route.  (The A* callback still finishes on its own, we just ignore the result.)</summary>
    public void CancelDrive()
    {
        // The callback is discarded without being called, unlike a timeout.
        _driveRequestId++;
        DriveInFlight = false;
        _driveCallback = null;
    }

    // ---- Small helpers -----------------------------------------------------

    internal static float HorizontalDistance(Vector3 a, Vector3 b)
    {
        // Only x and z count, e.g. (0,0,0) to (3,50,4) is 5.
        var dx = a.x - b.x;
        var dz = a.z - b.z;
        return Mathf.Sqrt(dx * dx + dz * dz);
    }

    internal static string Fmt(Vector3 v) => $"({v.x:F1}, {v.y:F1}, {v.z:F1})";
}
