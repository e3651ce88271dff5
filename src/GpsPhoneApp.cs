/*
 * A vertical phone app that shows the current GPS route, lets the player pick a destination and
 * edits the mod's settings, all in one scrolling list. OnCreatedUI builds the screen top to
 * bottom, registers Tick as GpsCore.UiTick and lets each setting control add a repaint action to
 * _refreshers. Tick watches for the phone opening: on each open it fits the frame to the phone
 * screen (once per build), rebuilds the destination snapshot, re-renders the places and runs the
 * repaint actions, then refreshes the route status every half second while open. Destinations come
 * from the last driven vehicle, map pins and the NPC registry; RenderPlaces filters, sorts and
 * caps them into Go rows. Setting changes go through GpsMod.Cfg.Set, and route actions go through
 * GpsCore.Instance.
 */
using System;
using System.Collections.Generic;
using System.Text;
using MelonLoader;
using S1API.PhoneApp;
using S1API.UI;
using S1API.Utils;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Il2CppScheduleOne.Map;
using Il2CppScheduleOne.NPCs;
using Il2CppScheduleOne.PlayerScripts;
using Il2CppInterop.Runtime.InteropTypes.Arrays;

namespace LannoVio
{
    /// <summary>
    /// "LannoVio" phone app (icon on the phone's home screen).
    /// </summary>
    public class GpsPhoneApp : PhoneApp
    {
        // ---- UI sizing ------------------------------------------------------
        // Everything is made bigger than a plain Text/Button would be so it is easy to
        // read and tap: text, rows and buttons are all scaled by K.
        /// <summary>Scale applied to every heading, label and button in the app.</summary>
        private const float K = 1.6f;

        protected override string AppName  { get { return "LannoVio"; } }
        protected override string AppTitle { get { return "LannoVio"; } }
        // The home-screen icon comes from GpsIcon.
        protected override string IconLabel    { get { return "GPS"; } }
        protected override string IconFileName { get { return "LannoVio.png"; } }
        protected override Sprite IconSprite   { get { return GpsIcon.Get(); } }

        protected override EOrientation Orientation
        {
            get { return EOrientation.Vertical; }
        }

        /// <summary>
        /// Content transform of the scroll list; Section, Label and Row put their objects here when
        /// no parent is given, so rows appear in the order they are built.
        /// </summary>
        private RectTransform _list;
        /// <summary>
        /// Both status texts are rewritten by RefreshStatus, which returns early while they are
        /// still null before the UI exists.
        /// </summary>
        private Text _statusTitle;
        private Text _statusDetail;
        /// <summary>
        /// Holds the place rows; RenderPlaces destroys and rebuilds its children on every render.
        /// </summary>
        private GameObject _placesBox;
        /// <summary>
        /// Browse mode flipped by the nearby button; when false and the search box is empty, no
        /// place rows are shown.
        /// </summary>
        private bool _placesExpanded;
        /// <summary>
        /// The nearby button's text, kept so RenderPlaces can relabel it with the current
        /// destination count.
        /// </summary>
        private Text _placesToggleLabel;

        /// <summary>
        /// One repaint action per Toggle, Stepper and ColorRow; RefreshAll runs them so the
        /// controls match config values changed elsewhere.
        /// </summary>
        private readonly List<Action> _refreshers = new List<Action>();
        /// <summary>
        /// Snapshot rebuilt by CollectDestinations; pinned places keep their position from
        /// collection time, while followed ones are read live at render and on Go.
        /// </summary>
        private readonly List<Destination> _destinations = new List<Destination>();
        /// <summary>
        /// Current search text; empty or whitespace-only means not searching.
        /// </summary>
        private string _query = "";

        /// <summary>
        /// Build order matters: the list's vertical layout places children in creation order, so
        /// headings, rows and the places box appear on screen in the sequence below.
        /// </summary>
        protected override void OnCreatedUI(GameObject container)
        {
            // Cleared first so a rebuilt UI does not keep repaint actions that point at the
            // previous build's controls.
            _refreshers.Clear();
            // Hands Tick to GpsCore, which calls it; OnDestroyed removes it again only while it is
            // still this instance's Tick.
            GpsCore.UiTick = Tick;

            // A full-screen dark backdrop, then a frame (later fitted to the phone
            // screen) that holds the header and the scrolling list.
            UIFactory.Panel("GPS_Backdrop", container.transform, BgColor, null, null, true);
            // The backdrop keeps filling the whole container, while this second panel is the one
            // FitToScreen later insets, so the margins around it stay dark.
            GameObject frame = UIFactory.Panel("GPS_Bg", container.transform, BgColor, null, null, true);
            _frame = frame.GetComponent<RectTransform>();
            _container = container.GetComponent<RectTransform>();
            // Reset so the first open after a rebuild fits the new frame.
            _fitted = false;

            // ---- Header ---------------------------------------------------------
            GameObject header = UIFactory.Panel("GPS_Header", frame.transform,
                new Color(0.10f, 0.13f, 0.16f, 1f),
                new Vector2(0f, 0.895f), new Vector2(1f, 0.970f));
            // Font size is scaled by K inside MakeText: 28 becomes RoundToInt(44.8) = 45.
            Text title = MakeText("GPS_Title", "LannoVio", header.transform, 28, TextAnchor.MiddleLeft, FontStyle.Bold);
            Stretch(title.rectTransform, padLeft: 24f);

            // ---- Scrolling list --------------------------------------------------
            GameObject body = UIFactory.Panel("GPS_Body", frame.transform, new Color(0f, 0f, 0f, 0f),
                new Vector2(0f, 0.005f), new Vector2(1f, 0.890f));
            ScrollRect scroll;
            // Returns the list's content transform and hands back the ScrollRect through the out
            // parameter.
            _list = UIFactory.ScrollableVerticalList("GPS_List", body.transform, out scroll);
            // Has to run after _list is assigned, since it rewrites _list's anchors and layout
            // group.
            FitListToViewport(scroll);
            // Wheel step, inertia, a clipping mask and a visible scrollbar.
            SetupScrolling(scroll, body.GetComponent<RectTransform>());

            // ---- Route ------------------------------------------------------------
            Section("ROUTE");
            // Height 34 is scaled by K inside Label, giving a 54.4-unit row.
            _statusTitle = Label("No destination", 22, FontStyle.Bold, Color.white, 34f);
            _statusDetail = Label("Open the Map app and left-click anywhere, or pick a place below.", 17, FontStyle.Normal, MutedText, 48f);

            // Both buttons pass width 0, which Button treats as flexible, so they share the row's
            // width.
            GameObject routeActions = Row("GPS_RouteActions", 56f);
            // The null-conditional call makes the button do nothing when there is no GpsCore
            // instance.
            Button("Clear route", routeActions.transform, DangerColor, 0f, delegate { GpsCore.Instance?.ClearRoute("phone app"); });
            Button("Re-route", routeActions.transform, ButtonColor, 0f, delegate { GpsCore.Instance?.Reroute(); });

            // ---- Where to ---------------------------------------------------------
            Section("DESTINATIONS");
            // One row carries both inputs - search box takes the room, X clears it.
            SearchRow();
            GameObject placesActions = Row("GPS_PlacesActions", 56f);
            // The button's Text is kept so RenderPlaces can relabel it; each click flips browse
            // mode and re-renders at once.
            _placesToggleLabel = Button("Show nearby", placesActions.transform, ButtonColor, 0f,
                delegate { _placesExpanded = !_placesExpanded; RenderPlaces(); });
            // Re-collects before rendering so newly appeared pins, NPCs or a newly parked vehicle
            // show up.
            Button("Refresh", placesActions.transform, ButtonColor, 130f,
                delegate { CollectDestinations(); RenderPlaces(); });
            // Built by hand rather than with Row: a vertical stack under the places buttons with
            // 6-unit spacing and no padding, whose ContentSizeFitter makes its height follow its
            // rows so the outer list can size it.
            _placesBox = new GameObject("GPS_Places");
            _placesBox.AddComponent<RectTransform>().SetParent(_list, false);
            UIFactory.VerticalLayoutOnGO(_placesBox, spacing: 6, padding: new RectOffset());
            _placesBox.AddComponent<ContentSizeFitter>().verticalFit = ContentSizeFitter.FitMode.PreferredSize;

            // ---- Look & feel ---------------------------------------------------
            GpsConfig cfg = GpsMod.Cfg;
            // cfg is captured by the closures below, and each value delegate reads the entry again
            // at every paint, so displayed text follows later config changes.
            Section("LOOK");
            ColorRow();
            // Shown as a percentage, e.g. LineOpacity 0.7 gives "70% solid"; a change snaps the
            // current value to the nearest preset and moves one step.
            Stepper("Transparency", delegate { return Mathf.RoundToInt(cfg.LineOpacity.Value * 100f) + "% solid"; },
                delegate(int d) { cfg.Set(cfg.LineOpacity, Step(OpacitySteps, cfg.LineOpacity.Value, d)); });
            // The "0.##" format drops trailing zeros: 1.3 shows as "1.3 m" and 1 as "1 m".
            Stepper("Line width", delegate { return cfg.LineWidth.Value.ToString("0.##") + " m"; },
                delegate(int d) { cfg.Set(cfg.LineWidth, Step(WidthSteps, cfg.LineWidth.Value, d)); });
            Stepper("Draw distance", delegate { return cfg.MaxDrawDistance.Value.ToString("0") + " m"; },
                delegate(int d) { cfg.Set(cfg.MaxDrawDistance, Step(DrawDistSteps, cfg.MaxDrawDistance.Value, d)); });
            Toggle("Destination beam", cfg.ShowBeacon);
            Toggle("Flat on the ground", cfg.FlatLine);
            Toggle("See through walls", cfg.DrawThroughWalls);

            Section("MAP & HUD");
            Toggle("Show route on phone map", cfg.ShowOnMap);
            Stepper("Map line width", delegate { return cfg.MapLineWidthMeters.Value.ToString("0") + " m"; },
                delegate(int d) { cfg.Set(cfg.MapLineWidthMeters, Step(MapWidthSteps, cfg.MapLineWidthMeters.Value, d)); });
            // The minimap toggle is added only if the bridge reports available while the UI is
            // being built.
            if (MinimapBridge.Available)
                Toggle("Show on minimap (MultiMiniMap)", cfg.ShowOnMinimap);
            Toggle("Distance / ETA on screen", cfg.ShowHud);
            Toggle("Compass marker", cfg.ShowOnCompass);
            Toggle("Arrival notification", cfg.NotifyOnArrival);

            Section("ROUTING");
            // RecalcInterval 0.25 shows as "every 0.25 s"; presets run from 0.25 to 5 seconds.
            Stepper("Refresh rate", delegate { return "every " + cfg.RecalcInterval.Value.ToString("0.##") + " s"; },
                delegate(int d) { cfg.Set(cfg.RecalcInterval, Step(RefreshSteps, cfg.RecalcInterval.Value, d)); });
            Toggle("Quickest by road (always)", cfg.RoadNetworkAlways);
            Toggle("Fallback: roads & paths only", cfg.RoadsAndPathsOnly);
            // The clear key is read once here, so the label keeps the key that was set when the UI
            // was built.
            Label("Clear route: [" + cfg.ClearKey.Value + "] or right-click the map. Settings save automatically.", 16,
                FontStyle.Italic, MutedText, 40f);

            // First fill at build time; Tick repeats these three calls each time the phone is
            // opened.
            CollectDestinations();
            RenderPlaces();
            RefreshAll();
            GpsMod.Log.Msg("GPS phone app created.");
        }

        protected override void OnDestroyed()
        {
            // Delegate equality compares target and method, so UiTick is cleared only if it still
            // points at this instance's Tick and not one set by a newer build.
            if (GpsCore.UiTick == (Action)Tick)
                GpsCore.UiTick = null;
        }

        // ---- per-tick refresh ----------------------------------------------------

        private bool _wasOpen;
        /// <summary>
        /// Unscaled time at which the next status refresh is due; it throttles RefreshStatus to
        /// twice a second.
        /// </summary>
        private float _nextStatus;

        /// <summary>
        /// Works on the open edge: the closed-to-open transition runs the heavy rebuild once, and
        /// while the app stays open only the cheap status refresh repeats, using unscaled time so
        /// it keeps running when the game's time scale is zero.
        /// </summary>
        private void Tick()
        {
            bool open;
            // If IsOpen throws, the tick is skipped entirely and _wasOpen keeps its previous
            // value.
            try { open = IsOpen(); } catch { return; }

            if (!open)
            {
                // Resetting here makes the next open run the first-open work again.
                _wasOpen = false;
                return;
            }
            if (!_wasOpen)
            {
                _wasOpen = true;
                // Snap the frame to the phone screen's actual area, once, on the first open.
                if (!_fitted) FitToScreen();
                CollectDestinations();
                RenderPlaces();
                RefreshAll();
            }
            if (Time.unscaledTime >= _nextStatus)
            {
                // E.g. a refresh at unscaled time 10.0 schedules the next one for 10.5.
                _nextStatus = Time.unscaledTime + 0.5f;
                RefreshStatus();
            }
        }

        private RectTransform _frame;

        /// <summary>
        /// The frame is the container minus a margin on each side that snaps it to the
        /// phone screen's actual area. The screen is the first ancestor that clips its
        /// subtree (RectMask2D/Mask), or else the root canvas.
        /// </summary>
        private RectTransform _container;
        /// <summary>
        /// Set by FitToScreen on its first try and reset by OnCreatedUI, so each build gets one
        /// fitting attempt.
        /// </summary>
        private bool _fitted;

        /// <summary>
        /// Searches up from the container's parent for the first ancestor with a RectMask2D or Mask
        /// and treats it as the screen, stopping at the root canvas; failing that it uses the root
        /// canvas. The screen's corners are converted into container-local space and turned into
        /// insets that shrink the frame to that area.
        /// </summary>
        private void FitToScreen()
        {
            // Set before any early return or exception, so a failed fit is not retried on later
            // opens.
            _fitted = true; // one attempt only, even if it fails
            if (_frame == null || _container == null) return;
            try
            {
                RectTransform screen = null;
                string how = "";
                // The mask checks come before the root-canvas check, so a mask on the root canvas
                // itself still counts as the screen.
                for (Transform t = _container.parent; t != null && screen == null; t = t.parent)
                {
                    if (t.GetComponent<RectMask2D>() != null) { screen = t.TryCast<RectTransform>(); how = "RectMask2D"; }
                    else if (t.GetComponent<UnityEngine.UI.Mask>() != null) { screen = t.TryCast<RectTransform>(); how = "Mask"; }
                    else if (t.GetComponent<Canvas>() != null && t.GetComponent<Canvas>().isRootCanvas) { break; }
                }
                // With no clipping ancestor the root canvas of the nearest parent Canvas is used,
                // which usually gives no inset and triggers the default one below.
                if (screen == null)
                {
                    Canvas c = _container.GetComponentInParent<Canvas>();
                    if (c != null) { screen = c.rootCanvas.GetComponent<RectTransform>(); how = "root canvas"; }
                }
                if (screen == null) return;

                // GetWorldCorners fills four world-space corners in the order bottom-left,
                // top-left, top-right, bottom-right, so indices 0 and 2 are opposite corners.
                Il2CppStructArray<Vector3> screenCorners = new Il2CppStructArray<Vector3>(4);
                screen.GetWorldCorners(screenCorners);
                // Min and Max are taken below because a rotated or mirrored container can swap
                // which local corner is lower or leftmost.
                Vector3 a = _container.InverseTransformPoint(screenCorners[0]);
                Vector3 b = _container.InverseTransformPoint(screenCorners[2]);
                Rect r = _container.rect;

                // Edges in container-local space, each capped at 40% of the container.
                float left = Mathf.Min(a.x, b.x) - r.xMin;
                float right = r.xMax - Mathf.Max(a.x, b.x);
                float bottom = Mathf.Min(a.y, b.y) - r.yMin;
                float top = r.yMax - Mathf.Max(a.y, b.y);
                // E.g. a container with xMin -500 and width 1000 and a screen spanning local x
                // -400..400 gives left = right = 100; a screen wider than the container gives
                // negative values that clamp to 0.
                left = Mathf.Clamp(left, 0f, r.width * 0.4f);
                right = Mathf.Clamp(right, 0f, r.width * 0.4f);
                bottom = Mathf.Clamp(bottom, 0f, r.height * 0.4f);
                top = Mathf.Clamp(top, 0f, r.height * 0.4f);
                // Both side insets under one unit means the screen was at least as wide as the
                // container; a 1000-wide container then gets 60 on each side.
                if (left < 1f && right < 1f)
                {
                    // The screen rect didn't give any side inset: fall back to a default one.
                    left = right = r.width * 0.06f;
                    how += " (no overlap found, default side inset)";
                }
                // The lower-left corner moves in by left and bottom and the upper-right corner
                // moves in by right and top, relative to the frame's anchors.
                _frame.offsetMin = new Vector2(left, bottom);
                _frame.offsetMax = new Vector2(-right, -top);

                GpsMod.Log.Msg("GPS app fitted to " + how + " '" + screen.name + "': container " +
                    r.width.ToString("0") + "x" + r.height.ToString("0") + ", inset L" + left.ToString("0") +
                    " R" + right.ToString("0") + " B" + bottom.ToString("0") + " T" + top.ToString("0") + ".");

                // Diagnostics for layout issues: everything the list can be clipped by on
                // the way up.
                LogLayout();
            }
            catch (Exception ex)
            {
                // On failure the frame keeps whatever offsets it had, and _fitted stays true so no
                // retry happens.
                GpsMod.Log.Warning("GPS app screen fit failed: " + ex.Message);
            }
        }

        /// <summary>
        /// Logging only: records up to four transforms from the list upward, stopping at the
        /// container, with each one's size and any mask, then the row count and the container's
        /// rotation.
        /// </summary>
        private void LogLayout()
        {
            try
            {
                if (_list == null) return;
                StringBuilder sb = new StringBuilder("GPS app layout: ");
                Transform t = _list;
                for (int i = 0; i < 4 && t != null && t != _container; i++, t = t.parent)
                {
                    RectTransform rt = t.TryCast<RectTransform>();
                    string info = (t.GetComponent<UnityEngine.UI.Mask>() != null ? " Mask" : "") +
                                  (t.GetComponent<RectMask2D>() != null ? " RectMask2D" : "");
                    sb.Append("'" + t.name + "' " + (rt != null ? rt.rect.size.ToString() : "?") + info + " <- ");
                }
                sb.Append("rows=" + _list.childCount + ", rotation=" + _container.rotation.eulerAngles);
                GpsMod.Log.Msg(sb.ToString());
            }
            catch (Exception ex) { GpsMod.Verbose("Layout log failed: " + ex.Message); }
        }

        /// <summary>
        /// Each repaint runs in its own try so one failing control does not stop the rest; the
        /// status is refreshed last.
        /// </summary>
        private void RefreshAll()
        {
            foreach (Action a in _refreshers)
            {
                try { a(); }
                catch (Exception ex) { GpsMod.Verbose("App refresh failed: " + ex.Message); }
            }
            RefreshStatus();
        }

        /// <summary>
        /// Shows one of three states: no destination, route not found yet, or distance, ETA and
        /// routing mode.
        /// </summary>
        private void RefreshStatus()
        {
            if (_statusTitle == null) return;
            GpsCore c = GpsCore.Instance;
            if (c == null || !c.HasDestination)
            {
                _statusTitle.text = "No destination";
                _statusDetail.text = "Open the Map app and left-click anywhere, or pick a place below.";
                return;
            }
            _statusTitle.text = string.IsNullOrEmpty(c.DestinationLabel) ? "Map pin" : c.DestinationLabel;
            // The retry message appears only when the route failed and no distance remains; a
            // failure with a positive distance left still shows distance and ETA.
            if (c.RouteFailed && c.RemainingMeters <= 0f)
                _statusDetail.text = "No route found yet - retrying...";
            else
            {
                // Drive maps to "Road network"; any other mode is shown as "Roads & paths".
                string mode = c.CurrentMode == RouteMode.Drive ? "Road network" : "Roads & paths";
                _statusDetail.text = GpsHud.FormatDistance(c.RemainingMeters) + "  ·  ETA " +
                                     GpsHud.FormatEta(c.EtaSeconds) + "  ·  " + mode;
            }
        }

        // ---- destinations ---------------------------------------------------------

        private sealed class Destination
        {
            /// <summary>
            /// A target either follows a moving transform (vehicle, NPC) or sits at the fixed point
            /// captured at collection time.
            /// </summary>
            public string Name;
            public string Kind;     // "place", "person", "vehicle"
            public Transform Follow;
            /// <summary>
            /// Used only when Follow is null.
            /// </summary>
            public Vector3 Fixed;

            public Vector3 Position
            {
                // Read live for followed targets, so a person's distance is current each time the
                // list renders.
                get { return Follow != null ? Follow.position : Fixed; }
            }
        }

        /// <summary>
        /// Rebuilds the snapshot from three sources, each inside its own try so a failure in one
        /// still keeps the others; entries are added in the order vehicle, map pins, people.
        /// </summary>
        private void CollectDestinations()
        {
            _destinations.Clear();
            Player local = Player.Local;
            // Without a local player the origin falls back to the world origin, and the 2 m pin
            // filter below is skipped.
            Vector3 origin = local != null ? local.transform.position : Vector3.zero;

            // Your parked vehicle: the last one you drove, while you're not in a vehicle.
            try
            {
                // The vehicle entry is added only while the player is on foot and has driven a
                // vehicle.
                if (local != null && local.LastDrivenVehicle != null && !local.IsInVehicle)
                    _destinations.Add(new Destination { Name = "Your vehicle", Kind = "vehicle", Follow = local.LastDrivenVehicle.transform });
            }
            catch (Exception ex) { GpsMod.Verbose("Vehicle destination failed: " + ex.Message); }

            // Map markers - POI is every pin on the world map.
            var seen = new HashSet<string>();
            // Keys of name plus 10 m grid cell, so the same pin found twice in one spot is listed
            // once.
            try
            {
                foreach (POI poi in UnityEngine.Object.FindObjectsOfType<POI>())
                {
                    // Null and inactive pins are skipped.
                    if (poi == null || !poi.gameObject.activeInHierarchy) continue;
                    // A pin's name is its MainText, falling back to its default text.
                    string nm = poi.MainText;
                    if (string.IsNullOrWhiteSpace(nm)) nm = poi.DefaultMainText;
                    if (string.IsNullOrWhiteSpace(nm)) continue;
                    // Line breaks become spaces so a multi-line pin label fits a single row.
                    nm = nm.Replace("\n", " ").Trim();
                    // Defensive: never let an unexpanded prefab token through as a name.
                    if (nm.IndexOf("Main Text", StringComparison.OrdinalIgnoreCase) >= 0) continue;
                    if (nm.Equals("Text", StringComparison.OrdinalIgnoreCase)) continue;

                    Vector3 p = poi.transform.position;
                    // Pins within 2 m horizontally of the player are dropped.
                    if (local != null && RoutePlanner.HorizontalDistance(origin, p) < 2f) continue;
                    // E.g. a pin named "Motel" at x 123, z -47 gives cells 12 and -5, key
                    // "Motel@12,-5"; RoundToInt rounds exact halves to the even integer, so 1.5
                    // and 2.5 both give 2.
                    string key = nm + "@" + Mathf.RoundToInt(p.x / 10f) + "," + Mathf.RoundToInt(p.z / 10f);
                    if (!seen.Add(key)) continue;
                    _destinations.Add(new Destination { Name = nm, Kind = "place", Fixed = p });
                }
            }
            catch (Exception ex) { GpsMod.Verbose("POI destinations failed: " + ex.Message); }

            // NPCs come from the game's own registry of every NPC.
            int people = 0;
            try
            {
                // An Il2Cpp list, walked by index with Count and the indexer.
                Il2CppSystem.Collections.Generic.List<NPC> all = NPCManager.NPCRegistry;
                if (all != null)
                {
                    for (int i = 0; i < all.Count; i++)
                    {
                        NPC npc = all[i];
                        if (npc == null) continue;
                        string nm = npc.FullName;
                        if (string.IsNullOrWhiteSpace(nm)) continue;
                        // Follows the Movement component's transform when present, else the NPC's
                        // own transform.
                        Transform follow = npc.Movement != null ? npc.Movement.transform : npc.transform;
                        _destinations.Add(new Destination { Name = nm.Trim(), Kind = "person", Follow = follow });
                        people++;
                    }
                }
            }
            catch (Exception ex) { GpsMod.Verbose("NPC destinations failed: " + ex.Message); }

            // Verbose log of the totals, with the NPC share counted separately.
            GpsMod.Verbose("Destinations collected: " + _destinations.Count + " (" + people + " people).");
        }

        /// <summary>
        /// Destroys the old rows, relabels the nearby button, and if there is neither a search nor
        /// browse mode, stops with an empty box. Otherwise it filters the snapshot, measures
        /// horizontal distance from the player, sorts nearest first, shows up to the cap and adds a
        /// footer. Both exits refit the list's content height so the scroll range matches the rows.
        /// </summary>
        private void RenderPlaces()
        {
            if (_placesBox == null) return;
            UIFactory.ClearChildren(_placesBox.transform);

            // A whitespace-only query counts as not searching.
            bool searching = !string.IsNullOrWhiteSpace(_query);
            if (_placesToggleLabel != null)
                _placesToggleLabel.text = _placesExpanded ? "Hide nearby" : "Show nearby (" + _destinations.Count + ")";
            // Collapsed with no search = nothing to show for now.
            if (!searching && !_placesExpanded)
            {
                UIFactory.FitContentHeight(_list);
                return;
            }

            Player local = Player.Local;
            Vector3 origin = local != null ? local.transform.position : Vector3.zero;
            // Matching is a case-insensitive substring test on the name or the kind, so "person"
            // lists every NPC and "vehicle" the parked vehicle.
            string q = searching ? _query.Trim() : null;

            var rows = new List<KeyValuePair<Destination, float>>();
            foreach (Destination d in _destinations)
            {
                if (q != null && d.Name.IndexOf(q, StringComparison.OrdinalIgnoreCase) < 0 &&
                    d.Kind.IndexOf(q, StringComparison.OrdinalIgnoreCase) < 0)
                    continue;
                // Keep the browse list to map pins by default - people only surface when
                // you're actually searching for someone.
                if (q == null && d.Kind == "person") continue;
                Vector3 pos;
                // Reading a followed transform can throw once it is gone; such entries are dropped
                // from this render.
                try { pos = d.Position; }
                catch { continue; }   // a destroyed transform
                // Distance is computed once per entry and used both for sorting and for the
                // distance cell.
                rows.Add(new KeyValuePair<Destination, float>(d, RoutePlanner.HorizontalDistance(origin, pos)));
            }

            // Ascending by distance, so the nearest destination comes first.
            rows.Sort(delegate(KeyValuePair<Destination, float> a, KeyValuePair<Destination, float> b) { return a.Value.CompareTo(b.Value); });
            // Up to 30 rows while searching, 20 while browsing.
            int cap = searching ? MaxResults : MaxNearby;
            int shown = 0;
            foreach (KeyValuePair<Destination, float> row in rows)
            {
                if (shown >= cap) break;
                PlaceRow(row.Key, row.Value);
                shown++;
            }
            // E.g. a search with 45 matches shows 30 rows and then "+15 more - refine your
            // search."
            if (shown == 0)
                Label(searching ? "Nothing matches \"" + q + "\"." : "No places found. Map markers show up here.", 17,
                    FontStyle.Italic, MutedText, 34f, _placesBox.transform);
            else if (rows.Count > shown)
                Label("+" + (rows.Count - shown) + " more - refine your search.", 15, FontStyle.Italic, MutedText, 28f, _placesBox.transform);

            // Refit after adding rows, for the same reason as the early exit.
            UIFactory.FitContentHeight(_list);
        }

        /// <summary>
        /// One destination row: a flexible name cell, a fixed distance cell and a Go button. The
        /// click closure captures d and checks Follow when clicked, then refreshes the status at
        /// once instead of waiting for the next half-second tick.
        /// </summary>
        private void PlaceRow(Destination d, float dist)
        {
            GameObject row = Row("GPS_Place", 58f, _placesBox.transform);
            // Only people get a kind tag; places and the vehicle show just their name.
            string tag = d.Kind == "person" ? "  (person)" : "";
            Flexible(MakeText("Name", d.Name + tag, row.transform, 17, TextAnchor.MiddleLeft).gameObject, 1f, 52f);
            Text dt = MakeText("Dist", GpsHud.FormatDistance(dist), row.transform, 16, TextAnchor.MiddleRight);
            dt.color = MutedText;
            Fixed(dt.gameObject, 70f, 44f);
            Button("Go", row.transform, OnColor, 64f, delegate
            {
                GpsCore c = GpsCore.Instance;
                if (c == null) return;
                // A non-null Follow gives a moving route target; otherwise the fixed collected
                // point is used.
                if (d.Follow != null) c.SetDestinationFollow(d.Follow, d.Name);
                else c.SetDestinationWorld(d.Fixed, d.Name);
                RefreshStatus();
            });
        }

        /// <summary>
        /// Search box + clear button, built straight from Unity UI so we own every size.
        /// </summary>
        private void SearchRow()
        {
            // The box takes all row width left after the fixed 52-wide clear button.
            GameObject row = Row("GPS_SearchRow", 56f);

            GameObject box = UIFactory.Panel("GPS_Search", row.transform, new Color(1f, 1f, 1f, 0.10f));
            // Flexible width 1 with preferred width 0 lets the row's layout hand this box the
            // remaining space.
            LayoutElement boxLayout = GetOrAddLayout(box);
            boxLayout.flexibleWidth = 1f;
            boxLayout.preferredWidth = 0f;
            boxLayout.minHeight = 44f * K;
            boxLayout.preferredHeight = 44f * K;

            Text placeholder = MakeText("Placeholder", "Search places & people...", box.transform, 17, TextAnchor.MiddleLeft, FontStyle.Italic);
            placeholder.color = new Color(1f, 1f, 1f, 0.4f);
            // Inset so the grey hint sits exactly where the typed characters start
            Stretch(placeholder.rectTransform, 14f);

            Text content = MakeText("Text", "", box.transform, 17, TextAnchor.MiddleLeft);
            content.color = Color.white;
            content.supportRichText = false;   // a search box shouldn't eat tags
            Stretch(content.rectTransform, 14f);

            // Added after its text children exist so they can be wired in; the panel's Image is
            // the target graphic.
            InputField input = box.AddComponent<InputField>();
            input.textComponent = content;
            input.placeholder = placeholder;
            input.targetGraphic = box.GetComponent<Image>();
            input.lineType = InputField.LineType.SingleLine;
            // Queries are capped at 40 characters.
            input.characterLimit = 40;
            // Every keystroke stores the query and rebuilds the places list.
            EventHelper.AddListener<string>(delegate(string value)
            {
                _query = value ?? "";
                RenderPlaces();
            }, input.onValueChanged);

            Button("X", row.transform, ButtonColor, 52f, delegate
            {
                input.text = "";     // fires onValueChanged -> full list again
                // The query is reset and the list rendered here directly as well, so the clear
                // button restores the unsearched list through this path alone.
                _query = "";
                RenderPlaces();
            });
        }

        // ---- control builders -----------------------------------------------------

        /// <summary>
        /// On/off switch bound to a config entry. Clicking flips it and repaints.
        /// </summary>
        private void Toggle(string label, MelonPreferences_Entry<bool> entry)
        {
            // Label fills the row and the switch sits at a fixed size on the right; the refresh
            // action is kept so RefreshAll can sync it after config changes made elsewhere.
            GameObject row = Row("GPS_Toggle", 52f);
            Flexible(MakeText("Label", label, row.transform, 18, TextAnchor.MiddleLeft).gameObject, 1f, 44f);
            // Created 128*K wide; Fixed then sets its layout to 80*K = 128 by 44*K = 70.4.
            var (btn, button, txt) = UIFactory.ButtonWithLabel("Toggle", "", row.transform, OffColor, 128f, 44f * K);
            Fixed(btn, 80f, 44f);
            Image img = btn.GetComponent<Image>();
            // Paints ON in the on color or OFF in the off color from the entry's current value.
            Action refresh = delegate
            {
                txt.text = entry.Value ? "ON" : "OFF";
                if (img != null) img.color = entry.Value ? OnColor : OffColor;
            };
            _refreshers.Add(refresh);
            // A click writes the inverted value through Cfg.Set and repaints only this switch.
            EventHelper.AddListener(delegate
            {
                GpsMod.Cfg.Set(entry, !entry.Value);
                refresh();
            }, button.onClick);
        }

        /// <summary>[-] value [+] row cycling a preset list (so edits always match a
        /// real, valid config value rather than a free-form number).</summary>
        private void Stepper(string label, Func<string> value, Action<int> change)
        {
            // paint starts as null because the minus button is built before the value text it
            // updates; clicks only arrive after paint is assigned. Each click calls change with -1
            // or +1, then re-reads the value.
            GameObject row = Row("GPS_Stepper", 52f);
            Flexible(MakeText("Label", label, row.transform, 18, TextAnchor.MiddleLeft).gameObject, 1f, 44f);
            Action paint = null;
            Button("-", row.transform, ButtonColor, 44f, delegate { change(-1); paint(); });
            // Shows the value as it stands when the row is built.
            Text mid = MakeText("Value", value(), row.transform, 17, TextAnchor.MiddleCenter, FontStyle.Bold);
            paint = delegate { mid.text = value(); };
            Fixed(mid.gameObject, 100f, 44f);
            Button("+", row.transform, ButtonColor, 44f, delegate { change(+1); paint(); });
            // Registered for RefreshAll so the value text follows changes made outside this row.
            _refreshers.Add(delegate { mid.text = value(); });
        }

        /// <summary>
        /// Nine swatches are laid out five to a row, giving rows of five and four. A click stores
        /// the swatch's hex as the line color and repaints everything; the refresher marks the
        /// matching swatch with "X" by comparing the trimmed, upper-cased config value to the
        /// palette hex.
        /// </summary>
        private void ColorRow()
        {
            Label("Color", 18, FontStyle.Normal, Color.white, 30f);
            GameObject row = null;
            List<KeyValuePair<string, Text>> swatches = new List<KeyValuePair<string, Text>>();
            for (int i = 0; i < Palette.Length; i++)
            {
                string name = Palette[i].Key;
                string hex = Palette[i].Value;
                // Starts a new row at indices 0 and 5, so row is set before its first use.
                if (i % 5 == 0) row = Row("GPS_Colors", 56f);
                Color col = HexToColor(hex);
                var (btn, button, txt) = UIFactory.ButtonWithLabel("Swatch_" + name, "", row.transform, col, 48f * K, 44f * K);
                Fixed(btn, 48f, 44f);
                // Unity's grayscale weights are 0.299, 0.587 and 0.114: yellow #FFE600 gives about
                // 0.83 and gets black text, blue #2F7BFF about 0.45 and gets white.
                txt.color = col.grayscale > 0.6f ? Color.black : Color.white;
                txt.fontStyle = FontStyle.Bold;
                swatches.Add(new KeyValuePair<string, Text>(hex, txt));
                string pick = hex;
                EventHelper.AddListener(delegate
                {
                    GpsMod.Cfg.Set(GpsMod.Cfg.LineColor, pick);
                    // RefreshAll is used rather than repainting the swatches alone, so the whole
                    // UI is resynced after a color pick.
                    RefreshAll();
                }, button.onClick);
            }
            _refreshers.Add(delegate
            {
                // A stored value without the leading '#' matches no swatch, so none is marked.
                string cur = (GpsMod.Cfg.LineColor.Value ?? "").Trim().ToUpperInvariant();
                foreach (KeyValuePair<string, Text> sw in swatches) sw.Value.text = sw.Key == cur ? "X" : "";
            });
        }

        private void Section(string title)
        {
            // Bottom-aligned in a 40*K tall box, so the heading sits just above the rows it
            // introduces.
            Label(title, 18, FontStyle.Bold, new Color(0.45f, 0.85f, 0.95f, 1f), 40f).alignment = TextAnchor.LowerLeft;
        }

        private Text Label(string text, int size, FontStyle style, Color color, float height, Transform parent = null)
        {
            // Defaults to the scroll list; flexible width with preferred width 0 lets the label
            // span the row, and min and preferred height both equal height*K.
            Text t = MakeText("GPS_Label", text, parent ?? _list, size, TextAnchor.MiddleLeft, style);
            t.color = color;
            LayoutElement le = GetOrAddLayout(t.gameObject);
            le.minHeight = height * K;
            le.preferredHeight = height * K;
            le.preferredWidth = 0f;
            le.flexibleWidth = 1f;
            return t;
        }

        /// <summary>Standard text at our K scale, with any content size fitter disabled.</summary>
        private static Text MakeText(string name, string content, Transform parent, int size, TextAnchor anchor, FontStyle style = FontStyle.Normal)
        {
            // Font size is scaled and rounded: 17 becomes RoundToInt(27.2) = 27.
            Text t = UIFactory.Text(name, content, parent, Mathf.RoundToInt(size * K), anchor, style);
            // The factory's fitter is turned off so the surrounding layout group and LayoutElement
            // settings decide the text's size.
            ContentSizeFitter f = t.GetComponent<ContentSizeFitter>();
            if (f != null)
            {
                f.horizontalFit = ContentSizeFitter.FitMode.Unconstrained;
                f.verticalFit = ContentSizeFitter.FitMode.Unconstrained;
                f.enabled = false;
            }
            // Keep every label inside its own box.
            t.horizontalOverflow = HorizontalWrapMode.Wrap;
            // Long text wraps across the width and is cut at the bottom instead of spilling past
            // its box.
            t.verticalOverflow = VerticalWrapMode.Truncate;
            t.resizeTextForBestFit = false;
            return t;
        }

        // ---- Scrolling ---------------------------------------------------------------

        /// <summary>
        /// Wheel sensitivity, inertia and clamped movement for the list, a mask that clips
        /// the rows to the viewport, and a visible, draggable scrollbar on the right.
        /// </summary>
        private static void SetupScrolling(ScrollRect scroll, RectTransform body)
        {
            // Missing parts leave the ScrollRect with its default settings.
            if (scroll == null || body == null)
                return;

            // 72 units per wheel notch; a deceleration rate of 0.12 makes the momentum after
            // release die out quickly.
            scroll.scrollSensitivity = 72f;
            scroll.inertia = true;
            scroll.decelerationRate = 0.12f;
            // Momentum on release, but no overshoot at the edges.
            scroll.movementType = ScrollRect.MovementType.Clamped;

            // Clip the list so no row paints outside the viewport.
            if (scroll.GetComponent<UnityEngine.UI.Mask>() == null
                && scroll.GetComponent<RectMask2D>() == null)
            {
                // When the ScrollRect's object already has an Image, that Image serves as the mask
                // graphic and stays visible.
                bool ownVisual = scroll.GetComponent<Image>() != null;
                if (!ownVisual)
                {
                    // A Mask needs a graphic to stencil through: add one that is not shown.
                    Image bounds = scroll.gameObject.AddComponent<Image>();
                    // Hidden by showMaskGraphic below; as a raycast target it also catches pointer
                    // events over gaps between rows.
                    bounds.color = Color.white;
                    bounds.raycastTarget = true;
                }
                UnityEngine.UI.Mask mask = scroll.gameObject.AddComponent<UnityEngine.UI.Mask>();
                mask.showMaskGraphic = ownVisual;
            }

            // 14.4 units wide; the viewport gives up that width plus 6 so the list does not run
            // under the bar.
            const float thickness = 4f * 3.6f;

            // Viewport fills the body except a strip on the right for the scrollbar.
            RectTransform vp = scroll.GetComponent<RectTransform>();
            vp.anchorMin = Vector2.zero;
            vp.anchorMax = Vector2.one;
            vp.offsetMin = Vector2.zero;
            // E.g. the right edge moves in by 14.4 + 6 = 20.4 units.
            vp.offsetMax = new Vector2(-(thickness + 6f), 0f);

            GameObject barGO = new GameObject("GPS_Scrollbar");
            RectTransform bar = barGO.AddComponent<RectTransform>();
            bar.SetParent(body, false);
            bar.anchorMin = new Vector2(1f, 0f);
            bar.anchorMax = new Vector2(1f, 1f);
            bar.pivot = new Vector2(1f, 0.5f);
            // Stretched vertically but 8 shorter, i.e. 4 units clear at top and bottom, and
            // shifted 2 units in from the right edge.
            bar.sizeDelta = new Vector2(thickness, -8f);
            bar.anchoredPosition = new Vector2(-2f, 0f);
            Image bg = barGO.AddComponent<Image>();
            bg.color = new Color(1f, 1f, 1f, 0.06f);

            // The Scrollbar needs this bar, sliding area and handle hierarchy; it drives the
            // handle's anchors itself, which is why its offsets are zeroed.
            GameObject slideGO = new GameObject("Sliding Area");
            RectTransform slide = slideGO.AddComponent<RectTransform>();
            slide.SetParent(bar, false);
            slide.anchorMin = Vector2.zero;
            slide.anchorMax = Vector2.one;
            slide.offsetMin = Vector2.zero;
            slide.offsetMax = Vector2.zero;

            GameObject handleGO = new GameObject("Handle");
            RectTransform handle = handleGO.AddComponent<RectTransform>();
            handle.SetParent(slide, false);
            handle.offsetMin = Vector2.zero;
            handle.offsetMax = Vector2.zero;
            Image handleImg = handleGO.AddComponent<Image>();
            handleImg.color = new Color(0.45f, 0.85f, 0.95f, 0.75f);

            Scrollbar sb = barGO.AddComponent<Scrollbar>();
            sb.handleRect = handle;
            sb.targetGraphic = handleImg;
            // BottomToTop matches vertical scrolling, where normalized position 1 is the top of
            // the list.
            sb.direction = Scrollbar.Direction.BottomToTop;
            scroll.verticalScrollbar = sb;
            // Permanent keeps the bar shown even when the list fits without scrolling.
            scroll.verticalScrollbarVisibility = ScrollRect.ScrollbarVisibility.Permanent;
        }

        /// <summary>Strips the horizontal half of the generated list: vertical scroll only.</summary>
        private void FitListToViewport(ScrollRect scroll)
        {
            // Turns off horizontal scrolling and pins the list's content to the viewport's top
            // edge at full width, keeping whatever height and vertical scroll offset it already
            // had.
            if (scroll != null) scroll.horizontal = false;

            // Anchored across the top with a top pivot, so content grows downward from the top;
            // sizeDelta x 0 makes its width equal the viewport's.
            _list.anchorMin = new Vector2(0f, 1f);
            _list.anchorMax = new Vector2(1f, 1f);
            _list.pivot = new Vector2(0.5f, 1f);
            _list.sizeDelta = new Vector2(0f, _list.sizeDelta.y);
            _list.anchoredPosition = new Vector2(0f, _list.anchoredPosition.y);

            ContentSizeFitter csf = _list.GetComponent<ContentSizeFitter>();
            // Stops the fitter from sizing width, which the anchors now set.
            if (csf != null)
                csf.horizontalFit = ContentSizeFitter.FitMode.Unconstrained;

            VerticalLayoutGroup vlg = _list.GetComponent<VerticalLayoutGroup>();
            if (vlg != null)
            {
                // Control plus force-expand width stretches every row to the list width, which the
                // rows' flexible LayoutElements depend on.
                vlg.childControlWidth = true;
                vlg.childForceExpandWidth = true;
                // Content insets: no row touches the viewport edges, with a little extra
                // room below the last one.
                vlg.padding = new RectOffset(8, 8, 6, 16);
                vlg.spacing = 6f;
            }
        }

        /// <summary>
        /// A row is a tinted panel with a horizontal layout: spacing 10*K = 16, left padding
        /// RoundToInt(22.4) = 22, right 16, and an unscaled 4 at top and bottom; its height is
        /// height*K.
        /// </summary>
        private GameObject Row(string name, float height, Transform parent = null)
        {
            GameObject go = UIFactory.Panel(name, parent ?? _list, RowColor);
            UIFactory.HorizontalLayoutOnGO(go, spacing: Mathf.RoundToInt(10 * K),
                padLeft: Mathf.RoundToInt(14 * K), padRight: Mathf.RoundToInt(10 * K), padTop: 4, padBottom: 4, align: TextAnchor.MiddleLeft);
            // HorizontalLayoutOnGO only stamps spacing + padding - without child control
            // flags nothing gives width back to the cells, and LayoutElement.flexibleWidth
            // is dead for its children.
            HorizontalLayoutGroup native = go.GetComponent<HorizontalLayoutGroup>();
            if (native != null)
            {
                native.childControlWidth = true;
                native.childControlHeight = true;
                // No forced expansion, so fixed cells keep their set width and only cells with
                // flexibleWidth take the spare room.
                native.childForceExpandWidth = false;
                native.childForceExpandHeight = false;
            }
            LayoutElement le = GetOrAddLayout(go);
            // E.g. a 56 row is 89.6 units tall.
            le.minHeight = height * K;
            le.preferredHeight = height * K;
            le.flexibleWidth = 1f;
            return go;
        }

        /// <summary>
        /// Width 0 or less makes a flexible button that shares the row's spare width; otherwise it
        /// is fixed at width*K by 44*K. The returned Text lets callers relabel it, and click errors
        /// are logged with the label instead of escaping the event.
        /// </summary>
        private static Text Button(string label, Transform parent, Color color, float width, Action onClick)
        {
            bool flexible = width <= 0f;
            var (go, button, txt) = UIFactory.ButtonWithLabel("GPS_Btn", label, parent, color, (flexible ? 100f : width) * K, 44f * K);
            if (flexible)
            {
                LayoutElement le = GetOrAddLayout(go);
                // The 96 minimum is not scaled by K, unlike the heights.
                le.minWidth = 96f;
                le.preferredWidth = 0f;
                le.flexibleWidth = 1f;
                le.minHeight = 44f * K;
                le.preferredHeight = 44f * K;
            }
            else
                Fixed(go, width, 44f);
            txt.color = Color.white;
            txt.fontSize = Mathf.RoundToInt(17 * K);
            EventHelper.AddListener(delegate
            {
                try { onClick(); }
                catch (Exception ex) { GpsMod.Log.Error("GPS app button '" + label + "' failed: " + ex); }
            }, button.onClick);
            return txt;
        }

        /// <summary>
        /// Every size is scaled by K with no flexibility: e.g. Fixed(dt, 70, 44) gives 112 by 70.4.
        /// </summary>
        private static void Fixed(GameObject go, float w, float h)
        {
            LayoutElement le = GetOrAddLayout(go);
            le.minWidth = w * K;
            le.preferredWidth = w * K;
            le.flexibleWidth = 0f;
            le.minHeight = h * K;
            le.preferredHeight = h * K;
        }

        /// <summary>
        /// Takes a share of spare width by flex, with an unscaled minimum of 96 and a scaled
        /// height.
        /// </summary>
        private static void Flexible(GameObject go, float flex, float h)
        {
            LayoutElement le = GetOrAddLayout(go);
            le.flexibleWidth = flex;
            le.minWidth = 96f;         // never crush below a usable size
            le.preferredWidth = 0f;    // don't inherit a fixed width the factory may set
            le.minHeight = h * K;
            le.preferredHeight = h * K;
        }

        /// <summary>
        /// Reuses an existing LayoutElement so settings applied earlier on the same object carry
        /// over.
        /// </summary>
        private static LayoutElement GetOrAddLayout(GameObject go)
        {
            LayoutElement le = go.GetComponent<LayoutElement>();
            if (le == null) le = go.AddComponent<LayoutElement>();
            return le;
        }

        /// <summary>
        /// Fills the parent with the same inset on the left and right and none at top or bottom.
        /// </summary>
        private static void Stretch(RectTransform rt, float padLeft)
        {
            rt.anchorMin = Vector2.zero;
            rt.anchorMax = Vector2.one;
            rt.offsetMin = new Vector2(padLeft, 0f);
            rt.offsetMax = new Vector2(-padLeft, 0f);
        }

        /// <summary>
        /// Snaps current to the nearest preset (ties keep the lower index), then moves dir steps
        /// and clamps to the ends. E.g. with the draw-distance presets, 400 is nearest to 300 and
        /// -1 gives 150; 2000 with +1 stays 2000.
        /// </summary>
        private static float Step(float[] steps, float current, int dir)
        {
            int best = 0;
            for (int i = 1; i < steps.Length; i++)
                if (Mathf.Abs(steps[i] - current) < Mathf.Abs(steps[best] - current)) best = i;
            return steps[Mathf.Clamp(best + dir, 0, steps.Length - 1)];
        }

        /// <summary>
        /// Reads the first three two-digit hex pairs after any leading '#', with alpha 1: "#FF8C00"
        /// gives 255, 140, 0, i.e. (1, 0.549, 0).
        /// </summary>
        private static Color HexToColor(string hex)
        {
            string h = hex.TrimStart('#');
            int r = Convert.ToInt32(h.Substring(0, 2), 16);
            int g = Convert.ToInt32(h.Substring(2, 2), 16);
            int b = Convert.ToInt32(h.Substring(4, 2), 16);
            return new Color(r / 255f, g / 255f, b / 255f, 1f);
        }

        /// <summary>
        /// Dark page background shared by the backdrop and the frame.
        /// </summary>
        private static readonly Color BgColor = new Color(0.07f, 0.08f, 0.10f, 1f);
        /// <summary>
        /// Faint white tint so rows stand out slightly from the background.
        /// </summary>
        private static readonly Color RowColor = new Color(1f, 1f, 1f, 0.04f);
        private static readonly Color ButtonColor = new Color(0.20f, 0.23f, 0.28f, 1f);
        private static readonly Color OnColor = new Color(0.16f, 0.62f, 0.36f, 1f);
        private static readonly Color OffColor = new Color(0.33f, 0.33f, 0.36f, 1f);
        private static readonly Color DangerColor = new Color(0.72f, 0.24f, 0.26f, 1f);
        private static readonly Color MutedText = new Color(0.72f, 0.75f, 0.80f, 1f);

        /// <summary>
        /// The name becomes part of each swatch's object name, and the hex string is what gets
        /// stored as the line color and compared in ColorRow's refresher.
        /// </summary>
        private static readonly KeyValuePair<string, string>[] Palette = new[]
        {
            new KeyValuePair<string, string>("Cyan",   "#00E5FF"),
            new KeyValuePair<string, string>("Green",  "#39FF14"),
            new KeyValuePair<string, string>("Yellow", "#FFE600"),
            new KeyValuePair<string, string>("Orange", "#FF8C00"),
            new KeyValuePair<string, string>("Red",    "#FF3B3B"),
            new KeyValuePair<string, string>("Pink",   "#FF4FD8"),
            new KeyValuePair<string, string>("Purple", "#9D5CFF"),
            new KeyValuePair<string, string>("Blue",   "#2F7BFF"),
            new KeyValuePair<string, string>("White",  "#FFFFFF"),
        };

        /// <summary>
        /// Each preset list is ascending, so Step's -1 moves to a smaller value and +1 to a larger
        /// one.
        /// </summary>
        private static readonly float[] RefreshSteps = { 0.25f, 0.5f, 1f, 1.5f, 2f, 3f, 5f };
        private static readonly float[] OpacitySteps = { 0.1f, 0.2f, 0.3f, 0.4f, 0.5f, 0.6f, 0.7f, 0.8f, 0.9f, 1f };
        private static readonly float[] WidthSteps = { 0.25f, 0.4f, 0.6f, 0.8f, 1f, 1.3f, 1.7f, 2.2f };
        private static readonly float[] MapWidthSteps = { 3f, 4f, 6f, 8f, 10f, 14f };
        private static readonly float[] DrawDistSteps = { 150f, 300f, 600f, 1000f, 2000f };
        /// <summary>
        /// Row caps for RenderPlaces: browsing nearby shows fewer rows than a search.
        /// </summary>
        private const int MaxNearby = 20;
        private const int MaxResults = 30;
    }
}
