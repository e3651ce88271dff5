// Stand-in for the game (Schedule I, Il2CppScheduleOne.Map): world-to-map conversion and map pins.
using Il2CppScheduleOne.DevUtilities;
using UnityEngine;

namespace Il2CppScheduleOne.Map;

public class MapPositionUtility : Singleton<MapPositionUtility>
{
    public Transform OriginPoint;
    public float conversionFactor;
    public Vector2 MapDimensions;

    // Linear: world XZ offset from the origin point, scaled to map units.
    public Vector2 GetMapPosition(Vector3 worldPoint)
    {
        Vector3 o = OriginPoint.position;
        return new Vector2(worldPoint.x - o.x, worldPoint.z - o.z) * conversionFactor;
    }
}

public class POI : MonoBehaviour
{
    public RectTransform UI;
    public string MainText;
    public string DefaultMainText;
}
