// Stand-in for the Unity engine (UnityEngine objects): a real GameObject/Component/Transform hierarchy,
// destruction that makes objects compare equal to null, and the frame step that the host loop drives.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Il2CppInterop.Runtime;
using UnityEngine.InputSystem;

namespace UnityEngine;

public class Object : Il2CppObjectBase
{
    private string _name = "";
    internal bool destroyed;

    public virtual string name { get => _name; set => _name = value; }

    private static bool Alive(Object o) => o is not null && !o.destroyed;

    // Unity's rule: a destroyed object equals null.
    public static bool operator ==(Object a, Object b) => Alive(a) || Alive(b) ? ReferenceEquals(a, b) && Alive(a) : true;
    public static bool operator !=(Object a, Object b) => !(a == b);
    public static implicit operator bool(Object o) => Alive(o);

    public override bool Equals(object obj) => obj is Object o && this == o;
    public override int GetHashCode() => base.GetHashCode();

    /// <summary>
    /// Destruction takes effect at once here, unlike Unity, which delays it until after the current
    /// Update loop. Code that reads the object later in the same frame therefore already sees null.
    /// </summary>
    public static void Destroy(Object obj)
    {
        if (!Alive(obj)) return;
        if (obj is GameObject go) go.DestroyTree();
        else if (obj is Component c && c is not Transform) c.gameObject.Detach(c);
        else obj.destroyed = true;
    }

    public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();

    public static T[] FindObjectsOfType<T>(bool includeInactive = false) where T : Object
    {
        var found = new List<T>();
        foreach (GameObject go in GameObject.All.ToArray())
        {
            if (!includeInactive && !go.activeInHierarchy) continue;
            if (go is T self) found.Add(self);
            found.AddRange(go.Components.OfType<T>());
        }
        return found.ToArray();
    }

    internal static void Call(object target, string method)
    {
        for (Type t = target.GetType(); t != null; t = t.BaseType)
        {
            MethodInfo m = t.GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
            if (m != null) { m.Invoke(target, null); return; }
        }
    }
}

public sealed class GameObject : Object
{
    internal static readonly List<GameObject> All = new();
    internal readonly List<Component> Components = new();
    private bool _active = true;

    public int layer;

    public GameObject() : this("New Game Object") { }

    public GameObject(string name)
    {
        this.name = name;
        Attach(new Transform());
        All.Add(this);
    }

    public Transform transform { get; private set; }

    public bool activeSelf => _active;
    public bool activeInHierarchy => _active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

    /// <summary>
    /// Only the flag changes here; Unity also calls OnEnable or OnDisable on the affected scripts.
    /// </summary>
    public void SetActive(bool value) => _active = value;

    /// <summary>
    /// No Awake or OnEnable is called on the new component here, unlike Unity, which calls both at
    /// once when the GameObject is active.
    /// </summary>
    public T AddComponent<T>() where T : Component
    {
        // IL2CPP-registered types are built through their (IntPtr) constructor, as the game does.
        ConstructorInfo withPtr = typeof(T).GetConstructor(new[] { typeof(IntPtr) });
        T c = withPtr != null ? (T)withPtr.Invoke(new object[] { IntPtr.Zero }) : Activator.CreateInstance<T>();
        if (c is Transform replacement) transform.ReplaceWith(replacement);
        Attach(c);
        return c;
    }

    private void Attach(Component c)
    {
        c.gameObject = this;
        if (c is Transform t)
        {
            if (transform != null) Components.Remove(transform);
            transform = t;
        }
        Components.Add(c);
    }

    internal void Detach(Component c)
    {
        Call(c, "OnDestroy");
        c.destroyed = true;
        Components.Remove(c);
    }

    public T GetComponent<T>() where T : Component => Components.OfType<T>().FirstOrDefault();

    public T GetComponentInChildren<T>(bool includeInactive = false) where T : Component
    {
        if (!includeInactive && !activeInHierarchy) return null;
        T own = GetComponent<T>();
        if (own != null) return own;
        foreach (Transform child in transform.Children)
        {
            T found = child.gameObject.GetComponentInChildren<T>(includeInactive);
            if (found != null) return found;
        }
        return null;
    }

    public T[] GetComponentsInChildren<T>(bool includeInactive = false) where T : Component
    {
        if (!includeInactive && !activeInHierarchy) return Array.Empty<T>();
        return Components.OfType<T>()
            .Concat(transform.Children.SelectMany(c => c.gameObject.GetComponentsInChildren<T>(includeInactive))).ToArray();
    }

    public T GetComponentInParent<T>() where T : Component
    {
        for (Transform t = transform; t != null; t = t.parent)
        {
            T found = t.gameObject.GetComponent<T>();
            if (found != null) return found;
        }
        return null;
    }

    internal void DestroyTree()
    {
        foreach (Transform child in transform.Children.ToArray()) child.gameObject.DestroyTree();
        foreach (Component c in Components.ToArray()) if (c is not Transform) Detach(c);
        transform.SetParent(null, false);
        transform.destroyed = true;
        destroyed = true;
        All.Remove(this);
    }
}

public class Component : Object
{
    public Component() { }
    public Component(IntPtr ptr) { }

    public GameObject gameObject { get; internal set; }
    public Transform transform => gameObject.transform;

    public override string name { get => gameObject.name; set => gameObject.name = value; }

    public T GetComponent<T>() where T : Component => gameObject.GetComponent<T>();
    public T GetComponentInChildren<T>(bool includeInactive = false) where T : Component => gameObject.GetComponentInChildren<T>(includeInactive);
    public T[] GetComponentsInChildren<T>(bool includeInactive = false) where T : Component => gameObject.GetComponentsInChildren<T>(includeInactive);
    public T GetComponentInParent<T>() where T : Component => gameObject.GetComponentInParent<T>();
}

public class Behaviour : Component
{
    public Behaviour() { }
    public Behaviour(IntPtr ptr) : base(ptr) { }

    public bool enabled { get; set; } = true;
}

public class MonoBehaviour : Behaviour
{
    public MonoBehaviour() { }
    public MonoBehaviour(IntPtr ptr) : base(ptr) { }
}

public class Transform : Component
{
    internal readonly List<Transform> Children = new();
    private Transform _parent;
    private Vector3 _localPosition;

    public Transform() { }
    public Transform(IntPtr ptr) : base(ptr) { }

    public virtual Vector3 localPosition { get => _localPosition; set => _localPosition = value; }
    public Quaternion localRotation { get; set; } = Quaternion.identity;
    public Vector3 localScale { get; set; } = Vector3.one;

    public Transform parent { get => _parent; set => SetParent(value, true); }
    public int childCount => Children.Count;
    public Transform GetChild(int index) => Children[index];

    public Vector3 position
    {
        get => _parent == null ? localPosition : _parent.TransformPoint(localPosition);
        set => localPosition = _parent == null ? value : _parent.InverseTransformPoint(value);
    }

    public Quaternion rotation
    {
        get => _parent == null ? localRotation : _parent.rotation * localRotation;
        set => localRotation = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * value;
    }

    public Vector3 TransformPoint(Vector3 p)
    {
        Vector3 inParent = localPosition + localRotation * Vector3.Scale(localScale, p);
        return _parent == null ? inParent : _parent.TransformPoint(inParent);
    }

    public Vector3 InverseTransformPoint(Vector3 p)
    {
        Vector3 inParent = _parent == null ? p : _parent.InverseTransformPoint(p);
        Vector3 q = Quaternion.Inverse(localRotation) * (inParent - localPosition);
        return new Vector3(q.x / localScale.x, q.y / localScale.y, q.z / localScale.z);
    }

    public void SetParent(Transform newParent, bool worldPositionStays = true)
    {
        Vector3 pos = position;
        Quaternion rot = rotation;
        _parent?.Children.Remove(this);
        _parent = newParent;
        _parent?.Children.Add(this);
        // Only world position and rotation are kept here; Unity also adjusts localScale so that
        // the world scale stays the same.
        if (worldPositionStays)
        {
            position = pos;
            rotation = rot;
        }
    }

    /// <summary>
    /// Root objects give 0 and cannot be reordered in this stub, unlike Unity, which keeps an order
    /// among a scene's root objects.
    /// </summary>
    public int GetSiblingIndex() => _parent == null ? 0 : _parent.Children.IndexOf(this);

    public void SetSiblingIndex(int index)
    {
        if (_parent == null) return;
        _parent.Children.Remove(this);
        _parent.Children.Insert(Mathf.Clamp(index, 0, _parent.Children.Count), this);
    }

    public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);

    // Adding a RectTransform swaps the plain Transform for it, keeping its place in the hierarchy.
    internal void ReplaceWith(Transform next)
    {
        next._localPosition = _localPosition;
        next.localRotation = localRotation;
        next.localScale = localScale;
        next._parent = _parent;
        if (_parent != null) _parent.Children[_parent.Children.IndexOf(this)] = next;
        foreach (Transform child in Children) { child._parent = next; next.Children.Add(child); }
        Children.Clear();
        destroyed = true;
    }
}

public static class Time
{
    public static float unscaledTime { get; private set; }

    internal static void Advance(float seconds) => unscaledTime += seconds;
}

// The host loop's side of the engine: one call is one frame.
public static class EngineLoop
{
    public static void Step(float seconds)
    {
        Time.Advance(seconds);
        foreach (GameObject go in GameObject.All.ToArray())
        {
            if (go.destroyed || !go.activeInHierarchy) continue;
            foreach (Component c in go.Components.ToArray())
                if (c is MonoBehaviour b && b.enabled && !b.destroyed) Object.Call(b, "Update");
        }
        Mouse.current?.EndFrame();
        Keyboard.current?.EndFrame();
    }

    // A scene load replaces every live object.
    public static void Reset()
    {
        foreach (GameObject go in GameObject.All.ToArray())
            if (!go.destroyed && go.transform.parent == null) Object.Destroy(go);
    }
}
