// Stand-in for the A* Pathfinding Project (Il2CppPathfinding) as used by the game: seekers and graphs.
using System.Collections.Generic;
using Il2CppInterop.Runtime;
using Il2CppInterop.Runtime.InteropTypes.Arrays;
using UnityEngine;

namespace Il2CppPathfinding;

public class Seeker : MonoBehaviour
{
    public int graphMask;
    public int traversableTags;
    public Il2CppStructArray<int> tagPenalties = new Il2CppStructArray<int>(32);
    public StartEndModifier startEndModifier = new StartEndModifier();
}

public class StartEndModifier
{
    public enum Exactness { SnapToNode, Original, Interpolate, ClosestOnNode, NodeConnection }

    public Exactness exactStartPoint;
    public Exactness exactEndPoint;
    public bool addPoints;
}

public class NavGraph : Il2CppObjectBase
{
    public string name;

    public virtual int CountNodes() => 0;
}

// Holds the road polyline: consecutive nodes are connected.
public class PointGraph : NavGraph
{
    public List<Vector3> nodes = new List<Vector3>();

    public override int CountNodes() => nodes.Count;
}

public class AstarData
{
    public NavGraph[] graphs;
}
