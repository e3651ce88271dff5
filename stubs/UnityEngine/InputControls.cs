// Stand-in for the Unity Input System package (UnityEngine.InputSystem.Controls): control values set by the host.
namespace UnityEngine.InputSystem.Controls;

public class Vector2Control
{
    public Vector2 value { get; set; }
    public Vector2 ReadValue() => value;
}

public class ButtonControl
{
    private bool _pressed;

    // A change of state raises the matching "this frame" flag; both may be up after a press and release in one frame.
    public bool isPressed
    {
        get => _pressed;
        set
        {
            if (value == _pressed) return;
            _pressed = value;
            if (value) wasPressedThisFrame = true; else wasReleasedThisFrame = true;
        }
    }

    public bool wasPressedThisFrame { get; private set; }
    public bool wasReleasedThisFrame { get; private set; }

    internal void EndFrame() { wasPressedThisFrame = false; wasReleasedThisFrame = false; }
}

public class KeyControl : ButtonControl { }
