// Stand-in for the game (Schedule I, Il2CppScheduleOne.UI.Phone.Map): the phone's map app.
using System.Runtime.CompilerServices;
using Il2CppScheduleOne.DevUtilities;
using UnityEngine;
using UnityEngine.UI;

namespace Il2CppScheduleOne.UI.Phone.Map;

public class MapApp : PlayerSingleton<MapApp>
{
    public class Panel
    {
        public ScrollRect mapScrollRect;
    }

    public bool isOpen;
    public Panel uiPanel = new Panel();
    public RectTransform ContentRect;
    public RectTransform PoIContainer;

    // Not inlined so a Harmony postfix on it runs.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetOpen(bool open)
    {
        isOpen = open;
        if (uiPanel == null || uiPanel.mapScrollRect == null) return;
        // The map canvas is the root above the scroll rect.
        Transform t = uiPanel.mapScrollRect.transform;
        while (t.parent != null) t = t.parent;
        t.gameObject.SetActive(open);
    }
}
