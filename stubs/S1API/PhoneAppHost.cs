// Stand-in for what S1API does in the game: find the mod's phone apps, build the phone UI, open and close apps.
using System;
using System.Collections.Generic;
using System.Reflection;
using S1API.UI;
using UnityEngine;
using UnityEngine.UI;

namespace S1API.PhoneApp;

public static class PhoneAppHost
{
    private static readonly List<PhoneApp> s_apps = new List<PhoneApp>();
    private static GameObject s_phone;
    private static RectTransform s_appsCanvas;

    public static IReadOnlyList<PhoneApp> Apps => s_apps;
    public static RectTransform HomeScreen { get; private set; }

    public static void CreateApps()
    {
        // A phone lost to a scene reset is rebuilt, and every known app gets its UI again.
        if (s_phone == null)
        {
            BuildPhone();
            foreach (PhoneApp app in s_apps) app.Build(s_appsCanvas, HomeScreen);
        }
        foreach (Assembly asm in AppDomain.CurrentDomain.GetAssemblies())
        {
            if (asm.IsDynamic) continue;
            Type[] types;
            try { types = asm.GetTypes(); }
            catch (ReflectionTypeLoadException ex) { types = ex.Types; }
            foreach (Type t in types)
            {
                if (t == null || t.IsAbstract || !t.IsSubclassOf(typeof(PhoneApp)) || s_apps.Exists(a => a.GetType() == t))
                    continue;
                var app = (PhoneApp)Activator.CreateInstance(t, true);
                s_apps.Add(app);
                app.Build(s_appsCanvas, HomeScreen);
            }
        }
    }

    public static void Open(PhoneApp app) { app.SetOpen(true); }
    public static void Close(PhoneApp app) { app.SetOpen(false); }

    public static void DestroyApps()
    {
        foreach (PhoneApp app in s_apps) app.Destroyed();
        if (s_phone != null) UnityEngine.Object.Destroy(s_phone);
        s_phone = null;
        HomeScreen = null;
        s_appsCanvas = null;
        s_apps.Clear();
    }

    private static void BuildPhone()
    {
        // Overlay canvas: screen pixels = world positions on the 1920x1080 screen.
        s_phone = new GameObject("Phone");
        RectTransform root = s_phone.AddComponent<RectTransform>();
        root.sizeDelta = new Vector2(1920f, 1080f);
        root.position = new Vector3(960f, 540f, 0f);
        s_phone.AddComponent<Canvas>().renderMode = RenderMode.ScreenSpaceOverlay;

        RectTransform screen = UIFactory.NewRect("Screen", root);
        screen.anchorMin = screen.anchorMax = new Vector2(0.5f, 0.5f);
        screen.anchoredPosition = Vector2.zero;
        screen.sizeDelta = new Vector2(420f, 860f);
        screen.gameObject.AddComponent<RectMask2D>();

        HomeScreen = UIFactory.NewRect("HomeScreen", screen);
        UIFactory.Stretch(HomeScreen);
        s_appsCanvas = UIFactory.NewRect("AppsCanvas", screen);
        UIFactory.Stretch(s_appsCanvas);
    }
}
