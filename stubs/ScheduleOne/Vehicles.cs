// Stand-in for the game (Schedule I, Il2CppScheduleOne.Vehicles): a drivable vehicle.
using UnityEngine;

namespace Il2CppScheduleOne.Vehicles;

public class LandVehicle : MonoBehaviour
{
}
