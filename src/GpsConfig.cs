/*
 * Holds the mod's user settings as MelonLoader preference entries in one category, and turns the
 * color settings into Unity colors. The constructor creates the category and every entry with its
 * default and description. It then hooks each entry's untyped change event to RaiseChanged, so
 * listeners on Changed also hear about edits made outside this code. Code that writes a setting
 * should go through Set, which silences the per-entry event, saves the category and raises Changed
 * once. ParseLineColor builds on BaseColor, and ToHex turns a color back into the string form that
 * LineColor stores.
 */
using System;
using MelonLoader;
using UnityEngine;

namespace LannoVio
{
    // Settings live in UserData\MelonPreferences.cfg under [LannoVio]; changes apply live.
    internal class GpsConfig
    {
        public readonly MelonPreferences_Category Category;

        public readonly MelonPreferences_Entry<string> LineColor;
        public readonly MelonPreferences_Entry<float> LineOpacity;
        public readonly MelonPreferences_Entry<float> LineWidth;
        public readonly MelonPreferences_Entry<float> HeightOffset;
        public readonly MelonPreferences_Entry<bool> FlatLine;
        public readonly MelonPreferences_Entry<bool> DrawThroughWalls;
        public readonly MelonPreferences_Entry<float> MaxDrawDistance;
        public readonly MelonPreferences_Entry<bool> ShowBeacon;
        public readonly MelonPreferences_Entry<string> ClearKey;
        public readonly MelonPreferences_Entry<string> RightClickAction;
        public readonly MelonPreferences_Entry<float> RecalcInterval;
        public readonly MelonPreferences_Entry<float> OffRouteDistance;
        public readonly MelonPreferences_Entry<float> ArrivalRadius;
        public readonly MelonPreferences_Entry<bool> RoadsAndPathsOnly;
        public readonly MelonPreferences_Entry<bool> UseRoadsWhenDriving;
        public readonly MelonPreferences_Entry<bool> RoadNetworkAlways;
        public readonly MelonPreferences_Entry<bool> ShowOnMinimap;
        public readonly MelonPreferences_Entry<float> MinimapLineWidth;
        public readonly MelonPreferences_Entry<float> OffPathAreaCost;
        public readonly MelonPreferences_Entry<float> RoadAreaCost;
        public readonly MelonPreferences_Entry<bool> ShowOnMap;
        public readonly MelonPreferences_Entry<float> MapLineWidthMeters;
        public readonly MelonPreferences_Entry<bool> ShowOnCompass;
        public readonly MelonPreferences_Entry<bool> ShowHud;
        public readonly MelonPreferences_Entry<bool> NotifyOnArrival;
        public readonly MelonPreferences_Entry<bool> VerboseLogging;

        // Fires when any entry's value changes.
        public event Action Changed;

        public GpsConfig()
        {
            // The category must exist first, because every entry below is created on it and the
            // loop at the end walks its entries.
            Category = MelonPreferences.CreateCategory("LannoVio", "LannoVio");

            // Stored as a string rather than a Color, so BaseColor parses it on each read; a value
            // it cannot parse gives the built-in cyan instead of an error.
            LineColor = Category.CreateEntry("LineColor", "#00E5FF",
                description: "Route color as hex (#RRGGBB).");
            // Read through ParseLineColor, which clamps it to 0.05–1, so zero or a negative value
            // still leaves a faint line and anything above 1 acts as 1.
            LineOpacity = Category.CreateEntry("LineOpacity", 0.90f,
                description: "Route opacity, 0.1 (very see-through) to 1 (solid).");
            LineWidth = Category.CreateEntry("LineWidth", 0.6f,
                description: "Route line width in meters.");
            HeightOffset = Category.CreateEntry("HeightOffset", 0.25f,
                description: "How far above the ground the line floats (meters).");
            FlatLine = Category.CreateEntry("FlatLine", true,
                description: "true = line lies flat on the ground like a road marking; " +
                             "false = ribbon that always faces the camera.");
            DrawThroughWalls = Category.CreateEntry("DrawThroughWalls", false,
                description: "Draw the route on top of everything (visible through buildings/hills).");
            MaxDrawDistance = Category.CreateEntry("MaxDrawDistance", 600f,
                description: "Only draw this many meters of route ahead of you.");
            ShowBeacon = Category.CreateEntry("ShowBeacon", true,
                description: "Draw a tall light beam at the destination.");
            ClearKey = Category.CreateEntry("ClearKey", "G",
                description: "Key that clears the route " +
                             "(UnityEngine.InputSystem.Key name, e.g. G, F7, Backquote).");
            RightClickAction = Category.CreateEntry("RightClickAction", "Clear",
                description: "What right-clicking the phone map does: Clear or Set.");
            RecalcInterval = Category.CreateEntry("RecalcInterval", 1.0f,
                description: "Refresh rate: seconds between route updates while moving.");
            OffRouteDistance = Category.CreateEntry("OffRouteDistance", 10f,
                description: "Recalculate immediately when this far (meters) from the route.");
            ArrivalRadius = Category.CreateEntry("ArrivalRadius", 5f,
                description: "Route clears when you are this close (meters) to the destination.");
            RoadsAndPathsOnly = Category.CreateEntry("RoadsAndPathsOnly", true,
                description: "On foot, keep the route on roads and sidewalks/paths (no shortcuts across grass or lots).");
            UseRoadsWhenDriving = Category.CreateEntry("UseRoadsWhenDriving", true,
                description: "Use the game's vehicle road graph when you're in a vehicle.");
            RoadNetworkAlways = Category.CreateEntry("RoadNetworkAlways", true,
                description: "Use the road network (quickest route by road) for every route, walking or driving. Falls back to NavMesh roads/paths when unavailable.");
            ShowOnMinimap = Category.CreateEntry("ShowOnMinimap", true,
                description: "Draw the route on the MultiMiniMap minimap (if that mod is installed).");
            MinimapLineWidth = Category.CreateEntry("MinimapLineWidth", 4f,
                description: "Route thickness on the minimap, in pixels.");
            OffPathAreaCost = Category.CreateEntry("OffPathAreaCost", 3.0f,
                description: "NavMesh cost for open ground when RoadsAndPathsOnly is off. Sidewalks/paths cost 1.");
            RoadAreaCost = Category.CreateEntry("RoadAreaCost", 1.5f,
                description: "NavMesh cost for road surface when walking (1 = as good as a sidewalk; the game's NPCs use 5).");
            ShowOnMap = Category.CreateEntry("ShowOnMap", true,
                description: "Draw the route and destination on the phone map.");
            MapLineWidthMeters = Category.CreateEntry("MapLineWidthMeters", 6f,
                description: "Thickness of the route on the phone map, in world meters.");
            ShowOnCompass = Category.CreateEntry("ShowOnCompass", true,
                description: "Show the destination on the HUD compass.");
            ShowHud = Category.CreateEntry("ShowHud", true,
                description: "Show distance and ETA to the destination on screen.");
            NotifyOnArrival = Category.CreateEntry("NotifyOnArrival", true,
                description: "Phone notification when you arrive.");
            VerboseLogging = Category.CreateEntry("VerboseLogging", false,
                description: "Log every recalculation.");

            // Runs after all entries exist, so every entry created above is covered; the old and
            // new values are discarded, so Changed carries no detail and handlers must reread
            // whatever settings they need.
            foreach (var entry in Category.Entries)
                entry.OnEntryValueChangedUntyped.Subscribe((_, _) => RaiseChanged());
        }

        /// <summary>
        /// Set raises this while it assigns, so the entry's own change callback returns early
        /// instead of firing Changed a second time.
        /// </summary>
        private bool _suppress;

        /// <summary>
        /// Also public so callers can force listeners to refresh; an exception from a handler is
        /// logged and swallowed, so it never propagates into the preferences callback or into the
        /// caller of Set.
        /// </summary>
        public void RaiseChanged()
        {
            if (_suppress) return;
            try { Changed?.Invoke(); }
            catch (Exception ex) { GpsMod.Log.Error("Settings change handler failed: " + ex); }
        }

        // Writes a value with change events suppressed, saves, then raises Changed once.
        public void Set<T>(MelonPreferences_Entry<T> entry, T value)
        {
            // The finally clears the flag even if the assignment throws; otherwise every later
            // change event would be dropped.
            _suppress = true;
            try { entry.Value = value; }
            finally { _suppress = false; }
            // Saving comes before RaiseChanged, so the new value is already written to disk even
            // if a handler fails.
            Category.SaveToFile(false);
            RaiseChanged();
        }

        public Color BaseColor()
        {
            // A null value is treated as empty, then whitespace and any leading '#' characters are
            // stripped; for example " #00E5FF " becomes "00E5FF".
            string hex = (LineColor.Value ?? "").Trim().TrimStart('#');
            try
            {
                // An 8-digit value is accepted but only its first six digits are read, so the last
                // two never affect alpha; transparency comes from LineOpacity instead. For
                // "00E5FF", r = 0, g = 229/255 ≈ 0.898 and b = 255/255 = 1.
                if (hex.Length == 6 || hex.Length == 8)
                {
                    float r = Convert.ToInt32(hex.Substring(0, 2), 16) / 255f;
                    float g = Convert.ToInt32(hex.Substring(2, 2), 16) / 255f;
                    float b = Convert.ToInt32(hex.Substring(4, 2), 16) / 255f;
                    return new Color(r, g, b, 1f);
                }
            }
            catch { /* invalid hex -> fall through to default */ }
            // Reached for any other length, or when Convert throws on a non-hex digit such as in
            // "GG0000"; the result is opaque cyan.
            return new Color(0f, 0.9f, 1f, 1f);
        }

        public Color ParseLineColor()
        {
            Color c = BaseColor();
            // For example, LineOpacity 0 gives alpha 0.05, 0.9 stays 0.9, and 1.5 gives 1.
            c.a = Mathf.Clamp(LineOpacity.Value, 0.05f, 1f);
            return c;
        }

        public static string ToHex(Color c)
        {
            // Each component is scaled by 255 and truncated toward zero rather than rounded, and
            // alpha is dropped, giving a six-digit string such as "#00E5FF" in the same form
            // LineColor reads.
            int r = (int)(c.r * 255); int g = (int)(c.g * 255); int b = (int)(c.b * 255);
            return "#" + r.ToString("X2") + g.ToString("X2") + b.ToString("X2");
        }
    }
}
