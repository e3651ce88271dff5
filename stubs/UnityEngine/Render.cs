// Stand-in for the Unity engine (canvases, cameras, physics, textures and the line renderer): nothing is
// drawn; components hold their settings, overlay canvases map screen pixels to world positions, and
// raycasts hit the registered box colliders.
using System;
using System.Collections.Generic;

namespace UnityEngine;

/// <summary>
/// Most values only pass through plain properties. The computed parts are the screen-point mapping
/// onto a rect's plane and RaycastAll, which tests each found Collider against the layer mask and
/// the trigger rule.
/// </summary>
public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }

public class Canvas : Behaviour
{
    public RenderMode renderMode { get; set; }
    public Camera worldCamera { get; set; }
    public int sortingOrder { get; set; }

    public Canvas rootCanvas
    {
        get
        {
            Canvas root = this;
            for (Transform t = transform.parent; t != null; t = t.parent)
                root = t.GetComponent<Canvas>() ?? root;
            return root;
        }
    }

    public bool isRootCanvas => rootCanvas == this;
}

public class Camera : Behaviour
{
    /// <summary>
    /// Returns any Camera it finds, while Unity returns the first enabled camera tagged MainCamera.
    /// </summary>
    public static Camera main => Object.FindObjectOfType<Camera>();
}

public static class RectTransformUtility
{
    public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam) =>
        ScreenPointToLocalPointInRectangle(rect, screenPoint, cam, out Vector2 local) && rect.rect.Contains(local);

    // Screen pixels are world x/y here, so the screen ray runs along +z onto the rect's plane.
    public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
    {
        localPoint = Vector2.zero;
        Vector3 normal = rect.rotation * Vector3.forward;
        if (Mathf.Abs(normal.z) < 1e-6f) return false;
        var origin = new Vector3(screenPoint.x, screenPoint.y, 0f);
        float t = Vector3.Dot(rect.position - origin, normal) / normal.z;
        localPoint = rect.InverseTransformPoint(origin + Vector3.forward * t);
        return true;
    }
}

public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }

public struct RaycastHit
{
    public Vector3 point { get; set; }
    public float distance { get; set; }
    public Collider collider { get; set; }
}

public class Collider : Component
{
    public bool isTrigger { get; set; }

    internal virtual bool Raycast(Vector3 origin, Vector3 dir, out float distance)
    {
        distance = 0f;
        return false;
    }
}

public class BoxCollider : Collider
{
    public Vector3 center { get; set; }
    public Vector3 size { get; set; } = Vector3.one;

    // Slab test against the axis-aligned box.
    internal override bool Raycast(Vector3 origin, Vector3 dir, out float distance)
    {
        // The box ignores rotation and scale here; Unity's box collider follows both.
        Vector3 min = transform.position + center - size / 2f, max = transform.position + center + size / 2f;
        float near = float.NegativeInfinity, far = float.PositiveInfinity;
        float[] o = { origin.x, origin.y, origin.z }, d = { dir.x, dir.y, dir.z }, lo = { min.x, min.y, min.z }, hi = { max.x, max.y, max.z };
        for (int i = 0; i < 3; i++)
        {
            if (Mathf.Abs(d[i]) < 1e-9f)
            {
                if (o[i] < lo[i] || o[i] > hi[i]) { distance = 0f; return false; }
                continue;
            }
            float a = (lo[i] - o[i]) / d[i], b = (hi[i] - o[i]) / d[i];
            near = Math.Max(near, Math.Min(a, b));
            far = Math.Min(far, Math.Max(a, b));
        }
        distance = Math.Max(near, 0f);
        return near <= far && far >= 0f;
    }
}

public static class Physics
{
    public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
    {
        Vector3 dir = direction.normalized;
        var hits = new List<RaycastHit>();
        foreach (Collider c in Object.FindObjectsOfType<Collider>())
        {
            if ((layerMask & (1 << c.gameObject.layer)) == 0) continue;
            // UseGlobal acts as Collide here; in Unity it follows Physics.queriesHitTriggers.
            if (c.isTrigger && queryTriggerInteraction == QueryTriggerInteraction.Ignore) continue;
            if (c.Raycast(origin, dir, out float d) && d <= maxDistance)
                hits.Add(new RaycastHit { point = origin + dir * d, distance = d, collider = c });
        }
        return hits.ToArray();
    }
}

public class Texture : Object
{
    public int width { get; protected set; }
    public int height { get; protected set; }
}

public class Texture2D : Texture
{
    private static Texture2D s_white;

    public Texture2D(int width, int height)
    {
        this.width = width;
        this.height = height;
    }

    public static Texture2D whiteTexture => s_white ??= new Texture2D(4, 4) { name = "UnityWhite" };
}

public class Sprite : Object
{
    public Texture2D texture { get; private set; }
    public Rect rect { get; private set; }

    /// <summary>
    /// The pivot is dropped here; Unity keeps it on the sprite.
    /// </summary>
    public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new() { texture = texture, rect = rect };
}

public class Shader : Object
{
    /// <summary>
    /// Any name gives a new shader here; Unity returns null for an unknown name.
    /// </summary>
    public static Shader Find(string name) => new() { name = name };
}

public class Material : Object
{
    private readonly Dictionary<string, int> _ints = new();

    public Material(Shader shader) => this.shader = shader;

    public Shader shader { get; set; }
    public Color color { get; set; } = Color.white;
    public int renderQueue { get; set; } = 3000;

    public void SetInt(string name, int value) => _ints[name] = value;
    public int GetInt(string name) => _ints.TryGetValue(name, out int v) ? v : 0;
}

public class Renderer : Component
{
    public Material material { get; set; }
    public bool enabled { get; set; } = true;
}

public enum LineAlignment { View, TransformZ }

public class LineRenderer : Renderer
{
    private Vector3[] _positions = Array.Empty<Vector3>();

    public int positionCount
    {
        get => _positions.Length;
        set => Array.Resize(ref _positions, value);
    }

    public void SetPositions(Vector3[] positions) => Array.Copy(positions, _positions, Math.Min(positions.Length, _positions.Length));
    public Vector3 GetPosition(int index) => _positions[index];

    public float startWidth { get; set; } = 1f;
    public float endWidth { get; set; } = 1f;
    public Color startColor { get; set; } = Color.white;
    public Color endColor { get; set; } = Color.white;
    public bool useWorldSpace { get; set; } = true;
    public LineAlignment alignment { get; set; }
}
