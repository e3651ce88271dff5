// Stand-in for the game (Schedule I, Il2CppScheduleOne.PlayerScripts): the local player.
using Il2CppScheduleOne.Vehicles;
using UnityEngine;

namespace Il2CppScheduleOne.PlayerScripts;

public class Player : MonoBehaviour
{
    public static Player Local;

    public LandVehicle CurrentVehicle;
    public LandVehicle LastDrivenVehicle;

    public bool IsInVehicle => CurrentVehicle != null;
}
