// Stand-in for the game (Schedule I, Il2CppScheduleOne.UI.Compass): the HUD compass and its markers.
using System.Collections.Generic;
using Il2CppScheduleOne.DevUtilities;
using UnityEngine;

namespace Il2CppScheduleOne.UI.Compass;

public class CompassManager : Singleton<CompassManager>
{
    public class Element
    {
        public Transform Transform;
        public RectTransform Rect;
        public bool Visible;
    }

    public readonly List<Element> Elements = new List<Element>();

    // The game instantiates the prefab on the compass; with no cloning here, a same-named, same-sized
    // rect is made instead, leaving the prefab untouched.
    public Element AddElement(Transform transform, RectTransform contentPrefab, bool visible = true)
    {
        var go = new GameObject(contentPrefab != null ? contentPrefab.name + "(Clone)" : "CompassElement");
        RectTransform rect = go.AddComponent<RectTransform>();
        rect.SetParent(this.transform, false);
        if (contentPrefab != null) rect.sizeDelta = contentPrefab.sizeDelta;
        var element = new Element { Transform = transform, Rect = rect, Visible = visible };
        Elements.Add(element);
        return element;
    }

    public void RemoveElement(Element element, bool alsoDestroyRect = false)
    {
        Elements.Remove(element);
        if (alsoDestroyRect && element != null && element.Rect != null) Object.Destroy(element.Rect.gameObject);
    }
}
