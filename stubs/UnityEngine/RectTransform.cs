// Stand-in for the Unity engine (RectTransform): Unity's anchor/pivot rules, so rects, offsets and
// anchored positions turn into real local positions under the parent rect.
using System;
using Il2CppInterop.Runtime.InteropTypes.Arrays;

namespace UnityEngine;

/// <summary>
/// Derives a rect from sizeDelta plus the parent rect's size times the anchor spread, offset by the
/// pivot. Under a RectTransform parent, localPosition is read and written as that anchor reference
/// plus anchoredPosition, with z held apart in _z.
/// </summary>
public class RectTransform : Transform
{
    private float _z;

    public RectTransform() { }
    public RectTransform(IntPtr ptr) : base(ptr) { }

    public Vector2 anchorMin { get; set; } = new(0.5f, 0.5f);
    public Vector2 anchorMax { get; set; } = new(0.5f, 0.5f);
    public Vector2 pivot { get; set; } = new(0.5f, 0.5f);
    public Vector2 sizeDelta { get; set; } = new(100f, 100f);
    public Vector2 anchoredPosition { get; set; }

    private RectTransform ParentRect => parent as RectTransform;

    public Rect rect
    {
        get
        {
            Vector2 size = sizeDelta;
            if (ParentRect != null) size += Vector2.Scale(ParentRect.rect.size, anchorMax - anchorMin);
            return new Rect(-pivot.x * size.x, -pivot.y * size.y, size.x, size.y);
        }
    }

    // Where anchoredPosition 0 puts the pivot, in the parent's local space.
    private Vector2 AnchorReference()
    {
        Rect p = ParentRect.rect;
        Vector2 min = p.min + Vector2.Scale(p.size, anchorMin);
        Vector2 max = p.min + Vector2.Scale(p.size, anchorMax);
        return min + Vector2.Scale(max - min, pivot);
    }

    public override Vector3 localPosition
    {
        get
        {
            if (ParentRect == null) return base.localPosition;
            Vector2 xy = AnchorReference() + anchoredPosition;
            return new Vector3(xy.x, xy.y, _z);
        }
        set
        {
            base.localPosition = value;
            if (ParentRect == null) return;
            anchoredPosition = (Vector2)value - AnchorReference();
            _z = value.z;
        }
    }

    public Vector2 offsetMin
    {
        get => anchoredPosition - Vector2.Scale(sizeDelta, pivot);
        set
        {
            Vector2 d = value - offsetMin;
            sizeDelta -= d;
            anchoredPosition += Vector2.Scale(d, Vector2.one - pivot);
        }
    }

    public Vector2 offsetMax
    {
        get => anchoredPosition + Vector2.Scale(sizeDelta, Vector2.one - pivot);
        set
        {
            Vector2 d = value - offsetMax;
            sizeDelta += d;
            anchoredPosition += Vector2.Scale(d, pivot);
        }
    }

    // Bottom-left, top-left, top-right, bottom-right, as Unity orders them.
    public void GetWorldCorners(Il2CppStructArray<Vector3> corners)
    {
        Rect r = rect;
        corners[0] = TransformPoint(new Vector3(r.xMin, r.yMin, 0f));
        corners[1] = TransformPoint(new Vector3(r.xMin, r.yMax, 0f));
        corners[2] = TransformPoint(new Vector3(r.xMax, r.yMax, 0f));
        corners[3] = TransformPoint(new Vector3(r.xMax, r.yMin, 0f));
    }
}
