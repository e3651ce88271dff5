// Stand-in for the game (Schedule I, Il2CppScheduleOne.Vehicles.AI): vehicle navigation on the road graph.
using System;
using System.Collections.Generic;
using Il2Cpp;
using Il2CppPathfinding;
using Il2CppScheduleOne.Math;
using UnityEngine;

namespace Il2CppScheduleOne.Vehicles.AI;

public class VehicleAgent : MonoBehaviour
{
    public static string VehicleGraphName;
    public static string RoadNodesGraphName;

    public Seeker roadSeeker;
    public Seeker generalSeeker;
}

public class NavigationSettings
{
    public bool endAtRoad;
    public bool ensureProximityToGraph;
    public bool teleportToGraphIfCalculationFails;
}

public class DriveFlags
{
    public bool UseRoads;
}

public static class NavigationUtility
{
    public enum ENavigationCalculationResult { Success, Failed }

    // Queued on AstarPath.active and answered by its Update: the road polyline from the node
    // nearest start to the node nearest destination, both included.
    public static void CalculatePath(Vector3 start, Vector3 destination, NavigationSettings settings, DriveFlags flags,
        Seeker generalSeeker, Seeker roadSeeker,
        Action<ENavigationCalculationResult, PathSmoothingUtility.SmoothedPath> callback)
    {
        AstarPath astar = AstarPath.active;
        if (astar == null) throw new InvalidOperationException("No active AstarPath.");
        astar.queue.Enqueue(() =>
        {
            List<Vector3> road = RoadNodes(astar);
            if (road == null || road.Count == 0)
            {
                callback(ENavigationCalculationResult.Failed, null);
                return;
            }
            int from = Nearest(road, start), to = Nearest(road, destination);
            int step = to >= from ? 1 : -1;
            var path = new PathSmoothingUtility.SmoothedPath();
            for (int i = from; ; i += step)
            {
                path.vectorPath.Add(road[i]);
                if (i == to) break;
            }
            callback(ENavigationCalculationResult.Success, path);
        });
    }

    private static List<Vector3> RoadNodes(AstarPath astar)
    {
        if (astar.data == null || astar.data.graphs == null) return null;
        foreach (NavGraph g in astar.data.graphs)
            if (g is PointGraph p && p.name == VehicleAgent.RoadNodesGraphName) return p.nodes;
        return null;
    }

    private static int Nearest(List<Vector3> nodes, Vector3 p)
    {
        int best = 0;
        for (int i = 1; i < nodes.Count; i++)
            if ((nodes[i] - p).sqrMagnitude < (nodes[best] - p).sqrMagnitude) best = i;
        return best;
    }
}
