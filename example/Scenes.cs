using System;
using TMPro;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Video;

/// <summary>The menu scene as Unity loads it: a menu with a click sound and a hidden comics panel.</summary>
public sealed class MenuScene
{
    public readonly MenuController Menu;
    public readonly GameObject Comics;

    private MenuScene()
    {
        var menu = new GameObject("Menu", typeof(AudioSource));
        Comics = new GameObject("Comics", typeof(RectTransform), typeof(CanvasGroup));
        Comics.SetActive(false);
        Menu = menu.AddComponent<MenuController>()
            .Set("clickSound", AudioClip.Create("Click", 8820, 1, 44100, false))
            .Set("comicsObject", Comics)
            .Set("comicsFadeDuration", 0.5f);
    }

    public static MenuScene Load()
    {
        MenuScene scene = null;
        Engine.Load("Menu", () => scene = new MenuScene());
        return scene;
    }
}

/// <summary>One quest object of MainScene with the inventory slot whose item unlocks it.</summary>
public sealed class Quest
{
    public QuestInteraction Interaction;
    public GameObject Tooltip, Clean, Pranked, NeighborSpot, Slot;
    public TMP_Text TooltipText;
    public Collider IdCollider;
    public Material Material;
    public DraggableInventoryItem Icon;

    /// <summary>Where the player stands inside the zone, and where the neighbour walks into the spot.</summary>
    public Vector3 PlayerSpot => Interaction.transform.position + new Vector3(0f, 0f, -1f);
    public Vector3 NeighborTarget => NeighborSpot.transform.position;
}

/// <summary>MainScene as Unity loads it: the player, the neighbour, two quests in the kitchen, the inventory and the HUD.</summary>
public sealed class MainScene
{
    public readonly GameObject Player, Neighbor, WinMenu, Advert, Music, VictoryVideo;
    public readonly Camera Camera;
    public readonly QuestManager Manager;
    public readonly PlayerInventory Inventory;
    public readonly TMP_Text Progress;
    public readonly CollectibleBubble Bubble;
    public readonly Quest[] Quests;

    internal MainScene()
    {
        Player = Make("Player", null, new Vector3(0f, 1f, -3f), "Player", typeof(Animator), typeof(AudioSource), typeof(Rigidbody));
        Box(Player, new Vector3(0.6f, 1.8f, 0.6f), false);
        PlayerController playerController = Player.AddComponent<PlayerController>();
        Camera = Make("Main Camera", Player.transform, new Vector3(0f, 1.6f, -3f), "MainCamera").AddComponent<Camera>();

        Neighbor = Make("Neighbor", null, new Vector3(0f, 1f, 12f), "Untagged", typeof(NavMeshAgent));
        Box(Neighbor, new Vector3(0.6f, 1.8f, 0.6f), false);
        NeighborController neighborController = Neighbor.AddComponent<NeighborController>();

        Box(Make("Kitchen", null, new Vector3(0f, 1.5f, 5f), "Kitchen"), new Vector3(10f, 3f, 6f), true);

        var canvas = Make("InventoryCanvas", null, new Vector3(960f, 540f, 0f), "Untagged", typeof(RectTransform), typeof(Canvas), typeof(GraphicRaycaster));
        Inventory = Player.AddComponent<PlayerInventory>().Set("items", new System.Collections.Generic.List<string> { "Glue", "Soap" });
        var tv = Make("TV", null, new Vector3(4f, 1f, 8f), "Untagged").AddComponent<TVController>();
        Advert = Make("PrankAdvert", tv.transform, new Vector3(4f, 1.5f, 8f), "Untagged");
        Advert.SetActive(false);
        tv.Set("prankAdvert", Advert);
        Quests = new[]
        {
            MakeQuest("Клей на кране", "Glue", new Vector3(-2f, 1f, 5f), canvas.transform, new Vector3(100f, 100f, 0f), null),
            MakeQuest("Мыло на полу", "Soap", new Vector3(2f, 1f, 5f), canvas.transform, new Vector3(200f, 100f, 0f), tv),
        };

        var hud = Make("HUD", null, new Vector3(960f, 540f, 0f), "Untagged", typeof(RectTransform), typeof(Canvas));
        Progress = Make("Progress", hud.transform, new Vector3(960f, 1000f, 0f), "Untagged", typeof(RectTransform)).AddComponent<TextMeshProUGUI>();
        WinMenu = Make("WinMenu", hud.transform, new Vector3(960f, 540f, 0f), "Untagged", typeof(RectTransform));
        WinMenu.SetActive(false);

        VictoryVideo = Make("VictoryVideo", null, Vector3.zero, "Untagged");
        VideoPlayer video = VictoryVideo.AddComponent<VideoPlayer>();
        video.clip = new VideoClip { name = "Victory", length = 2.0 };
        VictoryVideo.SetActive(false);
        var manager = Make("GameManager", null, Vector3.zero, "Untagged");
        manager.AddComponent<VictoryVideoController>().Set("videoPlayer", video);
        Manager = manager.AddComponent<QuestManager>()
            .Set("textProgress", Progress)
            .Set("winMenu", WinMenu)
            .Set("playerController", playerController)
            .Set("neighborController", neighborController)
            .Set("victoryAnimationDuration", 1f);

        Music = Make("Music", null, Vector3.zero, "Untagged");
        AudioSource music = Music.AddComponent<AudioSource>();
        music.clip = AudioClip.Create("GameTheme", 44100 * 60, 2, 44100, false);
        music.Play();
        Music.AddComponent<MusicManager>().Set("menuTheme", AudioClip.Create("MenuTheme", 44100 * 60, 2, 44100, false));

        var collectible = Make("Collectible", null, new Vector3(3f, 1f, 0f), "Untagged");
        Make("Bubble", collectible.transform, new Vector3(3f, 1.5f, 0f), "Untagged").AddComponent<TextMeshProUGUI>().text = "Собери меня!";
        Bubble = collectible.AddComponent<CollectibleBubble>().Set("bubbleRoot", collectible.transform.Find("Bubble").gameObject);
    }

    public static MainScene Load()
    {
        MainScene scene = null;
        Engine.Load("MainScene", () => scene = new MainScene());
        return scene;
    }

    private static Quest MakeQuest(string questName, string item, Vector3 at, Transform canvas, Vector3 slotAt, TVController tv)
    {
        var quest = new Quest();
        GameObject root = Make(questName, null, at, "InteractionObject");
        Box(root, new Vector3(3f, 2f, 3f), true);
        GameObject body = Make("Body", root.transform, at, "Untagged");
        Box(body, Vector3.one, false);
        quest.Material = new Material("_EmissionColor", "_EmissionMap");
        body.AddComponent<Renderer>().materials = new[] { quest.Material };
        quest.IdCollider = Box(Make("IDObjectCollider", root.transform, at, item), Vector3.one, true);
        quest.NeighborSpot = Make("NeighborSpot", root.transform, at + new Vector3(0f, 0f, 1.2f), "NeigborInteractiveObjectCollider");
        Box(quest.NeighborSpot, new Vector3(0.5f, 2f, 0.5f), true);
        quest.Clean = Make("Clean", root.transform, at, "Untagged");
        quest.Pranked = Make("Pranked", root.transform, at, "Untagged");
        quest.Pranked.SetActive(false);
        quest.Tooltip = Make("Tooltip", root.transform, at, "Untagged", typeof(RectTransform));
        quest.TooltipText = quest.Tooltip.AddComponent<TextMeshProUGUI>();
        quest.Interaction = root.AddComponent<QuestInteraction>()
            .Set("questName", questName)
            .Set("holdDuration", 1f)
            .Set("nodeToDisable", quest.Clean)
            .Set("nodeToEnable", quest.Pranked)
            .Set("tvController", tv)
            .Set("renderersToHighlight", new Renderer[] { body.GetComponent<Renderer>() })
            .Set("interactionSound", AudioClip.Create("Pushing", 44100, 1, 44100, false))
            .Set("tooltip", quest.Tooltip)
            .Set("tooltipText", quest.TooltipText);

        quest.Slot = Make(item, canvas, slotAt, "Untagged", typeof(RectTransform));
        quest.Icon = Make("Icon", quest.Slot.transform, slotAt, "Untagged", typeof(RectTransform), typeof(Image)).AddComponent<DraggableInventoryItem>();
        return quest;
    }

    private static GameObject Make(string name, Transform parent, Vector3 position, string tag, params Type[] components)
    {
        var go = new GameObject(name, components) { tag = tag };
        go.transform.SetParent(parent);
        go.transform.position = position;
        return go;
    }

    private static BoxCollider Box(GameObject go, Vector3 size, bool trigger)
    {
        BoxCollider box = go.AddComponent<BoxCollider>();
        box.size = size;
        box.isTrigger = trigger;
        return box;
    }
}

/// <summary>What the player and the EventSystem do between frames.</summary>
public static class Host
{
    public const float FrameTime = 0.1f;
    public static readonly Vector2 ScreenCentre = new Vector2(960f, 540f);

    public static void StepUntil(Func<bool> done, int maxFrames = 100)
    {
        for (int i = 0; !done(); i++)
        {
            if (i == maxFrames)
                throw new TimeoutException($"not reached in {maxFrames} frames");
            Engine.Step(FrameTime);
        }
    }

    /// <summary>Presses on the icon, moves the mouse to the drop point over a frame, and releases there.</summary>
    public static void Drag(DraggableInventoryItem icon, Vector2 to)
    {
        Vector2 from = icon.transform.position;
        icon.OnPointerDown(new PointerEventData { position = from });
        Input.mousePosition = from;
        Engine.Step(FrameTime);
        Input.mousePosition = to;
        Engine.Step(FrameTime);
        icon.OnPointerUp(new PointerEventData { position = to });
        Engine.Step(FrameTime);
    }
}
