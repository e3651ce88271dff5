using System.Collections.Generic;
using UnityEngine;

namespace LannoVio;

/// <summary>
/// The route drawn in the world: a line a little above the route points, and an optional beam at the
/// destination. Style settings are re-read by ApplyStyle whenever the config changes.
/// </summary>
internal class RouteLine
{
    // Hidden/Internal-Colored takes its depth test from _ZTest: 8 is CompareFunction.Always (draw over
    // everything), 4 is LessEqual (normal depth testing).
    private const int ZTestAlways = 8;
    private const int ZTestLessEqual = 4;
    private const float BeaconHeight = 150f;

    private readonly LineRenderer _line;
    private readonly LineRenderer _beacon;
    private readonly List<Vector3> _visible = new();

    public RouteLine(GameObject host)
    {
        _line = NewLine(host, "GPS_RouteLine");
        _beacon = NewLine(host, "GPS_Beacon");
        // The beam always faces the camera; only the route line can lie flat.
        _beacon.alignment = LineAlignment.View;
        ApplyStyle();
        Hide();
    }

    private static LineRenderer NewLine(GameObject host, string name)
    {
        var go = new GameObject(name);
        go.transform.SetParent(host.transform, false);
        LineRenderer lr = go.AddComponent<LineRenderer>();
        lr.useWorldSpace = true;
        lr.material = new Material(Shader.Find("Hidden/Internal-Colored"));
        return lr;
    }

    public void ApplyStyle()
    {
        GpsConfig cfg = GpsMod.Cfg;
        Color color = cfg.ParseLineColor();
        bool throughWalls = cfg.DrawThroughWalls.Value;
        foreach (LineRenderer lr in new[] { _line, _beacon })
        {
            lr.material.SetInt("_ZTest", throughWalls ? ZTestAlways : ZTestLessEqual);
            // Overlay queue so the line is drawn after the world when it ignores depth.
            lr.material.renderQueue = throughWalls ? 4000 : 3000;
        }

        _line.startColor = _line.endColor = color;
        _line.material.color = color;
        _line.startWidth = _line.endWidth = cfg.LineWidth.Value;
        // TransformZ with the object turned to face up makes the ribbon lie on the ground.
        _line.alignment = cfg.FlatLine.Value ? LineAlignment.TransformZ : LineAlignment.View;
        _line.transform.rotation = cfg.FlatLine.Value ? Quaternion.Euler(90f, 0f, 0f) : Quaternion.identity;

        Color beam = Color.Lerp(color, Color.white, 0.3f);
        _beacon.startColor = beam;
        // The beam fades out towards its top.
        _beacon.endColor = new Color(beam.r, beam.g, beam.b, 0f);
        _beacon.material.color = beam;
        _beacon.startWidth = _beacon.endWidth = Mathf.Max(1f, cfg.LineWidth.Value * 2f);
        if (!cfg.ShowBeacon.Value) _beacon.enabled = false;
    }

    /// <summary>Draws the route from point index <paramref name="from"/> on, MaxDrawDistance of it at most.</summary>
    public void Draw(List<Vector3> points, int from, Vector3 destination)
    {
        GpsConfig cfg = GpsMod.Cfg;
        Vector3 lift = Vector3.up * cfg.HeightOffset.Value;
        float budget = cfg.MaxDrawDistance.Value;
        _visible.Clear();
        from = Mathf.Clamp(from, 0, points.Count - 1);
        _visible.Add(points[from] + lift);
        for (int i = from + 1; i < points.Count && budget > 0f; i++)
        {
            float step = Vector3.Distance(points[i - 1], points[i]);
            // The last piece is cut where the budget runs out, so the line ends exactly there.
            Vector3 p = step > budget ? Vector3.Lerp(points[i - 1], points[i], budget / step) : points[i];
            _visible.Add(p + lift);
            budget -= step;
        }

        _line.positionCount = _visible.Count;
        _line.SetPositions(_visible.ToArray());
        _line.enabled = _visible.Count >= 2;

        _beacon.enabled = cfg.ShowBeacon.Value;
        _beacon.positionCount = 2;
        _beacon.SetPositions(new[] { destination, destination + Vector3.up * BeaconHeight });
    }

    public void Hide()
    {
        _line.enabled = false;
        _beacon.enabled = false;
    }

    public void Destroy()
    {
        if (_line != null) Object.Destroy(_line.gameObject);
        if (_beacon != null) Object.Destroy(_beacon.gameObject);
    }
}
