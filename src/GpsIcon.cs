using UnityEngine;

namespace LannoVio;

/// <summary>
/// The phone app's home-screen icon. No icon art ships with the mod, so this is a blank placeholder
/// sprite, made once and shared.
/// </summary>
internal static class GpsIcon
{
    private const int Size = 128;
    private static Sprite s_sprite;

    public static Sprite Get()
    {
        // Unity's null check also catches a sprite destroyed with a scene change, so it is rebuilt.
        if (s_sprite != null) return s_sprite;
        var texture = new Texture2D(Size, Size) { name = "LannoVioIcon" };
        s_sprite = Sprite.Create(texture, new Rect(0f, 0f, Size, Size), new Vector2(0.5f, 0.5f));
        s_sprite.name = "LannoVioIcon";
        return s_sprite;
    }
}
