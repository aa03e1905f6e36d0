// The "GameIsland" scene, held in code as the editor would have saved it: plain boxes for levels,
// blank materials and textures, the prefabs under an inactive root, and the HUD the scripts find by tag.
using System;
using System.Collections.Generic;
using Photon.Pun;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Holds references to what Island builds: BuildPrefabs fills the prefab fields and the generator,
/// BuildHud fills the camera, HUD and manager fields, BuildMatch fills the match fields, and
/// LoadTutorial fills tutorial; any field from a step that did not run stays null.
/// </summary>
public class IslandScene
{
    public GameObject prefabRoot, playerPrefab, llamaPrefab, blockPrefab, chestPrefab;
    public List<GameObject> levelPrefabs = new List<GameObject>(), wandPrefabs = new List<GameObject>(), potionPrefabs = new List<GameObject>();
    public Generator generator;
    public GameObject gameManager, cameraPivot;
    public GameGenerator gameGenerator;
    public StartMatch startMatch;
    public ItemUI itemUI;
    public ItemDisplays itemDisplays;
    public PauseAndQuit pauseAndQuit;
    public MapScript map;
    public Text healthText, manaText, energyText, debugText;
    public TMP_Text stormText, remainingText, defeatedText, resultText;
    public HitMarker hitMarker;
    public GameObject loadingScreen, pausePanel, emoteWheel;
    public ChatGui chat;
    public Transform stormCircle;
    public TutorialIsland tutorial;
    /// <summary>
    /// Holds the gameplay, spectator and game-over canvases in that order; CanvasHandler gets this
    /// same list, and LoadTutorial takes index 0 as the gameplay canvas.
    /// </summary>
    public List<GameObject> canvases = new List<GameObject>();
}

/// <summary>
/// Builds the island scenes in code; Load runs BuildPrefabs, an optional seed send, the scene
/// change, then BuildHud and optionally BuildMatch, with each build step wrapped in
/// Engine.BeginLoad and Engine.EndLoad.
/// </summary>
public static class Island
{
    /// <summary>
    /// This is the default scene for Load; LoadTutorial passes "TutorialIsland" instead and reuses
    /// the rest of the build.
    /// </summary>
    public const string SceneName = "GameIsland";
    /// <summary>Where each level keeps its parts, from the level's origin.</summary>
    public static readonly Vector3 TreeSpot = new Vector3(100, 5, 130), ChestSpot = new Vector3(40, 0.5f, 80),
        WandSpot = new Vector3(100, 1, 100), PotionSpot = new Vector3(100, 1, 104), BlockSpot = new Vector3(100, 0, 115);
    /// <summary>Screen points of the emote wheel's buttons (emotes 1 to 4, 120 square) and the chat's channel buttons (100 by 40).</summary>
    public static readonly Vector2[] EmotePoints = { new Vector2(960, 700), new Vector2(1120, 540), new Vector2(960, 380), new Vector2(800, 540) };
    /// <summary>
    /// Matched to EmotePoints by index, so the two arrays must keep the same length; BuildHud loops
    /// over EmotePoints and reads both arrays.
    /// </summary>
    public static readonly string[] EmoteNames = { "Wave", "Bow", "Cheer", "Dance" };
    /// <summary>
    /// Each channel name becomes the selector object's name prefix and is handed to
    /// ChannelSelector.SetChannel.
    /// </summary>
    public static readonly (string channel, Vector2 at)[] ChannelButtons = { ("Global", new Vector2(100, 200)), ("Island", new Vector2(220, 200)) };
    /// <summary>The tutorial's prompts by number; the zone for prompt n lies 8 (n + 1) ahead of the start at the origin.</summary>
    public static readonly string[] TutorialPrompts = { "W A S D move you, the mouse looks around", "These bars are your health, mana and building energy",
        "M opens the island map", "E picks up the wand or potion in front of you", "1 to 5 choose the item in hand, F drops it" };

    /// <summary>
    /// Creates the object with the given components and parents it without keeping its world
    /// position, then sets its local position; a null parent leaves it at the scene root and a null
    /// tag leaves the default tag.
    /// </summary>
    static GameObject Make(string name, Transform parent, Vector3 localPosition, string tag = null, params Type[] types)
    {
        var g = new GameObject(name, types);
        if (tag != null) g.tag = tag;
        g.transform.SetParent(parent, false);
        g.transform.localPosition = localPosition;
        return g;
    }

    /// <summary>
    /// init runs once AddComponent has returned, so it fills the fields of the live component; with
    /// no init the bare component comes back.
    /// </summary>
    static T Add<T>(GameObject g, Action<T> init = null) where T : Component
    {
        T component = g.AddComponent<T>();
        init?.Invoke(component);
        return component;
    }

    /// <summary>
    /// Each call makes a new Standard-shader material, so templates share a material only where one
    /// variable is reused, as with the potions' health and shield materials.
    /// </summary>
    static Material Blank(string name, Color color) => new Material(Shader.Find("Standard")) { name = name, color = color };

    /// <summary>
    /// Adding RectTransform when the object is created makes it a UI element before the component T
    /// goes on.
    /// </summary>
    static T Ui<T>(string name, Transform parent, string tag = null) where T : Component => Make(name, parent, Vector3.zero, tag, typeof(RectTransform)).AddComponent<T>();

    /// <summary>
    /// Places the element relative to its anchors; for example, the first emote button goes to
    /// (960, 700) with a size of 120 by 120.
    /// </summary>
    static T Ui<T>(string name, Transform parent, Vector2 at, Vector2 size) where T : Component
    {
        T element = Ui<T>(name, parent);
        var rect = (RectTransform)element.transform;
        rect.anchoredPosition = at;
        rect.sizeDelta = size;
        return element;
    }

    /// <summary>
    /// Adapts a parameterless action to an EventTrigger entry and discards the event data that the
    /// trigger passes.
    /// </summary>
    static EventTrigger.Entry Entry(EventTriggerType id, Action call)
    {
        var entry = new EventTrigger.Entry { eventID = id };
        entry.callback.AddListener(_ => call());
        return entry;
    }

    /// <summary>Loads the island scene; with match false it leaves out the generator, the match start and the storm.
    /// Online, roomSeed goes out from the launcher first, as the island's generator reads it from the room.</summary>
    public static IslandScene Load(bool match = true, int? roomSeed = null, string sceneName = SceneName)
    {
        // The layers are named before BuildPrefabs runs, because its NameToLayer("Level Editor")
        // calls need layer 9 to exist.
        LayerMask.DefineLayer(8, "Environment");
        LayerMask.DefineLayer(9, "Level Editor");
        var scene = new IslandScene();
        Engine.BeginLoad();
        // The prefabs and the generator come first: the seed send hands over scene.generator, and
        // BuildHud and BuildMatch read the prefab fields.
        BuildPrefabs(scene);
        Engine.EndLoad();
        // Runs only when a seed is given; the launcher's GameGenerator carries this same generator
        // and the same ViewID as the island's, and is destroyed afterwards.
        if (roomSeed.HasValue) SendSeedFromLauncher(scene.generator, roomSeed.Value);
        SceneManager.LoadScene(sceneName);
        Engine.BeginLoad();
        BuildHud(scene);
        // Without match, gameGenerator, startMatch, loadingScreen and stormCircle stay null.
        if (match) BuildMatch(scene);
        Engine.EndLoad();
        return scene;
    }

    static void BuildPrefabs(IslandScene s)
    {
        // Because the root is inactive, the templates under it are inactive in the hierarchy, so
        // their scripts get no Awake, Update or trigger calls until a copy is placed outside it.
        s.prefabRoot = new GameObject("Prefabs");
        s.prefabRoot.SetActive(false);
        Transform root = s.prefabRoot.transform;

        // Every potion below shares these two materials, always listed health first, then shield.
        Material health = Blank("Health", new Color(0.8f, 0.1f, 0.1f)), shield = Blank("Shield", new Color(0.1f, 0.3f, 0.9f));
        var spells = new Dictionary<string, GameObject>();
        // Each spell template gets a 0.25-radius trigger sphere and a Rigidbody, and is stored by
        // its short name for BuildPlayer.
        foreach (var (name, type) in new[] { ("Orb", typeof(Projectile)), ("Beam", typeof(BeamProjectile)), ("Scatter", typeof(ScatterProjectile)), ("Burst", typeof(BurstProjectile)) })
        {
            GameObject spell = Make(name + " Spell", root, Vector3.zero, "Projectile", typeof(MeshRenderer), type);
            Add<SphereCollider>(spell, c => { c.isTrigger = true; c.radius = 0.25f; });
            Add<Rigidbody>(spell);
            spells[name] = spell;
        }

        // Each row gives type, sub type, rarity and aura count; the object name is built from the
        // enum names, so the last row makes "Super Beam Wand" with three aura children.
        var wands = new[] {
            (WandType.Scatter, WandSubType.Single, Rarity.Common, 1), (WandType.Orb, WandSubType.Charged, Rarity.Normal, 2),
            (WandType.Burst, WandSubType.Single, Rarity.Unique, 2), (WandType.Beam, WandSubType.Auto, Rarity.Super, 3) };
        foreach (var (type, subType, rarity, auras) in wands)
        {
            GameObject wand = Make(rarity + " " + type + " Wand", root, Vector3.zero, "Wand", typeof(MeshRenderer), typeof(PhotonView));
            // The hue is the rarity's enum value divided by 5, so a rarity whose value is 2 gets
            // hue 0.4.
            wand.GetComponent<MeshRenderer>().material = Blank(type + " Wand", Color.HSVToRGB((int)rarity / 5f, 0.6f, 0.8f));
            Add<SphereCollider>(wand, c => { c.isTrigger = true; c.radius = 1.5f; });
            Add<Rigidbody>(wand, r => r.drag = 3);
            // Adds one "Aura"-tagged particle child per aura, each half a unit above the wand.
            for (int i = 0; i < auras; i++) Make("Aura " + (i + 1), wand.transform, new Vector3(0, 0.5f, 0), "Aura", typeof(ParticleSystem));
            Add<WandScript>(wand, w =>
            {
                w.wandPrefab = wand;
                w.wand.type = type; w.wand.subType = subType; w.wand.rarity = rarity;
                w.wand.aura1Color = Color.HSVToRGB(0.1f, 1, 1); w.wand.aura2Color = Color.HSVToRGB(0.5f, 1, 1); w.wand.aura3Color = Color.HSVToRGB(0.8f, 1, 1);
            });
            // OnValidate is run by name on the wand's components only after the fields above are
            // set.
            wand.SendMessage("OnValidate");
            s.wandPrefabs.Add(wand);
            // The wand is registered under its object name, which is the name LootChestScript
            // passes to PhotonNetwork.Instantiate when the master client fills a chest.
            PhotonNetwork.RegisterPrefab(wand.name, wand);
        }

        foreach (var (type, size) in new[] { (PotionType.Health, PotionSize.Mini), (PotionType.Health, PotionSize.Half), (PotionType.Shield, PotionSize.Quarter) })
        {
            // Names read like "Mini Health Potion"; a potion has no renderer of its own, only a
            // Bottle child that holds an Inside renderer.
            GameObject potion = Make(size + " " + type + " Potion", root, Vector3.zero, "Potion", typeof(PhotonView));
            Add<SphereCollider>(potion, c => { c.isTrigger = true; c.radius = 1.5f; });
            Add<Rigidbody>(potion, r => r.drag = 3);
            GameObject bottle = Make("Bottle", potion.transform, Vector3.zero, null, typeof(MeshRenderer));
            GameObject inside = Make("Inside", bottle.transform, Vector3.zero, null, typeof(MeshRenderer));
            Add<PotionScript>(potion, p =>
            {
                p.potionPrefab = potion;
                p.potion.type = type; p.potion.size = size;
                p.potionMats = new List<Material> { health, shield };
                p.potionParts = new List<GameObject> { bottle };
                p.inside = inside.GetComponent<MeshRenderer>();
            });
            potion.SendMessage("OnValidate");
            s.potionPrefabs.Add(potion);
            PhotonNetwork.RegisterPrefab(potion.name, potion);
        }

        GameObject block = s.blockPrefab = Make("Built Block", root, Vector3.zero, null, typeof(BlockHealth));
        // A level-editor part like the chest, so its collider keeps the "Building" tag that spells look for.
        block.layer = LayerMask.NameToLayer("Level Editor");
        // Model holds a Collider child tagged "Building"; the 4-unit box is centred 2 up, so it
        // spans from the block's origin to 4 units above it.
        GameObject blockCollider = Make("Collider", Make("Model", block.transform, Vector3.zero).transform, Vector3.zero, "Building");
        Add<BoxCollider>(blockCollider, c => { c.size = new Vector3(4, 4, 4); c.center = new Vector3(0, 2, 0); });

        GameObject chest = s.chestPrefab = Make("Loot Chest", root, Vector3.zero, "LootChest", typeof(MeshRenderer));
        // A level-editor part, so the generator leaves its tag for the chest RPCs to find it by.
        chest.layer = LayerMask.NameToLayer("Level Editor");
        // This 2-unit trigger is the range within which LootChestScript.OnTriggerStay lets a
        // player open the chest.
        Add<SphereCollider>(chest, c => { c.isTrigger = true; c.radius = 2; });
        Add<LootChestScript>(chest);

        // Builds nine levels, each with the same layout at the spots above, measured from the
        // level's origin.
        for (int i = 0; i < 9; i++)
        {
            GameObject level = Make("Level " + (i + 1), root, Vector3.zero);
            Add<TerrainCollider>(Make("Ground", level.transform, new Vector3(0, -1, 0)), c => c.size = new Vector3(400, 2, 400));
            GameObject tree = Make("Tree", level.transform, TreeSpot, null, typeof(MeshRenderer));
            tree.GetComponent<MeshRenderer>().material = Blank("Tree " + (i + 1), Color.HSVToRGB(i / 9f, 0.8f, 0.9f));
            Add<MeshCollider>(tree, c => c.size = new Vector3(4, 10, 4));
            Add<MaterialDrainValue>(tree);
            Make("Spawn Marker", level.transform, Vector3.zero).layer = LayerMask.NameToLayer("Level Editor");
            // chestIndex is the level number counted from 0, and it is the index the chest RPCs
            // carry.
            UnityEngine.Object.Instantiate(chest, ChestSpot, Quaternion.identity, level.transform).GetComponent<LootChestScript>().chestIndex = i;
            // The modulo cycles through the templates: with four wands, level 5 (i = 4) gets the
            // first wand again; with three potions, level 4 (i = 3) gets the first potion again.
            UnityEngine.Object.Instantiate(s.wandPrefabs[i % s.wandPrefabs.Count], WandSpot, Quaternion.identity, level.transform);
            UnityEngine.Object.Instantiate(s.potionPrefabs[i % s.potionPrefabs.Count], PotionSpot, Quaternion.identity, level.transform);
            // Build.UpdateBlockHealth matches blocks by grid node index, so each level's block
            // answers to its level number i.
            UnityEngine.Object.Instantiate(block, BlockSpot, Quaternion.identity, level.transform).GetComponent<BlockHealth>().gridNode = new GridNode(i, BlockSpot);
            s.levelPrefabs.Add(level);
        }

        // The lists are copied, so later changes to IslandScene's lists don't reach the generator;
        // LootChestScript draws its wands from generator.wands.
        s.generator = new Generator
        {
            levels = new List<GameObject>(s.levelPrefabs), testLevels = new List<GameObject>(), wands = new List<GameObject>(s.wandPrefabs),
            hairStyles = new List<GameObject> { Make("Bob", root, Vector3.zero, null, typeof(MeshRenderer)) },
            hairColors = new List<Material> { Blank("Black Hair", new Color(0.1f, 0.1f, 0.1f)), Blank("Red Hair", new Color(0.7f, 0.2f, 0.1f)) },
            playerTextures = new List<Texture> { new Texture { name = "Skin A" }, new Texture { name = "Skin B" } },
        };
        // Ponytail is a second hair style whose renderer sits on a child object, unlike Bob's,
        // which sits on Bob itself.
        GameObject ponytail = Make("Ponytail", root, Vector3.zero);
        Make("Hair Mesh", ponytail.transform, Vector3.zero, null, typeof(SkinnedMeshRenderer));
        s.generator.hairStyles.Add(ponytail);

        s.llamaPrefab = Make("Llama", root, Vector3.zero, null, typeof(MeshRenderer), typeof(Llama));
        // The player is built last among the templates, because it needs the spell templates
        // collected above.
        s.playerPrefab = BuildPlayer(root, spells);
        PhotonNetwork.RegisterPrefab("player", s.playerPrefab);
    }

    static GameObject BuildPlayer(Transform root, Dictionary<string, GameObject> spells)
    {
        // The player is tagged "Player" and has a PhotonView, and these are what LootChestScript
        // checks before it lets a collider open a chest.
        GameObject player = Make("Player", root, Vector3.zero, "Player", typeof(PhotonView));
        Add<CharacterController>(player);
        Animator anim = Add<Animator>(player);
        // The clips' animation events: the cast frame of LeftClick, the release of a charge, the last sip.
        anim.WireEvent("LeftClick", null, "AnimCast", 0.2f);
        anim.WireEvent("Charged", false, "AnimCast");
        anim.WireEvent("Drink", null, "DrankPotion", 1f);
        Make("Body", player.transform, Vector3.zero, null, typeof(SkinnedMeshRenderer));
        GameObject head = Make("Head", player.transform, new Vector3(0, 0.8f, 0));
        GameObject neck = Make("Neck Pivot", player.transform, new Vector3(0, 0.6f, 0));
        GameObject rightHand = Make("Right Hand", player.transform, new Vector3(0.5f, 0.2f, 0.3f));
        GameObject leftHand = Make("Left Hand", player.transform, new Vector3(-0.5f, 0.2f, 0.3f));
        // The builder wand is hidden by disabling its renderer rather than its object, so the
        // object and its BuildWandRandomizer stay active.
        GameObject builder = Make("Builder Wand", rightHand.transform, Vector3.zero, "Builder Wand", typeof(MeshRenderer));
        builder.GetComponent<MeshRenderer>().material = Blank("Builder", Color.white);
        builder.GetComponent<MeshRenderer>().enabled = false;
        Add<BuildWandRandomizer>(builder);
        GameObject healthPotion = Make("Held Health Potion", leftHand.transform, Vector3.zero);
        GameObject shieldPotion = Make("Held Shield Potion", leftHand.transform, Vector3.zero);
        // Both held potions start inactive.
        healthPotion.SetActive(false);
        shieldPotion.SetActive(false);
        LineRenderer beam = Add<LineRenderer>(Make("Energy Beam", player.transform, Vector3.zero));
        // Magic Spawn sits half a unit ahead of the right hand.
        GameObject magicSpawn = Make("Magic Spawn", rightHand.transform, new Vector3(0, 0, 0.5f));
        Make("Local Only", player.transform, Vector3.zero);
        Add<PlayerBase>(player, p =>
        {
            p.builderWand = builder; p.healthPotion = healthPotion; p.shieldPotion = shieldPotion;
            p.orb = spells["Orb"]; p.beam = spells["Beam"]; p.scatter = spells["Scatter"]; p.burst = spells["Burst"];
            p.rightHand = rightHand.transform; p.leftHand = leftHand.transform; p.neckPivot = neck;
            p.energyBeam = beam; p.magicSpawn = magicSpawn.transform;
            p.manaRegenVal = 0.5f; p.refreshRate = 2;
        });
        Add<PlayerRandomizer>(player, r => r.playerHead = head.transform);
        return player;
    }

    static void BuildHud(IslandScene s)
    {
        // The camera sits 2 units up and 6 behind the pivot; BasicCameraBehaviour turns it only
        // once a target has been set.
        GameObject pivot = Make("Camera Pivot", null, Vector3.zero, "Camera Pivot");
        Make("Main Camera", pivot.transform, new Vector3(0, 2, -6), "MainCamera", typeof(Camera), typeof(BasicCameraBehaviour));
        s.cameraPivot = pivot;

        GameObject gameplay = Ui<RectTransform>("Gameplay Canvas", null).gameObject;
        GameObject spectator = Ui<RectTransform>("Spectator Canvas", null).gameObject;
        GameObject gameOver = Ui<RectTransform>("Game Over Canvas", null).gameObject;
        // Only the gameplay canvas starts shown.
        spectator.SetActive(false);
        gameOver.SetActive(false);
        s.canvases.AddRange(new[] { gameplay, spectator, gameOver });
        Transform hud = gameplay.transform;

        // Each bar's tag is its own name; for example, the "Health Bar" image is tagged "Health
        // Bar".
        foreach (string bar in new[] { "Selection Border", "Health Bar", "Mana Bar", "Energy Bar" }) Ui<Image>(bar, hud, bar);
        s.healthText = Ui<Text>("Health Text", hud, "Health Text");
        s.manaText = Ui<Text>("Mana Text", hud, "Mana Text");
        s.energyText = Ui<Text>("Energy Text", hud, "Energy Text");

        s.itemUI = Ui<ItemUI>("Item UI", hud, "Item UI");
        s.itemUI.prompt = Ui<RectTransform>("Prompt", s.itemUI.transform).gameObject;
        s.itemUI.itemName = Ui<Text>("Item Name", s.itemUI.prompt.transform);
        s.itemUI.itemStats = Ui<Text>("Item Stats", s.itemUI.prompt.transform);
        s.itemUI.rarityBackground = Ui<Image>("Rarity", s.itemUI.prompt.transform);

        s.hitMarker = Ui<HitMarker>("Hit Marker", hud, "HitMarker");
        // The Image goes on the marker's own object and starts disabled; HitMarker.Activate
        // enables it for showTime.
        s.hitMarker.marker = s.hitMarker.gameObject.AddComponent<Image>();
        s.hitMarker.marker.enabled = false;

        s.itemDisplays = Ui<ItemDisplays>("Item Displays", hud);
        // Makes five slots, indexes 0 to 4, which ItemDisplays addresses through activeItemNum;
        // each icon starts hidden and has an Amount text child.
        for (int i = 0; i < 5; i++)
        {
            Image icon = Ui<Image>("Slot " + (i + 1), s.itemDisplays.transform);
            icon.enabled = false;
            s.itemDisplays.slotIcons.Add(icon);
            s.itemDisplays.slotAmounts.Add(Ui<Text>("Amount", icon.transform));
        }

        // The pause menu is a root object of its own, outside the gameplay canvas.
        GameObject pauseMenu = Ui<RectTransform>("Pause Menu", null, "Pause Menu").gameObject;
        s.pauseAndQuit = Add<PauseAndQuit>(pauseMenu);
        s.pausePanel = s.pauseAndQuit.pausePanel = Ui<Image>("Pause Panel", pauseMenu.transform).gameObject;
        s.pausePanel.SetActive(false);

        AnimationWheel wheel = Ui<AnimationWheel>("Emote Wheel", hud);
        s.emoteWheel = Ui<Image>("Wheel", wheel.transform).gameObject;
        s.emoteWheel.SetActive(false);
        // A button per emote with its name as its first child, its click and hover wired to the wheel as in the editor.
        for (int i = 0; i < EmotePoints.Length; i++)
        {
            // The number is copied on each pass so each button's listener keeps its own emote
            // number from 1 to 4; capturing i instead would give every button the loop's final
            // value.
            int emote = i + 1;
            Image button = Ui<Image>("Emote " + emote, s.emoteWheel.transform, EmotePoints[i], new Vector2(120, 120));
            Text emoteName = Ui<Text>("Emote Name", button.transform);
            emoteName.text = EmoteNames[i];
            emoteName.gameObject.SetActive(false);
            wheel.emoteTexts.Add(emoteName.gameObject);
            button.gameObject.AddComponent<Button>().onClick.AddListener(() => wheel.ActivateEmote(emote));
            EventTrigger trigger = button.gameObject.AddComponent<EventTrigger>();
            trigger.triggers.Add(Entry(EventTriggerType.PointerEnter, () => wheel.DisplayName(button.transform)));
            trigger.triggers.Add(Entry(EventTriggerType.PointerExit, () => wheel.HideName(button.transform)));
        }

        // The chat window, with a button for each channel it lists.
        s.chat = Ui<ChatGui>("Chat", hud);
        s.chat.CurrentChannelText = Ui<Text>("Current Channel", s.chat.transform);
        // Each channel gets a 100 by 40 selector with a Label child before SetChannel is called on
        // it.
        foreach (var (channel, at) in ChannelButtons)
        {
            ChannelSelector selector = Ui<ChannelSelector>(channel + " Channel", s.chat.transform, at, new Vector2(100, 40));
            Ui<Text>("Label", selector.transform);
            selector.SetChannel(channel);
        }
        // The buttons and event triggers above receive pointer events only through an EventSystem.
        Make("EventSystem", null, Vector3.zero, null, typeof(EventSystem));

        s.stormText = Ui<TMP_Text>("Storm Timer", hud);
        s.remainingText = Ui<TMP_Text>("Players Remaining", hud);
        s.defeatedText = Ui<TMP_Text>("Defeated", hud);
        s.resultText = Ui<TMP_Text>("Result", gameOver.transform);
        s.debugText = Ui<Text>("Photon Debugger", hud);
        Add<PhotonDebugger>(s.debugText.gameObject, d => d.debugText = s.debugText);

        GameObject manager = Make("Game Manager", null, Vector3.zero, "Game Manager");
        s.gameManager = manager;
        // CanvasHandler is added first, because RoundOverDisplay's init looks it up with
        // GetComponent.
        Add<CanvasHandler>(manager, c => c.canvases = s.canvases);
        Add<RoundOverDisplay>(manager, r => { r.canvasHandler = manager.GetComponent<CanvasHandler>(); r.resultText = s.resultText; });
        Add<SpectatorController>(manager);
        Add<CircleTimeDisplay>(manager, c =>
        {
            c.circleTimerGameplayText = s.stormText;
            // Spectator copies are made under the spectator canvas, so the storm timer, remaining
            // count and defeated count can show on either canvas.
            c.circleTimerSpectatorText = Ui<TMP_Text>("Storm Timer", spectator.transform);
            c.backgroundColor = Ui<Image>("Storm Background", hud);
            c.waitingColor = new Color(0.2f, 0.6f, 0.2f);
            c.activeColor = new Color(0.7f, 0.1f, 0.6f);
        });
        Add<PlayersRemainingDisplay>(manager, p => { p.playersRemainingGameplayText = s.remainingText; p.playersRemainingSpectatorText = Ui<TMP_Text>("Players Remaining", spectator.transform); });
        Add<DefeatedCounterDisplay>(manager, d => { d.defeatedGameplayText = s.defeatedText; d.defeatedSpectatorText = Ui<TMP_Text>("Defeated", spectator.transform); });
        Add<GameLogicManager>(manager);

        // The map camera sits high above the island, slightly off the origin.
        GameObject mapCam = Make("Map Cam", null, new Vector3(-10, 300, -10), "Map Cam");
        s.map = Add<MapScript>(mapCam, m =>
        {
            m.mapDisplay = Ui<Image>("Map", hud).gameObject;
            m.mapDisplay.SetActive(false);
            m.pin = Ui<RectTransform>("Pin", m.mapDisplay.transform);
            m.pin.gameObject.SetActive(false);
        });

        GameObject buildManager = Make("Build Manager", null, Vector3.zero, "Build Manager", typeof(PhotonView), typeof(Build));
        // The fixed ViewID lets Build's block-health RPCs reach the same object on every client.
        buildManager.GetComponent<PhotonView>().ViewID = 3;
    }

    static void BuildMatch(IslandScene s)
    {
        // This object holds a GameGenerator and a GridHandler under ViewID 1; the chest RPCs in
        // LootChestScript go through this view.
        GameObject generatorObject = Make("Game Generator", null, Vector3.zero, null, typeof(PhotonView), typeof(GridHandler));
        generatorObject.GetComponent<PhotonView>().ViewID = 1;
        s.gameGenerator = Add<GameGenerator>(generatorObject, g =>
        {
            g.generator = s.generator;
            g.potions = new List<GameObject>(s.potionPrefabs);
            g.gridHandler = generatorObject.GetComponent<GridHandler>();
        });

        // The loading image also gets a SpriteRenderer with a single sprite and the animation
        // script.
        s.loadingScreen = Ui<Image>("Loading Screen", null).gameObject;
        Add<SpriteRenderer>(s.loadingScreen, r => r.sprite = new Sprite { name = "Loading 1" });
        Add<LoadingScreenAnimation>(s.loadingScreen);
        // StartMatch gets the player and llama templates, the loading screen and the GameGenerator
        // built just above.
        s.startMatch = Add<StartMatch>(Make("Start Match", null, Vector3.zero), m =>
        {
            m.playerPrefab = s.playerPrefab;
            m.llamaPrefab = s.llamaPrefab;
            m.StaticLoadingScreen = s.loadingScreen;
            m.generator = s.gameGenerator;
        });

        GameObject circle = Make("Storm Circle", null, Vector3.zero);
        s.stormCircle = circle.transform;
        // Wider than the island (over 1200), so the first safe zone lies near its centre.
        circle.transform.localScale = new Vector3(1800, 100, 1800);
        // The safe zone is a child of the circle, so the circle's 1800 by 100 by 1800 scale
        // applies to it.
        GameObject safeZone = Make("Safe Zone", circle.transform, Vector3.zero, null, typeof(PhotonView));
        safeZone.GetComponent<PhotonView>().ViewID = 2;
        Add<MeshCollider>(safeZone, c => { c.isTrigger = true; c.size = new Vector3(1, 10, 1); });
        Add<CircleScript>(safeZone, c =>
        {
            // Gives one entry per storm phase, longest first.
            c.stormTimes = new List<int> { 60, 45, 30, 20, 15 };
            c.smog = Make("Smog", null, Vector3.zero);
            c.generator = s.gameGenerator;
        });
    }

    /// <summary>
    /// The "TutorialIsland" scene: the island's HUD on a plain ground, the tutorial with its panels and
    /// prompts (hidden at first), a trigger zone for each prompt along the way, and the player at the start.
    /// </summary>
    public static IslandScene LoadTutorial()
    {
        // Reuses Load with match set to false and the tutorial's scene name, so no GameGenerator,
        // StartMatch or storm exists here.
        IslandScene s = Load(false, null, "TutorialIsland");
        Engine.BeginLoad();
        Add<TerrainCollider>(Make("Ground", null, new Vector3(0, -1, 30)), c => c.size = new Vector3(40, 2, 100));
        // The tutorial is placed on canvases[0], the gameplay canvas.
        s.tutorial = Ui<TutorialIsland>("Tutorial", s.canvases[0].transform);
        s.tutorial.barsUI = Ui<Image>("Bars Panel", s.tutorial.transform).gameObject;
        s.tutorial.mapUI = Ui<Image>("Map Panel", s.tutorial.transform).gameObject;
        s.tutorial.inventoryUI = Ui<Image>("Inventory Panel", s.tutorial.transform).gameObject;
        for (int i = 0; i < TutorialPrompts.Length; i++)
        {
            Text prompt = Ui<Text>("Prompt " + i, s.tutorial.transform);
            prompt.text = TutorialPrompts[i];
            s.tutorial.prompts.Add(prompt.gameObject);
            // Zone i is a 6 by 4 by 4 trigger whose PopUpPrompt gets tootNum i; prompt 4, for
            // example, sits at z 40.
            Add<BoxCollider>(Make("Prompt Zone " + i, null, new Vector3(0, 1, 8 * (i + 1)), null, typeof(PopUpPrompt)), c => { c.isTrigger = true; c.size = new Vector3(6, 4, 4); })
                .GetComponent<PopUpPrompt>().tootNum = i;
        }
        // ActivateText is called only once all the prompts are in its list.
        s.tutorial.ActivateText(-1);
        Engine.EndLoad();
        // The player is a plain local Instantiate one unit up, made after EndLoad, and is not a
        // Photon spawn.
        UnityEngine.Object.Instantiate(s.playerPrefab, new Vector3(0, 1, 0), Quaternion.identity);
        return s;
    }

    /// <summary>The launcher's part (its scene is not here): the master client sends the room's seed.</summary>
    static void SendSeedFromLauncher(Generator generator, int seed)
    {
        // The launcher scene is loaded first, so the scene that Load loads afterwards replaces it.
        SceneManager.LoadScene("Launcher");
        Engine.BeginLoad();
        GameObject launcher = Make("Launcher", null, Vector3.zero, null, typeof(PhotonView), typeof(GridHandler));
        // This uses the same ViewID as the island's Game Generator in BuildMatch, so the seed RPC
        // is addressed to that view.
        launcher.GetComponent<PhotonView>().ViewID = 1;
        GameGenerator gameGenerator = Add<GameGenerator>(launcher, g => { g.generator = generator; g.gridHandler = launcher.GetComponent<GridHandler>(); });
        Engine.EndLoad();
        gameGenerator.SendRandomSeed(seed);
        UnityEngine.Object.DestroyImmediate(launcher);
    }
}
