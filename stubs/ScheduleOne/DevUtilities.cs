// Stand-in for the game (Schedule I, Il2CppScheduleOne.DevUtilities): singletons that register on construction.
using System;
using UnityEngine;

namespace Il2CppScheduleOne.DevUtilities;

public class Singleton<T> : MonoBehaviour where T : Singleton<T>
{
    private static T instance;

    public static T Instance => instance;
    // Unity's null rule: false once the registered object is destroyed.
    public static bool InstanceExists => instance != null;

    public Singleton() { instance = (T)this; }
    public Singleton(IntPtr ptr) : base(ptr) { instance = (T)this; }
}

public class PlayerSingleton<T> : MonoBehaviour where T : PlayerSingleton<T>
{
    private static T instance;

    public static T Instance => instance;
    public static bool InstanceExists => instance != null;

    public PlayerSingleton() { instance = (T)this; }
    public PlayerSingleton(IntPtr ptr) : base(ptr) { instance = (T)this; }
}
