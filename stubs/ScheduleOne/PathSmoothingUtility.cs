// Stand-in for the game (Schedule I, Il2CppScheduleOne.Math): the smoothed path handed to navigation callbacks.
using UnityEngine;

namespace Il2CppScheduleOne.Math;

public static class PathSmoothingUtility
{
    public class SmoothedPath
    {
        public Il2CppSystem.Collections.Generic.List<Vector3> vectorPath = new Il2CppSystem.Collections.Generic.List<Vector3>();
    }
}
