/*
 * Converts between world XZ positions and phone-map coordinates, turns short clicks on the phone
 * map into destinations, and draws the route as rotated UI images on the map. The same route can
 * also be drawn on the MultiMiniMap minimap through reflection and a Harmony postfix.
 * MapProjection is calibrated by sampling the game's MapPositionUtility, and MapOverlay
 * recalibrates it before every click conversion and every route draw. MinimapBridge.TryPatch has
 * to succeed once before its postfix runs. After that, each minimap content draw pulls the current
 * route and projection from GpsCore.Instance. RouteResult carries the points and status of one
 * pathfinding run.
 */
using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;
using Il2CppScheduleOne.DevUtilities;
using Il2CppScheduleOne.Map;
using Il2CppScheduleOne.UI.Phone.Map;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace LannoVio;

/// <summary>
/// Linear mapping between world XZ and phone-map coordinates, calibrated from the game's map utility.
/// </summary>
internal class MapProjection
{
    /// <summary>
    /// Map position of the world origin: the constant offset of the affine world-to-map mapping.
    /// </summary>
    private Vector2 _origin;
    /// <summary>
    /// Map-space change for one meter along world X; together with _perMeterZ it forms the columns
    /// of a 2x2 matrix.
    /// </summary>
    private Vector2 _perMeterX;
    private Vector2 _perMeterZ;
    /// <summary>
    /// Determinant of the matrix [perMeterX perMeterZ]. MapToWorldXZ divides by it to invert the
    /// mapping, and UnitsPerMeter is derived from it.
    /// </summary>
    private float _det;
    /// <summary>
    /// Keeps the diagnostic log to the first calibration, since Calibrate runs on every click and
    /// every draw.
    /// </summary>
    private bool _logged;

    public bool Valid { get; private set; }
    /// <summary>
    /// Geometric mean of the two axis scales. For example, if one meter maps to 0.5 units on both
    /// axes, det = 0.25 and this is 0.5. It stays 1 until a calibration succeeds.
    /// </summary>
    public float UnitsPerMeter { get; private set; } = 1f;
    public Vector2 PerMeterX => _perMeterX;
    public Vector2 PerMeterZ => _perMeterZ;

    public static MapPositionUtility Util =>
        Singleton<MapPositionUtility>.InstanceExists ? Singleton<MapPositionUtility>.Instance : null;

    /// <summary>
    /// Samples the utility 1000 m apart and divides by 1000, so rounding in the sampled positions
    /// is small next to the differences. Without a utility it returns false and leaves the earlier
    /// vectors in place.
    /// </summary>
    public bool Calibrate()
    {
        MapPositionUtility util = Util;
        if (util == null)
        {
            Valid = false;
            return false;
        }

        Vector2 origin = util.GetMapPosition(Vector3.zero);
        Vector2 alongX = util.GetMapPosition(new Vector3(1000f, 0f, 0f));
        Vector2 alongZ = util.GetMapPosition(new Vector3(0f, 0f, 1000f));
        // The diagonal sample is used only to measure linearity in the one-time log.
        Vector2 diagonal = util.GetMapPosition(new Vector3(1000f, 0f, 1000f));

        _origin = origin;
        _perMeterX = (alongX - origin) / 1000f;
        _perMeterZ = (alongZ - origin) / 1000f;
        _det = _perMeterX.x * _perMeterZ.y - _perMeterZ.x * _perMeterX.y;
        // Collinear or zero axes give a near-zero determinant, which cannot be inverted, so the
        // projection is marked invalid.
        Valid = Mathf.Abs(_det) > 1e-12f;
        UnitsPerMeter = Mathf.Sqrt(Mathf.Abs(_det));

        if (!_logged)
        {
            _logged = true;
            // For an affine mapping, origin + 1000·X + 1000·Z lands exactly on the sampled
            // diagonal. Any distance left over shows non-linearity, and the log flags it above 0.5
            // map units.
            float linearityError = (origin + _perMeterX * 1000f + _perMeterZ * 1000f - diagonal).magnitude;
            string originPoint = util.OriginPoint != null ? RoutePlanner.Fmt(util.OriginPoint.position) : "null";
            GpsMod.Log.Msg(
                $"Map projection: origin={origin}, perMeterX={_perMeterX}, perMeterZ={_perMeterZ}, scale={UnitsPerMeter:F4} map units/m, " +
                $"linearity error={linearityError:F4} ({(linearityError < 0.5f ? "OK" : "NON-LINEAR, clicks may be off")}). " +
                $"OriginPoint={originPoint}, " +
                $"MapDimensions={util.MapDimensions}, conversionFactor={util.conversionFactor}");
            if (!Valid)
                GpsMod.Log.Error("Map projection is degenerate; map clicks can't be converted to world positions.");
        }
        return Valid;
    }

    /// <summary>
    /// Prefers the live utility. Only when it is gone does this use the cached linear model, which
    /// ignores world Y.
    /// </summary>
    public Vector2 WorldToMap(Vector3 world)
    {
        MapPositionUtility util = Util;
        if (util != null) return util.GetMapPosition(world);
        return _origin + _perMeterX * world.x + _perMeterZ * world.z;
    }

    /// <summary>
    /// Inverts the 2x2 matrix by Cramer's rule, so it is only meaningful after Calibrate returned
    /// true. Example: perMeterX=(0.5,0), perMeterZ=(0,0.5), det=0.25, rel=(10,20) gives
    /// x=(10·0.5−0·20)/0.25=20 and z=(0.5·20−10·0)/0.25=40.
    /// </summary>
    public Vector2 MapToWorldXZ(Vector2 map)
    {
        Vector2 rel = map - _origin;
        float x = (rel.x * _perMeterZ.y - _perMeterZ.x * rel.y) / _det;
        float z = (_perMeterX.x * rel.y - rel.x * _perMeterX.y) / _det;
        return new Vector2(x, z);
    }
}

/// <summary>
/// Handles clicks on the phone map and draws the route on it.
/// </summary>
internal class MapOverlay
{
    /// <summary>
    /// Shared across instances. It is set whenever the map app opens or closes, or lazily by App.
    /// </summary>
    private static MapApp s_app;

    private readonly MapProjection _proj = new();
    /// <summary>
    /// Pool of route bar images. Entries at index _usedSegments and above are hidden but kept for
    /// reuse.
    /// </summary>
    private readonly List<Image> _segments = new();
    private RectTransform _layer;
    private Image _destMarker;
    private int _usedSegments;
    /// <summary>
    /// _downPos, _downTime and _leftDownOnMap record the left press, so the release can be
    /// classified as a click or a drag.
    /// </summary>
    private Vector2 _downPos;
    private float _downTime;
    private bool _leftDownOnMap;
    /// <summary>
    /// _checkedPoiAlignment and _loggedDraw limit their diagnostics to the first occurrence.
    /// </summary>
    private bool _checkedPoiAlignment;
    private bool _loggedDraw;

    public static void OnMapAppSetOpen(MapApp app, bool open)
    {
        s_app = app;
        GpsMod.Verbose($"MapApp.SetOpen({open})");
    }

    /// <summary>
    /// Returns the cached app, or falls back to the player singleton and caches it.
    /// </summary>
    private static MapApp App
    {
        get
        {
            if (s_app != null) return s_app;
            if (PlayerSingleton<MapApp>.InstanceExists)
                s_app = PlayerSingleton<MapApp>.Instance;
            return s_app;
        }
    }

    public MapProjection Projection => _proj;

    /// <summary>
    /// Meant to run every frame. When the map is closed the pending press is dropped, so a release
    /// after reopening is not taken as a click.
    /// </summary>
    public void HandleInput(GpsCore core)
    {
        MapApp app = App;
        if (app == null || !app.isOpen)
        {
            _leftDownOnMap = false;
            return;
        }

        Mouse mouse = Mouse.current;
        if (mouse == null) return;

        Vector2 pos = mouse.position.ReadValue();

        if (mouse.leftButton.wasPressedThisFrame)
        {
            // Whether the press started over the map decides if its release can set a destination.
            _leftDownOnMap = IsOverMap(app, pos);
            _downPos = pos;
            _downTime = Time.unscaledTime;
        }

        if (mouse.leftButton.wasReleasedThisFrame && _leftDownOnMap)
        {
            _leftDownOnMap = false;
            // A click must stay within 8 px and last under 0.6 s. A 30 px drag used to pan the map
            // is therefore ignored.
            if ((pos - _downPos).magnitude <= 8f && Time.unscaledTime - _downTime < 0.6f)
            {
                if (TryScreenToWorldXZ(app, pos, out Vector2 worldXZ))
                    core.SetDestination(worldXZ, "map left-click");
            }
            else
            {
                GpsMod.Verbose("Map drag ignored (not a click).");
            }
        }

        // Right-click acts on press. The "Set" option (case-insensitive) sets a destination; any
        // other value clears the route.
        if (mouse.rightButton.wasPressedThisFrame && IsOverMap(app, pos))
        {
            if (string.Equals(GpsMod.Cfg.RightClickAction.Value, "Set", System.StringComparison.OrdinalIgnoreCase))
            {
                if (TryScreenToWorldXZ(app, pos, out Vector2 worldXZ))
                    core.SetDestination(worldXZ, "map right-click");
            }
            else
            {
                core.ClearRoute("map right-click");
            }
        }
    }

    /// <summary>
    /// Screen-space-overlay canvases must be passed a null camera to RectTransformUtility. Other
    /// canvases use their world camera, or the main camera if none is set.
    /// </summary>
    private static Camera GetUICamera(RectTransform rt)
    {
        Canvas canvas = rt.GetComponentInParent<Canvas>();
        if (canvas == null) return null;
        Canvas root = canvas.rootCanvas;
        if (root.renderMode == RenderMode.ScreenSpaceOverlay) return null;
        return root.worldCamera != null ? root.worldCamera : Camera.main;
    }

    /// <summary>
    /// Prefers the scroll rect's viewport, the visible part of the map. It falls back to the scroll
    /// rect itself, then to the app's content rect.
    /// </summary>
    private static RectTransform Viewport(MapApp app)
    {
        ScrollRect scroll = app.uiPanel != null ? app.uiPanel.mapScrollRect : null;
        if (scroll != null)
            return scroll.viewport != null ? scroll.viewport : scroll.GetComponent<RectTransform>();
        return app.ContentRect;
    }

    private static bool IsOverMap(MapApp app, Vector2 screenPos)
    {
        RectTransform viewport = Viewport(app);
        if (viewport == null) return false;
        return RectTransformUtility.RectangleContainsScreenPoint(viewport, screenPos, GetUICamera(viewport));
    }

    /// <summary>
    /// Converts the screen point into _layer's local space. Because the layer shares the POI icons'
    /// anchors, with a centred pivot and zero offset, that local point is in the same space as POI
    /// anchored positions. The projection then maps it back to world XZ.
    /// </summary>
    private bool TryScreenToWorldXZ(MapApp app, Vector2 screenPos, out Vector2 worldXZ)
    {
        worldXZ = default;
        if (!EnsureLayer(app) || !_proj.Calibrate())
        {
            GpsMod.Log.Warning("Map click ignored: map layer or projection not ready.");
            return false;
        }

        Camera cam = GetUICamera(_layer);
        if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(_layer, screenPos, cam, out Vector2 mapPos))
        {
            GpsMod.Log.Warning("Map click ignored: could not convert screen point to map space.");
            return false;
        }

        worldXZ = _proj.MapToWorldXZ(mapPos);
        GpsMod.Verbose($"Map click: screen={screenPos} map={mapPos} world XZ={worldXZ} (cam={(cam != null ? cam.name : "none")})");
        return true;
    }

    /// <summary>
    /// Reuses the layer while it is still parented to the current POI container. Otherwise it
    /// rebuilds the layer, for example after the map UI was recreated.
    /// </summary>
    private bool EnsureLayer(MapApp app)
    {
        RectTransform container = app.PoIContainer;
        if (container == null) return false;
        if (_layer != null && _layer.parent == container) return true;

        if (_layer != null)
            Object.Destroy(_layer.gameObject);
        // The old segments and marker were children of the destroyed layer, so only the references
        // are dropped.
        _segments.Clear();
        _destMarker = null;

        Vector2 anchorMin = new Vector2(0.5f, 0.5f);
        Vector2 anchorMax = anchorMin;
        int siblingIndex = -1;
        // Finds the POI icon with the lowest sibling index and copies its anchors. Inserting the
        // layer at that index makes it render before, and so underneath, every POI icon.
        try
        {
            foreach (POI poi in Object.FindObjectsOfType<POI>())
            {
                if (poi == null || poi.UI == null || poi.UI.parent != container) continue;
                int index = poi.UI.GetSiblingIndex();
                if (siblingIndex < 0 || index < siblingIndex)
                {
                    siblingIndex = index;
                    anchorMin = poi.UI.anchorMin;
                    anchorMax = poi.UI.anchorMax;
                }
            }
        }
        catch (System.Exception ex)
        {
            // If the scan throws, the defaults apply: centre anchors and the last sibling
            // position.
            GpsMod.Verbose("POI scan failed: " + ex.Message);
        }

        GameObject go = new GameObject("GPS_MapLayer");
        _layer = go.AddComponent<RectTransform>();
        _layer.SetParent(container, false);
        _layer.anchorMin = anchorMin;
        _layer.anchorMax = anchorMax;
        _layer.pivot = new Vector2(0.5f, 0.5f);
        // Zero size, a centred pivot and zero offset put the layer's local origin exactly on its
        // anchor point.
        _layer.sizeDelta = Vector2.zero;
        _layer.anchoredPosition = Vector2.zero;
        _layer.localScale = Vector3.one;
        _layer.localRotation = Quaternion.identity;
        if (siblingIndex >= 0)
            _layer.SetSiblingIndex(siblingIndex);
        else
            _layer.SetAsLastSibling();

        GpsMod.Log.Msg(
            $"Map layer created in '{container.name}' at sibling {_layer.GetSiblingIndex()}/{container.childCount} " +
            $"(anchors {anchorMin}/{anchorMax}, container size {container.rect.size}).");
        CheckPoiAlignment(container);
        return true;
    }

    /// <summary>
    /// Runs once. It logs up to three POIs, comparing each icon's anchoredPosition with the
    /// projected world position. A small diff confirms that the layer space and the projection
    /// agree.
    /// </summary>
    private void CheckPoiAlignment(RectTransform container)
    {
        if (_checkedPoiAlignment) return;
        _checkedPoiAlignment = true;
        try
        {
            int count = 0;
            foreach (POI poi in Object.FindObjectsOfType<POI>())
            {
                if (poi == null || poi.UI == null || poi.UI.parent != container) continue;
                Vector2 projected = _proj.WorldToMap(poi.transform.position);
                Vector2 anchored = poi.UI.anchoredPosition;
                GpsMod.Log.Msg($"POI check '{poi.gameObject.name}': anchoredPosition={anchored}, GetMapPosition={projected}, diff={(anchored - projected).magnitude:F2}");
                if (++count >= 3) break;
            }
            if (count == 0)
                GpsMod.Verbose("POI alignment check: no POI UI found under the container.");
        }
        catch (System.Exception ex)
        {
            GpsMod.Verbose("POI alignment check failed: " + ex.Message);
        }
    }

    /// <summary>
    /// Creates a centre-anchored image under the layer. raycastTarget is off so route images don't
    /// take pointer events.
    /// </summary>
    private Image NewImage(string name, Color color)
    {
        GameObject go = new GameObject(name);
        RectTransform rt = go.AddComponent<RectTransform>();
        rt.SetParent(_layer, false);
        Vector2 center = new Vector2(0.5f, 0.5f);
        rt.anchorMax = center;
        rt.anchorMin = center;
        rt.pivot = new Vector2(0.5f, 0.5f);
        Image image = go.AddComponent<Image>();
        image.color = color;
        image.raycastTarget = false;
        return image;
    }

    /// <summary>
    /// Needs ShowOnMap, an app, a layer and a valid calibration; otherwise the previous drawing
    /// stays as it is.
    /// </summary>
    public void DrawRoute(List<Vector3> points, Vector3 destination)
    {
        if (!GpsMod.Cfg.ShowOnMap.Value) return;
        MapApp app = App;
        if (app == null || !EnsureLayer(app) || !_proj.Calibrate()) return;

        Color color = GpsMod.Cfg.ParseLineColor();
        // Converts the configured width from meters to map units, with a minimum of 1. For
        // example, 4 m at 0.5 units/m gives 2.
        float thickness = Mathf.Max(1f, GpsMod.Cfg.MapLineWidthMeters.Value * _proj.UnitsPerMeter);

        List<Vector2> mapPoints = new();
        // Keeps the first and last points, plus a point each time at least 8 m of path has built
        // up. With points 3 m apart, every third point is kept (3, 6, 9 ≥ 8).
        float sinceLast = 0f;
        for (int i = 0; i < points.Count; i++)
        {
            if (i > 0) sinceLast += Vector3.Distance(points[i - 1], points[i]);
            if (i == 0 || i == points.Count - 1 || sinceLast >= 8f)
            {
                mapPoints.Add(_proj.WorldToMap(points[i]));
                sinceLast = 0f;
            }
        }

        _usedSegments = 0;
        for (int i = 0; i < mapPoints.Count - 1; i++)
        {
            Vector2 from = mapPoints[i];
            Vector2 to = mapPoints[i + 1];
            Vector2 delta = to - from;
            float length = delta.magnitude;
            // Skips near-zero bars, whose Atan2 direction would be meaningless.
            if (length < 0.01f) continue;

            Image seg = GetSegment(_usedSegments++, color);
            RectTransform rt = seg.rectTransform;
            // Each bar is longer than its span by half the thickness, so consecutive rotated bars
            // overlap at bends instead of leaving gaps.
            rt.sizeDelta = new Vector2(length + thickness * 0.5f, thickness);
            rt.anchoredPosition = (from + to) * 0.5f;
            rt.localRotation = Quaternion.Euler(0f, 0f, Mathf.Atan2(delta.y, delta.x) * Mathf.Rad2Deg);
            seg.color = color;
            seg.gameObject.SetActive(true);
        }
        // Hides pooled bars left over from a longer earlier route.
        for (int i = _usedSegments; i < _segments.Count; i++)
        {
            if (_segments[i] != null) _segments[i].gameObject.SetActive(false);
        }

        // The destination marker is created once and reused. It is a square rotated 45° into a
        // diamond, 3.5 times the line thickness, in a lighter tint, and moved last so it draws
        // above the bars.
        if (_destMarker == null)
            _destMarker = NewImage("GPS_MapDestination", color);
        RectTransform markerRt = _destMarker.rectTransform;
        markerRt.sizeDelta = Vector2.one * thickness * 3.5f;
        markerRt.anchoredPosition = _proj.WorldToMap(destination);
        markerRt.localRotation = Quaternion.Euler(0f, 0f, 45f);
        _destMarker.color = Color.Lerp(color, Color.white, 0.35f);
        _destMarker.gameObject.SetActive(true);
        _destMarker.transform.SetAsLastSibling();

        if (!_loggedDraw)
        {
            _loggedDraw = true;
            GpsMod.Log.Msg($"Route drawn on phone map: {_usedSegments} segments, thickness {thickness:F1} map units.");
        }
    }

    /// <summary>
    /// Recolors every pooled image, hidden ones included, so later reuse has the current color. It
    /// also hides the drawing if the map display was turned off.
    /// </summary>
    public void ApplyStyle()
    {
        Color color = GpsMod.Cfg.ParseLineColor();
        foreach (Image seg in _segments)
        {
            if (seg != null) seg.color = color;
        }
        if (_destMarker != null)
            _destMarker.color = Color.Lerp(color, Color.white, 0.35f);
        if (!GpsMod.Cfg.ShowOnMap.Value)
            ClearMap();
    }

    /// <summary>
    /// Pads the pool with nulls up to the index and creates the image there on first use.
    /// </summary>
    private Image GetSegment(int index, Color color)
    {
        while (_segments.Count <= index) _segments.Add(null);
        if (_segments[index] == null)
            _segments[index] = NewImage("GPS_MapSeg" + index, color);
        return _segments[index];
    }

    /// <summary>
    /// Hides the images but keeps them for the next DrawRoute.
    /// </summary>
    public void ClearMap()
    {
        foreach (Image seg in _segments)
        {
            if (seg != null) seg.gameObject.SetActive(false);
        }
        if (_destMarker != null) _destMarker.gameObject.SetActive(false);
        _usedSegments = 0;
    }

    /// <summary>
    /// Destroying the layer also destroys its child bars and marker, so only the references are
    /// cleared.
    /// </summary>
    public void Destroy()
    {
        if (_layer != null) Object.Destroy(_layer.gameObject);
        _layer = null;
        _segments.Clear();
        _destMarker = null;
    }
}

/// <summary>
/// Optional hook into the MultiMiniMap add-on to draw the route on its minimap.
/// </summary>
internal static class MinimapBridge
{
    /// <summary>
    /// World meters spanned by the full minimap panel width. A point 110 m from the player along an
    /// axis lands on the panel edge.
    /// </summary>
    private const float WindowMeters = 220f;

    /// <summary>
    /// Reused for every reflected texture call instead of allocating a new array each time.
    /// </summary>
    private static readonly object[] s_args = new object[5];
    private static FieldInfo s_overlayField;
    private static MethodInfo s_texture;
    /// <summary>
    /// Ensures draw failures are logged only once.
    /// </summary>
    private static bool s_errorLogged;

    public static bool Available { get; private set; }

    /// <summary>
    /// Finds the minimap type by name in any loaded assembly. The postfix is installed and
    /// Available set only when both draw_content and the overlay's texture method resolve. Any
    /// exception is logged as a warning and leaves the bridge disabled.
    /// </summary>
    public static void TryPatch(Harmony harmony)
    {
        try
        {
            System.Type viewType = null;
            foreach (Assembly asm in System.AppDomain.CurrentDomain.GetAssemblies())
            {
                viewType = asm.GetType("ClearMinimap.MinimapView", false);
                if (viewType != null) break;
            }
            if (viewType == null)
            {
                GpsMod.Log.Msg("MultiMiniMap not installed: minimap route disabled.");
                return;
            }

            MethodInfo drawContent = AccessTools.Method(viewType, "draw_content");
            s_overlayField = AccessTools.Field(viewType, "overlay");
            s_texture = s_overlayField != null ? AccessTools.Method(s_overlayField.FieldType, "texture") : null;
            if (drawContent == null || s_texture == null)
            {
                GpsMod.Log.Warning("MultiMiniMap found but its drawing code changed; minimap route disabled.");
                return;
            }

            harmony.Patch(drawContent, postfix: new HarmonyMethod(typeof(MinimapBridge), nameof(Postfix)));
            Available = true;
            GpsMod.Log.Msg("MultiMiniMap found (" + viewType.Assembly.GetName().Name + "): route will be drawn on the minimap.");
        }
        catch (System.Exception ex)
        {
            GpsMod.Log.Warning("MultiMiniMap hook failed: " + ex.Message);
        }
    }

    /// <summary>
    /// Harmony matches __instance, panel and map_available by name to the patched method. Without a
    /// route it returns silently, and after the first error later exceptions are swallowed
    /// unlogged.
    /// </summary>
    private static void Postfix(object __instance, Rect panel, bool map_available)
    {
        if (!map_available || !GpsMod.Cfg.ShowOnMinimap.Value) return;
        try
        {
            GpsCore core = GpsCore.Instance;
            if (core == null || !core.TryGetMinimapRoute(out List<Vector3> points, out int start, out Vector3 dest, out Vector3 player, out MapProjection proj))
                return;
            object overlay = s_overlayField.GetValue(__instance);
            if (overlay == null) return;
            Draw(overlay, panel, points, start, dest, player, proj);
        }
        catch (System.Exception ex)
        {
            if (s_errorLogged) return;
            s_errorLogged = true;
            GpsMod.Log.Warning("Minimap route draw failed (won't repeat): " + ex);
        }
    }

    private static void Draw(object overlay, Rect panel, List<Vector3> pts, int start, Vector3 dest, Vector3 player, MapProjection proj)
    {
        Vector2 ax = proj.PerMeterX;
        Vector2 az = proj.PerMeterZ;
        // Map units covered by WindowMeters along each map axis, from the row norms of the
        // projection matrix. With ax=(0.5,0) and az=(0,−0.5), span=(110,110).
        Vector2 span = WindowMeters * new Vector2(Mathf.Sqrt(ax.x * ax.x + az.x * az.x), Mathf.Sqrt(ax.y * ax.y + az.y * az.y));
        float size = panel.width;

        // Maps a world point to panel pixels relative to the panel centre. Map y is negated to
        // match the panel's y direction.
        Vector2 ToPanel(Vector3 world)
        {
            float dx = world.x - player.x;
            float dz = world.z - player.z;
            Vector2 m = ax * dx + az * dz;
            return new Vector2(m.x / span.x, -m.y / span.y) * size;
        }

        // Clip square half-size, one pixel inside the panel edge.
        float half = size * 0.5f - 1f;
        Vector2 center = panel.center;
        Color baseColor = GpsMod.Cfg.BaseColor();
        // Alpha is at least 0.75 whatever the configured opacity.
        Color color = new Color(baseColor.r, baseColor.g, baseColor.b, Mathf.Max(0.75f, GpsMod.Cfg.LineOpacity.Value));
        float width = Mathf.Max(1.5f, GpsMod.Cfg.MinimapLineWidth.Value);
        float farLimit = 165f;

        // The first index is clamped into the list before the first vertex is read.
        int first = Mathf.Clamp(start, 0, pts.Count - 1);
        Vector2 prevPanel = ToPanel(pts[first]);
        Vector3 prevWorld = pts[first];
        int outsideCount = 0;

        for (int i = start + 1; i < pts.Count; i++)
        {
            Vector3 world = pts[i];
            // Intermediate points less than 4 m (16 = 4²) from the last vertex are skipped; the
            // final point is always used.
            if (i != pts.Count - 1 && (world - prevWorld).sqrMagnitude < 16f) continue;

            Vector2 curPanel = ToPanel(world);
            // Draws only the part of the segment inside the panel. Drawing resets the off-panel
            // counter.
            if (Clip(ref prevPanel, ref curPanel, half, out Vector2 clipA, out Vector2 clipB))
            {
                Segment(overlay, center + clipA, center + clipB, width, color);
                outsideCount = 0;
            }
            else if (RoutePlanner.HorizontalDistance(world, player) > farLimit)
            {
                // Segments that are fully outside and more than 165 m from the player are counted.
                // The 26th one in a row stops the walk, ending the draw early for long routes.
                if (++outsideCount > 25) break;
            }
            // The next segment starts from this point's unclipped panel position.
            prevPanel = ToPanel(world);
            prevWorld = world;
        }

        // A destination beyond the limit is scaled toward the centre so it sits on the inner
        // border. Example: half=99, limit=92, destPanel=(184,46) gives extent 184, scale 0.5 and
        // (92,23), drawn as a smaller 8 px marker.
        Vector2 destPanel = ToPanel(dest);
        float extent = Mathf.Max(Mathf.Abs(destPanel.x), Mathf.Abs(destPanel.y));
        float limit = half - 7f;
        bool inside = extent <= limit;
        if (!inside) destPanel *= limit / extent;
        float markerSize = inside ? 11f : 8f;
        Texture(overlay,
            new Rect(center.x + destPanel.x - markerSize / 2f, center.y + destPanel.y - markerSize / 2f, markerSize, markerSize),
            Color.Lerp(color, Color.white, 0.4f), 45f);
    }

    /// <summary>
    /// Draws a rotated rectangle centred on the segment midpoint, lengthened by the line width so
    /// joints overlap. Segments under 0.5 px are dropped.
    /// </summary>
    private static void Segment(object overlay, Vector2 a, Vector2 b, float width, Color color)
    {
        Vector2 delta = b - a;
        float length = delta.magnitude;
        if (length < 0.5f) return;
        Vector2 mid = (a + b) * 0.5f;
        float angle = Mathf.Atan2(delta.y, delta.x) * Mathf.Rad2Deg;
        Texture(overlay, new Rect(mid.x - (length + width) / 2f, mid.y - width / 2f, length + width, width), color, angle);
    }

    /// <summary>
    /// Calls the overlay's reflected texture method with the rect, a white texture, full UVs, the
    /// color and the angle, in the shared argument array.
    /// </summary>
    private static void Texture(object overlay, Rect rect, Color color, float angle)
    {
        s_args[0] = rect;
        s_args[1] = Texture2D.whiteTexture;
        s_args[2] = new Rect(0f, 0f, 1f, 1f);
        s_args[3] = color;
        s_args[4] = angle;
        s_texture.Invoke(overlay, s_args);
    }

    /// <summary>
    /// Liang-Barsky clip of segment p-q against the square [-h, h].
    /// </summary>
    private static bool Clip(ref Vector2 p, ref Vector2 q, float h, out Vector2 a, out Vector2 b)
    {
        float t0 = 0f;
        float t1 = 1f;
        Vector2 d = q - p;
        // Entries are the left, right, bottom and top edges. qk[i] is how far p lies inside that
        // edge, and pk[i] is the direction component that moves toward it.
        float[] pk = { -d.x, d.x, -d.y, d.y };
        float[] qk = { p.x + h, h - p.x, p.y + h, h - p.y };

        for (int i = 0; i < 4; i++)
        {
            // A segment parallel to an edge is rejected only if it lies outside that edge.
            if (Mathf.Approximately(pk[i], 0f))
            {
                if (qk[i] < 0f)
                {
                    a = b = default;
                    return false;
                }
            }
            else
            {
                float t = qk[i] / pk[i];
                // Negative pk means entering, which raises t0; positive means leaving, which
                // lowers t1. The segment is rejected once the entry would come after the exit.
                if (pk[i] < 0f)
                {
                    if (t > t1)
                    {
                        a = b = default;
                        return false;
                    }
                    if (t > t0) t0 = t;
                }
                else
                {
                    if (t < t0)
                    {
                        a = b = default;
                        return false;
                    }
                    if (t < t1) t1 = t;
                }
            }
        }

        // Example: p=(−20,0), q=(20,0), h=10 gives t0=0.25 and t1=0.75, so a=(−10,0) and b=(10,0).
        a = p + d * t0;
        b = p + d * t1;
        return true;
    }
}

/// <summary>
/// Result of one pathfinding run.
/// </summary>
internal class RouteResult
{
    public List<Vector3> Points = new();
    public RouteMode Mode;
    public bool Complete;
    public string Info = "";
    public double Millis;

    /// <summary>
    /// Sums the straight 3D distances between consecutive points, returning 0 for fewer than two
    /// points.
    /// </summary>
    public float Length()
    {
        float len = 0f;
        for (int i = 1; i < Points.Count; i++) len += Vector3.Distance(Points[i - 1], Points[i]);
        return len;
    }
}
