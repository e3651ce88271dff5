// Stand-in for S1API's event helper: hooks plain C# delegates onto Unity events.
using System;
using UnityEngine.Events;

namespace S1API.Utils;

public static class EventHelper
{
    public static void AddListener(Action listener, UnityEvent unityEvent)
    {
        unityEvent.AddListener(new UnityAction(listener));
    }

    public static void AddListener<T>(Action<T> listener, UnityEvent<T> unityEvent)
    {
        unityEvent.AddListener(new UnityAction<T>(listener));
    }
}
