using System;
using System.Globalization;
using Il2CppScheduleOne.DevUtilities;
using Il2CppScheduleOne.UI.Compass;
using UnityEngine;
using UnityEngine.UI;

namespace LannoVio;

/// <summary>
/// Distance and ETA text on screen, and the destination marker on the game's HUD compass.
/// </summary>
internal class GpsHud
{
    private readonly GameObject _canvas;
    private readonly Text _text;
    private readonly Transform _compassTarget;
    private readonly RectTransform _compassIcon;
    private CompassManager.Element _compassElement;

    public GpsHud(GameObject host)
    {
        // An overlay canvas of our own, so the text sits above the game's HUD and needs no game UI.
        _canvas = new GameObject("GPS_Hud");
        _canvas.transform.SetParent(host.transform, false);
        RectTransform root = _canvas.AddComponent<RectTransform>();
        root.position = new Vector3(960f, 540f, 0f);
        root.sizeDelta = new Vector2(1920f, 1080f);
        Canvas canvas = _canvas.AddComponent<Canvas>();
        canvas.renderMode = RenderMode.ScreenSpaceOverlay;
        canvas.sortingOrder = 50;

        var textGo = new GameObject("GPS_HudText");
        RectTransform rt = textGo.AddComponent<RectTransform>();
        rt.SetParent(root, false);
        // Top centre, below where the game's compass strip sits.
        rt.anchorMin = rt.anchorMax = new Vector2(0.5f, 1f);
        rt.pivot = new Vector2(0.5f, 1f);
        rt.sizeDelta = new Vector2(600f, 40f);
        rt.anchoredPosition = new Vector2(0f, -90f);
        _text = textGo.AddComponent<Text>();
        _text.fontSize = 24;
        _text.alignment = TextAnchor.MiddleCenter;
        _text.raycastTarget = false;
        _canvas.SetActive(false);

        // The compass tracks a transform; this one is moved to the destination each frame.
        var target = new GameObject("GPS_CompassTarget");
        target.transform.SetParent(host.transform, false);
        _compassTarget = target.transform;

        // The marker's look; the compass makes its own copy of it, so this one stays hidden.
        var icon = new GameObject("GPS_CompassIcon");
        _compassIcon = icon.AddComponent<RectTransform>();
        _compassIcon.SetParent(host.transform, false);
        _compassIcon.sizeDelta = new Vector2(20f, 20f);
        Image image = icon.AddComponent<Image>();
        image.color = GpsMod.Cfg.ParseLineColor();
        image.raycastTarget = false;
        icon.SetActive(false);
    }

    /// <summary>Called every frame by GpsCore; route is false while there is no usable route.</summary>
    public void Update(bool hasDestination, bool route, Vector3 destination, float meters, float etaSeconds)
    {
        bool showText = route && GpsMod.Cfg.ShowHud.Value;
        _canvas.SetActive(showText);
        if (showText) _text.text = FormatDistance(meters) + "  ·  " + FormatEta(etaSeconds);

        _compassTarget.position = destination;
        bool showMarker = hasDestination && GpsMod.Cfg.ShowOnCompass.Value;
        if (showMarker && _compassElement == null) AddCompassMarker();
        else if (!showMarker && _compassElement != null) RemoveCompassMarker();
    }

    public void Hide() => Update(false, false, _compassTarget.position, 0f, 0f);

    private void AddCompassMarker()
    {
        try
        {
            if (!Singleton<CompassManager>.InstanceExists) return;
            _compassIcon.GetComponent<Image>().color = GpsMod.Cfg.ParseLineColor();
            _compassElement = Singleton<CompassManager>.Instance.AddElement(_compassTarget, _compassIcon, true);
        }
        catch (Exception ex)
        {
            GpsMod.Verbose("Compass marker failed: " + ex.Message);
        }
    }

    private void RemoveCompassMarker()
    {
        try
        {
            if (Singleton<CompassManager>.InstanceExists)
                Singleton<CompassManager>.Instance.RemoveElement(_compassElement, true);
        }
        catch (Exception ex)
        {
            GpsMod.Verbose("Compass marker removal failed: " + ex.Message);
        }
        _compassElement = null;
    }

    public void Destroy()
    {
        if (_compassElement != null) RemoveCompassMarker();
        if (_canvas != null) UnityEngine.Object.Destroy(_canvas);
        if (_compassTarget != null) UnityEngine.Object.Destroy(_compassTarget.gameObject);
        if (_compassIcon != null) UnityEngine.Object.Destroy(_compassIcon.gameObject);
    }

    /// <summary>Metres below 1 km ("350 m"), kilometres with one decimal above ("1.2 km").</summary>
    public static string FormatDistance(float meters)
    {
        if (meters < 999.5f) return Mathf.RoundToInt(Mathf.Max(0f, meters)) + " m";
        return (meters / 1000f).ToString("0.0", CultureInfo.InvariantCulture) + " km";
    }

    /// <summary>Seconds under a minute, whole minutes (rounded up) under an hour, then hours and minutes.</summary>
    public static string FormatEta(float seconds)
    {
        if (seconds < 59.5f) return Mathf.RoundToInt(Mathf.Max(0f, seconds)) + " s";
        int minutes = Mathf.CeilToInt(seconds / 60f);
        if (minutes < 60) return minutes + " min";
        return (minutes / 60) + " h " + (minutes % 60).ToString("00") + " min";
    }
}
