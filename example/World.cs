using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Builds the scene in code, as the editor's scene file would: the ground, a wall, the player, the
/// camera, the GameController with its canvas and inspector values, and one of each zone. Art is
/// blank. The builder is registered for the scene's name, so the ending's reload rebuilds it.
/// </summary>
public static class World
{
    public const string SceneName = "World";

    public static GameObject player, gameController, canvas, dialogBox, ambient, roof, rock, npc;
    public static GameControl gameControl;
    public static PlayerControl playerControl;

    public static void Register() => Host.scenes[SceneName] = Build;

    /// Teleport point i; 11 is high in the storm.
    public static Vector3 TeleportPoint(int i) => new Vector3(10 * i - 60, i == 11 ? 600 : 1, -100);

    static GameObject Make(string name, Transform parent = null, Vector3 position = default, bool active = true)
    {
        var g = new GameObject(name);
        g.transform.parent = parent;
        g.transform.localPosition = position;
        g.SetActive(active);
        return g;
    }

    static T With<T>(this GameObject g) where T : Component, new() => g.AddComponent<T>();

    static BoxCollider Box(GameObject g, Vector3 size, bool trigger)
    {
        var box = g.With<BoxCollider>();
        box.size = size;
        box.isTrigger = trigger;
        return box;
    }

    static Image Panel(string name, Transform parent, float alpha, bool active)
    {
        var image = Make(name, parent, default, active).With<Image>();
        image.color = new Color(0, 0, 0, alpha);
        return image;
    }

    static GameObject Astrolabe(string name, Transform parent, Vector3 position)
    {
        var root = Make(name, parent, position);
        var rings = Make("Rings", Make("Frame", root.transform).transform);
        rings.With<ConstantRotate>().enabled = false;
        for (int i = 0; i < 8; i++) Make("Ring" + i, rings.transform, default, false).With<ConstantRotate>().enabled = false;
        return root;
    }

    static void Build()
    {
        var ground = Make("Ground", null, new Vector3(0, -5, 0));
        Box(ground, new Vector3(400, 10, 400), false);
        Box(Make("Wall", null, new Vector3(21, 3, 0)), new Vector3(2, 6, 20), false);

        // The GameController: four menu cameras, then the canvas at child 4.
        gameController = Make("GameController");
        var menuCameras = new GameObject[4];
        for (int i = 0; i < 4; i++)
        {
            menuCameras[i] = Make("MenuCamera" + i, gameController.transform, new Vector3(120 * i - 60, 10, -100), false);
            menuCameras[i].With<Camera>();
        }
        canvas = Make("Canvas", gameController.transform);
        Image fade = Panel("Fade", canvas.transform, 1, true);
        var startupMenu = Make("StartupMenu", canvas.transform, default, false);
        var continueMenu = Make("ContinueMenu", startupMenu.transform, default, false);
        var newMenu = Make("NewMenu", startupMenu.transform, default, false);
        var pauseMenu = Make("PauseMenu", canvas.transform, default, false);
        var rebindMenu = Make("RebindMenu", pauseMenu.transform, default, false);
        dialogBox = Panel("DialogBox", canvas.transform, 0, true).gameObject;
        Make("Text", dialogBox.transform).With<Text>();
        var telescopeOverlay = Make("TelescopeOverlay", canvas.transform, default, false);
        var staminaFrame = Make("StaminaFrame", canvas.transform);
        var staminaBar = new GameObject("StaminaBar", typeof(RectTransform));
        staminaBar.transform.parent = staminaFrame.transform;

        // The player: model child 0 with the animator on its child 0, and its parts under that.
        player = Make("Player", null, TeleportPoint(11));
        player.tag = "Player";
        player.With<Rigidbody>();
        Box(player, new Vector3(1, 2, 1), false);
        var model = Make("Model", player.transform);
        var armature = Make("Armature", model.transform);
        armature.With<Animator>();
        foreach (string part in new[] { "Body", "Head", "Cloak", "Wings" })
            Make(part, armature.transform).With<SkinnedMeshRenderer>();
        var belt = Make("Belt", armature.transform);
        var hand = Make("Hand", armature.transform, new Vector3(0.4f, 0.2f, 0.3f));
        var lantern = Make("Lantern", belt.transform);
        lantern.With<MeshRenderer>();
        var lanternLight = Make("LanternLight", lantern.transform).With<Light>();
        lanternLight.range = 0;
        Make("Glow", lanternLight.transform, default, false);
        var glideParticles = new GameObject[3];
        for (int i = 0; i < 3; i++)
        {
            glideParticles[i] = Make("GlideTrail" + i, armature.transform, default, false);
            glideParticles[i].With<Renderer>().materials = new[] { new Material("Trail"), new Material("TrailTint") };
        }
        var astrolabeBone = Make("AstrolabeBone", armature.transform, new Vector3(0, 0.5f, 0.4f));
        var attunements = Enumerable.Range(0, 8).Select(i => Make("Attunement" + i, astrolabeBone.transform, default, false)).ToArray();
        var equippedAstrolabe = Make("EquippedAstrolabe", armature.transform, default, false);
        var cameraTarget = Make("CameraTarget", player.transform, new Vector3(0, 0.5f, 0));

        var mainCamera = Make("Main Camera", null, new Vector3(0, 4, -10));
        mainCamera.tag = "MainCamera";
        mainCamera.With<Camera>();

        AudioClip[] ambientClips = new[] { "Wind", "DiveWind", "Cave", "Library", "House", "Market", "Hall", "Shrine" }
            .Select(n => new AudioClip(n)).ToArray();
        ambient = Make("Ambient");
        var ambientSource = ambient.With<AudioSource>();
        ambientSource.clip = ambientClips[0];
        ambientSource.volume = 0;
        var music = Make("Music");
        music.With<AudioSource>();

        playerControl = player.With<PlayerControl>();
        playerControl.cameraTarget = cameraTarget;
        playerControl.camDistanceMin = 2;
        playerControl.playerModel = model;
        playerControl.telescopeOverlay = telescopeOverlay;
        playerControl.glideParticles = glideParticles;
        playerControl.staminaBar = (RectTransform)staminaBar.transform;
        playerControl.lanternObject = lantern;
        playerControl.lanternBelt = belt;
        playerControl.lanternHand = hand;
        playerControl.astrolabeBone = astrolabeBone;
        playerControl.ambientAudioObject = ambient;
        playerControl.ambientClips = ambientClips;
        playerControl.musicClips = new[] { new AudioClip("Theme") };
        playerControl.musicClipObject = music;
        playerControl.flapSound = new AudioClip("Flap");

        // The world that GameControl moves and lights.
        var slabs = Enumerable.Range(0, 7).Select(i => Make("Slab" + i, null, new Vector3(30 * i - 90, 0.5f, 150))).ToArray();
        foreach (GameObject slab in slabs) Make("SlabGlow", slab.transform, default, false);
        var endTemple = Make("EndTemple", null, new Vector3(0, 0, 1565));
        Make("TempleGate", endTemple.transform, default, false);
        var geckos = Enumerable.Range(0, 5).Select(i => Make("Gecko" + i, null, new Vector3(5 * i, 0.2f, 20), i == 0)).ToArray();
        var sun = Make("Sun").With<Light>();
        var moon = Make("Moon").With<Light>();
        var introMusic = Make("IntroMusic", null, default, false);
        introMusic.With<AudioSource>().clip = new AudioClip("Intro");
        var menuMusic = Make("MenuMusic");
        menuMusic.With<AudioSource>().clip = new AudioClip("Menu");
        var leaves = new Material("GlowingLeaves");
        leaves.SetColor("_EmissionColor", new Color(0.2f, 0.9f, 0.4f));
        var windows = new Material("GlowingWindows");
        windows.SetColor("_EmissionColor", new Color(1, 0.8f, 0.3f));

        var city = Make("FloatingCity", null, new Vector3(0, 300, 500));
        var save = gameController.With<SaveControl>();
        save.floatingcityPosition = city.transform.position;
        save.slabList = slabs;
        gameController.With<FPSCounter>();
        gameControl = gameController.With<GameControl>();
        gameControl.teleportNames = Enumerable.Range(0, 13).Select(i => "Point" + i).ToArray();
        gameControl.teleportPositions = Enumerable.Range(0, 13).Select(TeleportPoint).ToArray();
        gameControl.teleportUnlocks = new bool[13];
        gameControl.astrolabeAttunements = attunements;
        gameControl.tpIndoors = Enumerable.Range(0, 13).Select(i => i == 1 || i == 2 || i == 5 || i == 7 || i == 8).ToArray();
        gameControl.player = player;
        gameControl.fadeObject = fade.gameObject;
        gameControl.floatingCity = city;
        gameControl.stormObject = Make("Storm", null, new Vector3(0, 600, -100));
        gameControl.endTemple = endTemple;
        gameControl.pauseMenu = pauseMenu;
        gameControl.rebindMenu = rebindMenu;
        gameControl.slabFont = new Font("SlabFont");
        gameControl.dialogFont = new Font("DialogFont");
        gameControl.geckoList = geckos;
        gameControl.daySpeed = 0.001f;
        gameControl.nightSpeed = 0.002f;
        gameControl.zenithColor = new Color(0.3f, 0.5f, 0.9f);
        gameControl.ambientGradient = new Gradient();
        gameControl.sunGradient = new Gradient();
        gameControl.horizonGradient = new Gradient();
        gameControl.sunObject = sun.gameObject;
        gameControl.moonObject = moon.gameObject;
        gameControl.skyboxNight = new Material("SkyboxNight");
        gameControl.skyboxDay = new Material("SkyboxDay");
        gameControl.glowingLeaves = leaves;
        gameControl.glowingWindows = windows;
        gameControl.menuCameras = menuCameras;
        gameControl.startupMenu = startupMenu;
        gameControl.introMusic = introMusic;
        gameControl.menuMusic = menuMusic;
        gameControl.continueMenu = continueMenu;
        gameControl.newMenu = newMenu;

        // An NPC whose zone has unique and repeated phrases and a walk.
        npc = Make("Villager", null, new Vector3(0, 1, 30));
        npc.With<NPCControl>();
        var talk = Make("TalkZone", npc.transform);
        Box(talk, new Vector3(6, 4, 6), true);
        var villager = talk.With<Dialog>();
        villager.uniquePhrases = new[] { "Hello, traveller.", "The storm took the bridge." };
        villager.repeatedPhrases = new[] { "Safe travels." };
        villager.movementCommands = new[] { new Vector3(0, 40, 0.5f), new Vector3(6, 40, 0) };

        // A teleport stone for point 3, which the slab below unlocks.
        var stone = Make("Waystone", null, new Vector3(20, 1, 60));
        Box(stone, new Vector3(4, 4, 4), true);
        var waystone = stone.With<Dialog>();
        waystone.interactOnly = true;
        waystone.teleportIndex = 3;
        waystone.uniquePhrases = new[] { "The stone is silent." };
        waystone.repeatedPhrases = new[] { "The stone hums. [Interact to travel]" };
        waystone.movementCommands = new Vector3[0];

        // A house: the doorway faces into the interior (-x), the roof fades while the player is inside.
        var door = Make("Doorway", null, new Vector3(-40, 1, 0));
        door.transform.rotation = Quaternion.Euler(0, -90, 0);
        Box(door, new Vector3(1, 3, 4), true);
        var indoors = door.With<IndoorsTrigger>();
        indoors.gameController = gameController;
        indoors.indoorSound = 4;
        roof = Make("Roof", null, new Vector3(-46, 1, 0));
        Box(roof, new Vector3(8, 4, 8), true);
        roof.With<MeshRenderer>().material = new Material("Roof") { color = new Color(0.6f, 0.4f, 0.3f, 1) };
        roof.With<FadeOutCollision>();

        var reset = Make("ResetVolume", null, new Vector3(0, -40, 0));
        Box(reset, new Vector3(1000, 1000, 1000), true).center = new Vector3(0, 500, 0);
        reset.With<ResetPlayerPosition>().gameController = gameController;

        // Four cutscenes; the pickup of scene 1 lies under its trigger, 2 and 3 copy a display one.
        var display = Astrolabe("AstrolabeDisplay", null, new Vector3(0, 50, 200));
        for (int i = 0; i < 4; i++)
        {
            var trigger = Make("Cutscene" + i, null, new Vector3(20 * i - 30, 1, 80));
            Box(trigger, new Vector3(4, 4, 4), true);
            var scene = trigger.With<PlayerCutscene>();
            scene.cutsceneIndex = i;
            scene.playerPath = new[] { new Vector3(20 * i - 30, 84, 0.5f), new Vector3(20 * i - 28, 86, 0) };
            scene.astrolabeBone = astrolabeBone;
            scene.astrolabeObjects = new[] { equippedAstrolabe };
            scene.dialogBox = dialogBox;
            scene.astrolabePickup = i == 1 ? Astrolabe("AstrolabePickup", trigger.transform, new Vector3(0, 1, 6)) : display;
            if (i == 3) Make("EndingLight", trigger.transform, default, false);
        }

        rock = Make("Rock", null, new Vector3(8, 3, 10));
        var rotate = rock.With<RandomRotateInEditor>();
        rotate.placeOnFloor = true;
        rotate.placeOffset = 0.5f;

        // The attunement slab for point 3, under its slab.
        AttunementZone("AttunementZone", slabs[3].transform, new Vector3(0, 0.5f, -3), "An old slab of the Order. [Dive to attune]");
    }

    /// A slab's zone that unlocks teleport point 3 when the player dives in it.
    public static void AttunementZone(string name, Transform parent, Vector3 position, string phrase)
    {
        var zone = Make(name, parent, position);
        Box(zone, new Vector3(4, 4, 4), true);
        zone.With<DialogActivate>();
        var attune = zone.With<DialogBackup>();
        attune.interactOnly = true;
        attune.attunementSlab = true;
        attune.teleportIndex = 3;
        attune.uniquePhrases = new[] { phrase };
        attune.repeatedPhrases = new string[0];
        attune.movementCommands = new Vector3[0];
    }
}
