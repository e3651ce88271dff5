// Stand-in for the game (Schedule I, Il2CppScheduleOne.UI): HUD notifications, recorded instead of shown.
using System.Collections.Generic;
using Il2CppScheduleOne.DevUtilities;
using UnityEngine;

namespace Il2CppScheduleOne.UI;

public class NotificationsManager : Singleton<NotificationsManager>
{
    public readonly List<(string title, string subtitle)> Sent = new List<(string title, string subtitle)>();

    public void SendNotification(string title, string subtitle, Sprite icon, float duration = 5f, bool playSound = true)
    {
        Sent.Add((title, subtitle));
    }
}
