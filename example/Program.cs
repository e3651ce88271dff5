// The start: plays the hosts' part and no more. MelonLoader loads the mod, the game loads its Main
// scene and runs frames, S1API creates the phone app, and the player left-clicks the phone's map.
using System;
using System.Linq;
using ClearMinimap;
using Il2CppScheduleOne;
using Il2CppScheduleOne.DevUtilities;
using Il2CppScheduleOne.Map;
using Il2CppScheduleOne.UI.Phone.Map;
using LannoVio;
using MelonLoader;
using S1API.PhoneApp;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

// MultiMiniMap counts as installed here: its assembly is loaded before the mod looks for it.
Console.WriteLine("MultiMiniMap present: " + typeof(MinimapView).Assembly.GetName().Name);
MelonHost.Load(typeof(GpsMod).Assembly);

MainScene.Load();
MelonHost.SceneInitialized(1, "Main");
PhoneAppHost.CreateApps();
EngineLoop.Step(0.02f);

// Open the Map app and click where the "Taco Ticklers" pin is.
MapApp map = PlayerSingleton<MapApp>.Instance;
map.SetOpen(true);
Vector2 pin = Singleton<MapPositionUtility>.Instance.GetMapPosition(new Vector3(120f, 0f, 40f));
Mouse.current = new Mouse();
Mouse.current.position.value = map.PoIContainer.TransformPoint(pin);
Mouse.current.leftButton.isPressed = true;
EngineLoop.Step(0.02f);
Mouse.current.leftButton.isPressed = false;
for (int i = 0; i < 10; i++) EngineLoop.Step(0.02f);
map.SetOpen(false);

// Open the GPS app and read its status lines, below the "ROUTE" heading.
PhoneApp app = PhoneAppHost.Apps.First(a => a is GpsPhoneApp);
PhoneAppHost.Open(app);
EngineLoop.Step(0.6f);
Text[] labels = app.Container.GetComponentsInChildren<Text>().Where(t => t.name == "GPS_Label").ToArray();
int route = Array.FindIndex(labels, t => t.text == "ROUTE");
Console.WriteLine("GPS app: " + labels[route + 1].text + " - " + labels[route + 2].text);
