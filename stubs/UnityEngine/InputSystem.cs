// Stand-in for the Unity Input System package (UnityEngine.InputSystem): devices whose state the host sets each frame.
using System.Collections.Generic;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem;

public enum Key
{
    None,
    A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
    Digit0, Digit1, Digit2, Digit3, Digit4, Digit5, Digit6, Digit7, Digit8, Digit9,
    F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
    Space, Enter, Tab, Escape, Backquote, Minus, Equals, LeftShift, LeftCtrl, LeftAlt,
}

public class Mouse
{
    public static Mouse current { get; set; }

    public Vector2Control position { get; } = new();
    public ButtonControl leftButton { get; } = new();
    public ButtonControl rightButton { get; } = new();

    // Called by EngineLoop.Step after Update.
    internal void EndFrame() { leftButton.EndFrame(); rightButton.EndFrame(); }
}

public class Keyboard
{
    public static Keyboard current { get; set; }

    private readonly Dictionary<Key, KeyControl> _keys = new();

    public KeyControl this[Key key]
    {
        get
        {
            if (!_keys.TryGetValue(key, out KeyControl control)) _keys[key] = control = new KeyControl();
            return control;
        }
    }

    // Called by EngineLoop.Step after Update.
    internal void EndFrame() { foreach (KeyControl control in _keys.Values) control.EndFrame(); }
}
