// Stand-in for the game (Schedule I, Il2CppScheduleOne.NPCs): NPCs, their movement and the registry.
using UnityEngine;
using UnityEngine.AI;

namespace Il2CppScheduleOne.NPCs;

public class NPC : MonoBehaviour
{
    public string FullName;
    public NPCMovement Movement;
}

public class NPCMovement : MonoBehaviour
{
    public NavMeshAgent _agent;
    public int NavMeshAreaMask;
}

public class NPCManager
{
    public static Il2CppSystem.Collections.Generic.List<NPC> NPCRegistry = new Il2CppSystem.Collections.Generic.List<NPC>();
}
