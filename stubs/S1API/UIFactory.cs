// Stand-in for S1API's UI factory: builds plain Unity stand-in objects with the components a real build would have.
using UnityEngine;
using UnityEngine.UI;

namespace S1API.UI;

public static class UIFactory
{
    public static GameObject Panel(string name, Transform parent, Color bgColor, Vector2? anchorMin = null, Vector2? anchorMax = null, bool fullAnchor = false)
    {
        RectTransform rt = NewRect(name, parent);
        if (fullAnchor) Stretch(rt);
        else if (anchorMin.HasValue || anchorMax.HasValue)
        {
            if (anchorMin.HasValue) rt.anchorMin = anchorMin.Value;
            if (anchorMax.HasValue) rt.anchorMax = anchorMax.Value;
            rt.offsetMin = Vector2.zero;
            rt.offsetMax = Vector2.zero;
        }
        rt.gameObject.AddComponent<Image>().color = bgColor;
        return rt.gameObject;
    }

    public static Text Text(string name, string content, Transform parent, int fontSize = 14, TextAnchor anchor = TextAnchor.UpperLeft, FontStyle style = FontStyle.Normal)
    {
        Text t = NewRect(name, parent).gameObject.AddComponent<Text>();
        t.text = content;
        t.fontSize = fontSize;
        t.alignment = anchor;
        t.fontStyle = style;
        return t;
    }

    public static RectTransform ScrollableVerticalList(string name, Transform parent, out ScrollRect scrollRect)
    {
        RectTransform root = NewRect(name, parent);
        Stretch(root);
        scrollRect = root.gameObject.AddComponent<ScrollRect>();
        RectTransform viewport = NewRect("Viewport", root);
        Stretch(viewport);
        RectTransform content = NewRect("Content", viewport);
        content.gameObject.AddComponent<VerticalLayoutGroup>();
        content.gameObject.AddComponent<ContentSizeFitter>().verticalFit = ContentSizeFitter.FitMode.PreferredSize;
        scrollRect.viewport = viewport;
        scrollRect.content = content;
        return content;
    }

    public static void VerticalLayoutOnGO(GameObject go, int spacing = 0, RectOffset padding = null)
    {
        VerticalLayoutGroup v = go.GetComponent<VerticalLayoutGroup>();
        if (v == null) v = go.AddComponent<VerticalLayoutGroup>();
        v.spacing = spacing;
        if (padding != null) v.padding = padding;
    }

    public static void HorizontalLayoutOnGO(GameObject go, int spacing = 0, int padLeft = 0, int padRight = 0, int padTop = 0, int padBottom = 0, TextAnchor align = TextAnchor.MiddleLeft)
    {
        HorizontalLayoutGroup h = go.GetComponent<HorizontalLayoutGroup>();
        if (h == null) h = go.AddComponent<HorizontalLayoutGroup>();
        h.spacing = spacing;
        h.padding = new RectOffset(padLeft, padRight, padTop, padBottom);
        h.childAlignment = align;
    }

    public static (GameObject, Button, Text) ButtonWithLabel(string name, string label, Transform parent, Color bgColor, float width, float height)
    {
        RectTransform rt = NewRect(name, parent);
        rt.sizeDelta = new Vector2(width, height);
        Image img = rt.gameObject.AddComponent<Image>();
        img.color = bgColor;
        Button button = rt.gameObject.AddComponent<Button>();
        button.targetGraphic = img;
        Text text = Text("Label", label, rt, 14, TextAnchor.MiddleCenter);
        Stretch(text.rectTransform);
        return (rt.gameObject, button, text);
    }

    public static void ClearChildren(Transform parent)
    {
        // Backwards: a destroyed child leaves its parent at once.
        for (int i = parent.childCount - 1; i >= 0; i--)
            Object.Destroy(parent.GetChild(i).gameObject);
    }

    // What a layout pass would give the list: active children's preferred heights plus spacing and padding.
    public static void FitContentHeight(RectTransform content)
    {
        float h = 0f;
        int n = 0;
        // Children without a LayoutElement add no height here, though they still count toward the
        // spacing; a Unity layout pass instead takes the preferred height that components such as
        // Text report for themselves. A LayoutElement with ignoreLayout set is still counted here,
        // whereas a Unity layout group skips it. An unset preferredHeight of -1 is taken as zero.
        for (int i = 0; i < content.childCount; i++)
        {
            Transform child = content.GetChild(i);
            if (!child.gameObject.activeSelf) continue;
            LayoutElement le = child.GetComponent<LayoutElement>();
            if (le != null) h += Mathf.Max(0f, le.preferredHeight);
            n++;
        }
        VerticalLayoutGroup v = content.GetComponent<VerticalLayoutGroup>();
        if (v != null)
        {
            if (n > 1) h += v.spacing * (n - 1);
            if (v.padding != null) h += v.padding.top + v.padding.bottom;
        }
        content.sizeDelta = new Vector2(content.sizeDelta.x, h);
    }

    internal static RectTransform NewRect(string name, Transform parent)
    {
        RectTransform rt = new GameObject(name).AddComponent<RectTransform>();
        rt.SetParent(parent, false);
        return rt;
    }

    internal static void Stretch(RectTransform rt)
    {
        rt.anchorMin = Vector2.zero;
        rt.anchorMax = Vector2.one;
        rt.offsetMin = Vector2.zero;
        rt.offsetMax = Vector2.zero;
    }
}
