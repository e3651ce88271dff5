// Stand-in for the Unity engine (UnityEngine.UI): plain data-holding UI components, no rendering or layout.
using UnityEngine.Events;

namespace UnityEngine.UI;

/// <summary>
/// Every component only stores its values. Unlike Unity, the layout groups, ContentSizeFitter and
/// the masks never size, move or clip anything, and ScrollRect neither scrolls nor moves its
/// scrollbar. InputField.text is the one setter with logic.
/// </summary>
public class Graphic : Behaviour
{
    public Color color { get; set; } = Color.white;
    public bool raycastTarget { get; set; } = true;
    public RectTransform rectTransform => GetComponent<RectTransform>();
}

public class Image : Graphic
{
    public Sprite sprite { get; set; }
}

public class Text : Graphic
{
    public string text { get; set; } = "";
    public int fontSize { get; set; } = 14;
    public FontStyle fontStyle { get; set; }
    public TextAnchor alignment { get; set; }
    public HorizontalWrapMode horizontalOverflow { get; set; }
    public VerticalWrapMode verticalOverflow { get; set; }
    public bool resizeTextForBestFit { get; set; }
    public bool supportRichText { get; set; } = true;
}

public class Selectable : Behaviour
{
    public Graphic targetGraphic { get; set; }
}

public class Button : Selectable
{
    public class ButtonClickedEvent : UnityEvent { }

    public ButtonClickedEvent onClick { get; set; } = new();
}

public class InputField : Selectable
{
    public enum LineType { SingleLine, MultiLineSubmit, MultiLineNewline }
    public class OnChangeEvent : UnityEvent<string> { }

    private string _text = "";

    public Text textComponent { get; set; }
    public Graphic placeholder { get; set; }
    public LineType lineType { get; set; }
    public int characterLimit { get; set; }
    public OnChangeEvent onValueChanged { get; set; } = new();

    // Cut to characterLimit (0 = no limit); the shown text follows and listeners hear only real changes.
    public string text
    {
        get => _text;
        set
        {
            string v = value ?? "";
            if (characterLimit > 0 && v.Length > characterLimit) v = v.Substring(0, characterLimit);
            if (v == _text) return;
            _text = v;
            if (textComponent != null) textComponent.text = v;
            onValueChanged.Invoke(v);
        }
    }
}

public class ScrollRect : Behaviour
{
    public enum MovementType { Unrestricted, Elastic, Clamped }
    public enum ScrollbarVisibility { Permanent, AutoHide, AutoHideAndExpandViewport }

    public RectTransform content { get; set; }
    public RectTransform viewport { get; set; }
    public bool horizontal { get; set; } = true;
    public bool vertical { get; set; } = true;
    public float scrollSensitivity { get; set; } = 1f;
    public bool inertia { get; set; } = true;
    public float decelerationRate { get; set; } = 0.135f;
    public MovementType movementType { get; set; } = MovementType.Elastic;
    public Scrollbar verticalScrollbar { get; set; }
    public ScrollbarVisibility verticalScrollbarVisibility { get; set; }
}

public class Scrollbar : Selectable
{
    public enum Direction { LeftToRight, RightToLeft, BottomToTop, TopToBottom }

    public RectTransform handleRect { get; set; }
    public Direction direction { get; set; }
}

public class Mask : Behaviour
{
    public bool showMaskGraphic { get; set; } = true;
}

public class RectMask2D : Behaviour { }

// -1 means "not set", as in Unity.
public class LayoutElement : Behaviour
{
    public float minWidth { get; set; } = -1f;
    public float minHeight { get; set; } = -1f;
    public float preferredWidth { get; set; } = -1f;
    public float preferredHeight { get; set; } = -1f;
    public float flexibleWidth { get; set; } = -1f;
    public float flexibleHeight { get; set; } = -1f;
}

public class ContentSizeFitter : Behaviour
{
    public enum FitMode { Unconstrained, MinSize, PreferredSize }

    public FitMode horizontalFit { get; set; }
    public FitMode verticalFit { get; set; }
}

public abstract class LayoutGroup : Behaviour
{
    public RectOffset padding { get; set; } = new();
    public TextAnchor childAlignment { get; set; }
}

public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
{
    public float spacing { get; set; }
    public bool childControlWidth { get; set; } = true;
    public bool childControlHeight { get; set; } = true;
    public bool childForceExpandWidth { get; set; } = true;
    public bool childForceExpandHeight { get; set; } = true;
}

public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup { }

public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup { }
