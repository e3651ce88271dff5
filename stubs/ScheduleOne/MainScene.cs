// Stand-in for the game (Schedule I): a small "Main" scene built in code, with the objects the mod looks for.
using Il2Cpp;
using Il2CppPathfinding;
using Il2CppScheduleOne.Map;
using Il2CppScheduleOne.NPCs;
using Il2CppScheduleOne.PlayerScripts;
using Il2CppScheduleOne.UI;
using Il2CppScheduleOne.UI.Compass;
using Il2CppScheduleOne.UI.Phone.Map;
using Il2CppScheduleOne.Vehicles;
using Il2CppScheduleOne.Vehicles.AI;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.UI;

namespace Il2CppScheduleOne;

// Flat ground at y = 0; tests rely on these exact numbers.
public static class MainScene
{
    public static void Load()
    {
        EngineLoop.Reset();
        NavMesh.RemoveAllNavMeshData();
        NPCManager.NPCRegistry = new Il2CppSystem.Collections.Generic.List<NPC>();
        Player.Local = null;

        var ground = new GameObject("Ground").AddComponent<BoxCollider>();
        ground.center = new Vector3(0f, -0.5f, 0f);
        ground.size = new Vector3(600f, 1f, 600f);

        // A road along x, sidewalks either side, grass beyond, and a separate island.
        NavMesh.AddBox(new Vector3(-200f, 0f, -4f), new Vector3(200f, 0f, 4f), "Road");
        NavMesh.AddBox(new Vector3(-200f, 0f, 4f), new Vector3(200f, 0f, 7f), "Sidewalk");
        NavMesh.AddBox(new Vector3(-200f, 0f, -7f), new Vector3(200f, 0f, -4f), "Sidewalk");
        NavMesh.AddBox(new Vector3(-200f, 0f, 7f), new Vector3(200f, 0f, 150f), "Grass");
        NavMesh.AddBox(new Vector3(-200f, 0f, -150f), new Vector3(200f, 0f, -7f), "Grass");
        NavMesh.AddBox(new Vector3(0f, 0f, 200f), new Vector3(10f, 0f, 210f), "Walkable");

        Make("Main Camera", new Vector3(0f, 30f, -20f)).AddComponent<Camera>();

        // The parked vehicle, with seekers whose settings differ from the defaults.
        GameObject car = Make("Shitbox", new Vector3(-20f, 0f, -2f));
        LandVehicle vehicle = car.AddComponent<LandVehicle>();
        VehicleAgent agent = Child("VehicleAgent", car.transform).AddComponent<VehicleAgent>();
        agent.roadSeeker = MakeSeeker("RoadSeeker", agent.transform, 1);
        agent.generalSeeker = MakeSeeker("GeneralSeeker", agent.transform, 2);
        VehicleAgent.VehicleGraphName = "General Vehicle Graph";
        VehicleAgent.RoadNodesGraphName = "Road Nodes";

        Player player = Make("Player", new Vector3(0f, 0f, 10f)).AddComponent<Player>();
        Player.Local = player;
        player.LastDrivenVehicle = vehicle;

        // A*: the road polyline along z = 0, a node every 20 m.
        AstarPath astar = new GameObject("AstarPath").AddComponent<AstarPath>();
        AstarPath.active = astar;
        var road = new PointGraph { name = "Road Nodes" };
        for (int x = -200; x <= 200; x += 20) road.nodes.Add(new Vector3(x, 0f, 0f));
        astar.data.graphs = new NavGraph[] { road, new PointGraph { name = "General Vehicle Graph" } };

        MapPositionUtility util = new GameObject("MapPositionUtility").AddComponent<MapPositionUtility>();
        util.OriginPoint = Child("OriginPoint", util.transform).transform;
        util.conversionFactor = 2f;
        util.MapDimensions = new Vector2(1600f, 1600f);

        // Map UI: an overlay canvas holding scroll rect > viewport > content > POI container.
        var canvasGo = new GameObject("MapCanvas");
        RectTransform canvasRt = canvasGo.AddComponent<RectTransform>();
        canvasRt.position = new Vector3(960f, 540f, 0f);
        canvasRt.sizeDelta = new Vector2(1920f, 1080f);
        canvasGo.AddComponent<Canvas>().renderMode = RenderMode.ScreenSpaceOverlay;
        Vector2 mid = new Vector2(0.5f, 0.5f);
        RectTransform scrollRt = UiRect("MapScrollRect", canvasRt, mid, mid, new Vector2(800f, 800f));
        ScrollRect scroll = scrollRt.gameObject.AddComponent<ScrollRect>();
        scroll.viewport = UiRect("Viewport", scrollRt, Vector2.zero, Vector2.one, Vector2.zero);
        scroll.content = UiRect("Content", scroll.viewport, mid, mid, new Vector2(1600f, 1600f));
        RectTransform container = UiRect("PoIContainer", scroll.content, Vector2.zero, Vector2.one, Vector2.zero);

        MapApp app = new GameObject("MapApp").AddComponent<MapApp>();
        app.uiPanel.mapScrollRect = scroll;
        app.ContentRect = scroll.content;
        app.PoIContainer = container;
        app.isOpen = false;
        canvasGo.SetActive(false);

        AddPoi("Motel", null, new Vector3(50f, 0f, 20f), util, container);
        AddPoi("Motel", null, new Vector3(52f, 0f, 22f), util, container);
        AddPoi("Gas-Mart", null, new Vector3(-80f, 0f, -20f), util, container);
        AddPoi("Taco Ticklers", null, new Vector3(120f, 0f, 40f), util, container);
        AddPoi("Home", null, new Vector3(0.5f, 0f, 10.5f), util, container);
        AddPoi("", "Warehouse", new Vector3(-60f, 0f, 30f), util, container);
        AddPoi("Main Text", null, new Vector3(90f, 0f, -30f), util, container);
        POI closed = AddPoi("Closed Shop", null, new Vector3(30f, 0f, 30f), util, container);
        closed.gameObject.SetActive(false);
        closed.UI.gameObject.SetActive(false);

        AddNpc("Benji Coleman", new Vector3(30f, 0f, -10f));
        AddNpc("Kyle Cooley", new Vector3(-40f, 0f, 15f));

        new GameObject("NotificationsManager").AddComponent<NotificationsManager>();
        new GameObject("CompassManager").AddComponent<CompassManager>();
    }

    private static GameObject Make(string name, Vector3 position)
    {
        var go = new GameObject(name);
        go.transform.position = position;
        return go;
    }

    // A child at the parent's position.
    private static GameObject Child(string name, Transform parent)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent, false);
        return go;
    }

    private static Seeker MakeSeeker(string name, Transform parent, int graphMask)
    {
        Seeker s = Child(name, parent).AddComponent<Seeker>();
        s.graphMask = graphMask;
        s.traversableTags = -1;
        s.tagPenalties[1] = 100;
        s.tagPenalties[2] = 500;
        s.startEndModifier.exactStartPoint = StartEndModifier.Exactness.Original;
        s.startEndModifier.exactEndPoint = StartEndModifier.Exactness.ClosestOnNode;
        s.startEndModifier.addPoints = true;
        return s;
    }

    private static RectTransform UiRect(string name, Transform parent, Vector2 anchorMin, Vector2 anchorMax, Vector2 sizeDelta)
    {
        RectTransform rt = new GameObject(name).AddComponent<RectTransform>();
        rt.SetParent(parent, false);
        rt.anchorMin = anchorMin;
        rt.anchorMax = anchorMax;
        rt.sizeDelta = sizeDelta;
        rt.anchoredPosition = Vector2.zero;
        return rt;
    }

    private static POI AddPoi(string mainText, string defaultText, Vector3 position, MapPositionUtility util, RectTransform container)
    {
        POI poi = Make("POI_" + (mainText != "" ? mainText : defaultText), position).AddComponent<POI>();
        poi.MainText = mainText;
        poi.DefaultMainText = defaultText;
        Vector2 mid = new Vector2(0.5f, 0.5f);
        poi.UI = UiRect("POI_UI", container, mid, mid, new Vector2(20f, 20f));
        poi.UI.anchoredPosition = util.GetMapPosition(position);
        return poi;
    }

    private static void AddNpc(string fullName, Vector3 position)
    {
        NPC npc = Make(fullName, position).AddComponent<NPC>();
        npc.FullName = fullName;
        GameObject moving = Child("Movement", npc.transform);
        NPCMovement movement = moving.AddComponent<NPCMovement>();
        movement._agent = moving.AddComponent<NavMeshAgent>();
        movement._agent.agentTypeID = 0;
        movement.NavMeshAreaMask = -1;
        npc.Movement = movement;
        NPCManager.NPCRegistry.Add(npc);
    }
}
