// Stand-in for the A* Pathfinding Project (Il2Cpp.AstarPath): the active pathfinder, answering queued requests a frame later.
using System;
using System.Collections.Generic;
using Il2CppPathfinding;
using UnityEngine;

namespace Il2Cpp;

public class AstarPath : MonoBehaviour
{
    public static AstarPath active;

    public AstarData data = new AstarData();

    // Requests wait here, as the real A* computes them asynchronously.
    internal readonly Queue<Action> queue = new Queue<Action>();

    // Called by the engine frame step while enabled; answers only what was queued before this frame.
    private void Update()
    {
        for (int n = queue.Count; n > 0; n--) queue.Dequeue()();
    }
}
