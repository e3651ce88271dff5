// Stand-in for the MultiMiniMap mod's minimap: a view redrawn each frame through an overlay that records its draws.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace ClearMinimap;

public class MinimapView : MonoBehaviour
{
    public MinimapOverlay overlay = new MinimapOverlay();

    public MinimapView() { }
    public MinimapView(IntPtr ptr) : base(ptr) { }

    // Other mods postfix this to draw on top; a new frame starts from an empty overlay.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void draw_content(Rect panel, bool map_available)
    {
        overlay.Drawn.Clear();
    }
}

public class MinimapOverlay
{
    public readonly List<DrawnTexture> Drawn = new List<DrawnTexture>();

    public void texture(Rect rect, Texture2D tex, Rect uv, Color color, float angle)
    {
        Drawn.Add(new DrawnTexture(rect, color, angle));
    }
}

public readonly record struct DrawnTexture(Rect Rect, Color Color, float Angle);
