// Stand-in for the Unity engine (UnityEngine.AI): the NavMesh is a set of walkable axis-aligned boxes,
// each with a named area; paths are straight lines, complete while they stay on allowed boxes.
using System;
using System.Collections.Generic;
using Il2CppInterop.Runtime.InteropTypes.Arrays;

namespace UnityEngine.AI;

public enum NavMeshPathStatus { PathComplete, PathPartial, PathInvalid }

public struct NavMeshHit
{
    public Vector3 position { get; set; }
    public float distance { get; set; }
    public bool hit { get; set; }
}

public struct NavMeshQueryFilter
{
    // The game's interop exposes the costs only through this backing field; the stand-in ignores them.
    public Il2CppStructArray<float> _costs_k__BackingField;

    public int agentTypeID { get; set; }
    public int areaMask { get; set; }
}

public class NavMeshPath
{
    public Il2CppStructArray<Vector3> corners { get; internal set; } = new Vector3[0];
    public NavMeshPathStatus status { get; internal set; } = NavMeshPathStatus.PathInvalid;

    public void ClearCorners()
    {
        corners = new Vector3[0];
        status = NavMeshPathStatus.PathInvalid;
    }
}

public class NavMeshAgent : Behaviour
{
    public int agentTypeID { get; set; }
}

public static class NavMesh
{
    private record Box(Vector3 Min, Vector3 Max, int Area);

    private static readonly List<string> s_areas = new() { "Walkable", "Not Walkable", "Jump" };
    private static readonly List<Box> s_boxes = new();

    // Host side: what the scene bakes.
    public static void RemoveAllNavMeshData() => s_boxes.Clear();

    public static void AddBox(Vector3 min, Vector3 max, string area)
    {
        if (!s_areas.Contains(area)) s_areas.Add(area);
        s_boxes.Add(new Box(min, max, s_areas.IndexOf(area)));
    }

    public static int GetAreaFromName(string areaName) => s_areas.IndexOf(areaName);

    /// <summary>
    /// Every area costs 1 in this stub, unlike Unity, which returns the cost set for that area.
    /// </summary>
    public static float GetAreaCost(int areaIndex) => 1f;

    private static bool Allowed(Box b, int mask) => (mask & (1 << b.Area)) != 0;

    private static Vector3 Closest(Box b, Vector3 p) =>
        new(Mathf.Clamp(p.x, b.Min.x, b.Max.x), Mathf.Clamp(p.y, b.Min.y, b.Max.y), Mathf.Clamp(p.z, b.Min.z, b.Max.z));

    /// <summary>
    /// The filter's agentTypeID is ignored here, unlike Unity, which samples only the mesh baked
    /// for that agent type.
    /// </summary>
    public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, NavMeshQueryFilter filter)
    {
        hit = default;
        float best = float.MaxValue;
        foreach (Box b in s_boxes)
        {
            if (!Allowed(b, filter.areaMask)) continue;
            Vector3 c = Closest(b, sourcePosition);
            float d = Vector3.Distance(c, sourcePosition);
            if (d <= maxDistance && d < best)
            {
                best = d;
                hit = new NavMeshHit { position = c, distance = d, hit = true };
            }
        }
        return hit.hit;
    }

    public static bool CalculatePath(Vector3 sourcePosition, Vector3 targetPosition, NavMeshQueryFilter filter, NavMeshPath path) =>
        Straight(sourcePosition, targetPosition, filter.areaMask, path);

    public static bool CalculatePath(Vector3 sourcePosition, Vector3 targetPosition, int areaMask, NavMeshPath path) =>
        Straight(sourcePosition, targetPosition, areaMask, path);

    public static bool CalculatePathFilterInternal(Vector3 sourcePosition, Vector3 targetPosition, NavMeshPath path,
                                                   int agentTypeID, int areaMask, Il2CppStructArray<float> costs) =>
        Straight(sourcePosition, targetPosition, areaMask, path);

    // Surface point under p (x/z inside an allowed box, within 0.5 m of its height), if any.
    private static Vector3? OnMesh(Vector3 p, int mask)
    {
        foreach (Box b in s_boxes)
        {
            if (!Allowed(b, mask) || p.x < b.Min.x || p.x > b.Max.x || p.z < b.Min.z || p.z > b.Max.z) continue;
            Vector3 c = Closest(b, p);
            if (Mathf.Abs(c.y - p.y) <= 0.5f) return c;
        }
        return null;
    }

    /// <summary>
    /// This stub tries only a straight line and never searches around obstacles as Unity does. The
    /// path is complete when every 0.25 m sample stays on allowed boxes, and partial otherwise,
    /// ending at the last sample before the gap. Either way it has just two corners.
    /// </summary>
    private static bool Straight(Vector3 from, Vector3 to, int mask, NavMeshPath path)
    {
        path.ClearCorners();
        Vector3? start = OnMesh(from, mask);
        if (start == null) return false;
        const float step = 0.25f;
        int steps = Math.Max(1, (int)Math.Ceiling(Vector3.Distance(from, to) / step));
        Vector3 last = start.Value;
        for (int i = 1; i <= steps; i++)
        {
            Vector3? p = OnMesh(Vector3.Lerp(from, to, i / (float)steps), mask);
            if (p == null)
            {
                path.corners = new[] { start.Value, last };
                path.status = NavMeshPathStatus.PathPartial;
                return true;
            }
            last = p.Value;
        }
        path.corners = new[] { start.Value, last };
        path.status = NavMeshPathStatus.PathComplete;
        return true;
    }
}
