// Stand-in for MelonLoader's mod base class and the attributes a mod assembly carries.
using System;

namespace MelonLoader;

public abstract class MelonMod
{
    // Set by MelonHost.Load before OnInitializeMelon runs.
    public MelonLogger.Instance LoggerInstance { get; internal set; }
    public HarmonyLib.Harmony HarmonyInstance { get; internal set; }

    /// <summary>
    /// Only two callbacks here; MelonLoader's MelonMod also has per-frame, other scene and quit
    /// hooks.
    /// </summary>
    public virtual void OnInitializeMelon() { }
    public virtual void OnSceneWasInitialized(int buildIndex, string sceneName) { }
}

[AttributeUsage(AttributeTargets.Class)]
public class RegisterTypeInIl2Cpp : Attribute { }

[AttributeUsage(AttributeTargets.Assembly)]
public class MelonInfoAttribute : Attribute
{
    public Type SystemType { get; }
    public string Name { get; }
    public string Version { get; }
    public string Author { get; }

    public MelonInfoAttribute(Type type, string name, string version, string author, string downloadLink = null)
    {
        SystemType = type;
        Name = name;
        Version = version;
        Author = author;
    }
}

[AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
public class MelonGameAttribute : Attribute
{
    public MelonGameAttribute(string developer = null, string name = null) { }
}
