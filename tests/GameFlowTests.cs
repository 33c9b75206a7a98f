/*
 * Drives the whole game through typed lines to check its flow from launch to play: the start menu
 * and its cameras, a new game's storm flight, continuing and quitting, astrolabe and teleport
 * travel, pausing, and the day cycle. Most tests seed a save with LaunchFromSave or Continue, then
 * type button names, axis values and bare durations, and read the results off GameControl,
 * PlayerControl and SaveControl. A bare number advances the game by that many seconds and an empty
 * line by one frame, so each assertion holds at the moment the preceding line leaves the game.
 */
using UnityEngine;
using Xunit;

public class GameFlowTests : SceneTest
{
    [Fact]
    public void J1_StartMenuFollowsTheSaveAndStartFadesIntoPlay()
    {
        World.Register();
        // Loads the scene directly rather than through Launch, so the first frames with no save at
        // all can be checked: the fade is half way at 0.1 s and gone at 0.2 s, with the new-game
        // menu and the first menu camera showing.
        Host.Load(World.SceneName);
        Type("0.1");
        Assert.InRange(Fade, 0.4f, 0.6f);
        Assert.False(Game.startupMenu.activeSelf);
        Type("0.2");
        Assert.Equal(0, Fade);
        Assert.True(Game.newMenu.activeSelf);
        Assert.False(Game.continueMenu.activeSelf);
        Assert.True(Game.menuCameras[0].activeSelf);

        // A continued save switches the menu to its continue form and puts the near camera, index
        // 1, in place of camera 0.
        LaunchFromSave(World.TeleportPoint(12));
        Assert.True(Game.startupMenu.activeSelf);
        Assert.True(Game.continueMenu.activeSelf);
        Assert.False(Game.newMenu.activeSelf);
        Assert.True(Game.menuCameras[1].activeSelf);
        Assert.False(Game.menuCameras[0].activeSelf);
        Assert.True(Game.menuMusic.GetComponent<AudioSource>().isPlaying);
        // Quit belongs to the pause menu, so the start menu answers with an error text and the
        // saved position stays as written.
        Assert.Equal("not on screen: Quit", Type("click Quit"));
        Assert.Equal(World.TeleportPoint(12), Save.playerPosition);

        Type("click Start");
        Assert.False(Game.startupMenu.activeSelf);
        // After Start the fade reaches half at 1 s and clears by 5 s in total, leaving the player
        // on the saved point with input on and the menu camera off.
        Type("1");
        Assert.InRange(Fade, 0.4f, 0.6f);
        Type("4");
        Assert.Equal(0, Fade);
        Assert.Equal(World.TeleportPoint(12), Player.transform.position);
        Assert.True(Player.inputAble);
        Assert.False(Game.menuCameras[1].activeSelf);
    }

    [Fact]
    public void J1_AfterTheEndingTheLastCameraReplacesTheNearOne()
    {
        // The camera index follows progress: no save gives 0, a continued save gives 1, and a
        // completed cutscene 3 or all seven slabs unlocked give 3.
        LaunchFromSave(World.TeleportPoint(12), s => s.cutsceneCompleted[3] = true);
        Assert.True(Game.menuCameras[3].activeSelf);
        Assert.False(Game.menuCameras[1].activeSelf);
    }

    [Fact]
    public void J1_AllSlabsBeforeTheEndingShowTheLastCamera()
    {
        LaunchFromSave(World.TeleportPoint(0), s => s.slabUnlocks = new[] { true, true, true, true, true, true, true });
        Assert.True(Game.menuCameras[3].activeSelf);
        Assert.False(Game.menuCameras[0].activeSelf);
        // With every slab unlocked, the end temple's first child shows even before the ending has
        // been played.
        Assert.True(Game.endTemple.transform.GetChild(0).gameObject.activeSelf);
    }

    [Fact]
    public void J2_NewGameFliesThroughTheStormAndWakesAtPointSeven()
    {
        Launch();
        Type("click Start");
        // Two and a half seconds into a new game the storm runs with time slowed to 0.65, and the
        // player glides above 500 with no input.
        Type("2.5");
        Assert.True(Game.stormObject.activeSelf);
        Assert.Equal(0.65f, Time.timeScale);
        Assert.True(Player.isGliding);
        Assert.False(Player.inputAble);
        Assert.True(Game.introMusic.GetComponent<AudioSource>().isPlaying);
        Assert.True(Player.transform.position.y > 500);

        // Each typed "1" advances a second, so the flight may take up to 40 s before control
        // returns at teleport point 7, indoors and at normal speed, with the storm object
        // destroyed and the save marked as continued.
        Walk("1", () => Player.inputAble, 40);
        Assert.Equal(World.TeleportPoint(7), Player.transform.position);
        Assert.True(Player.currentAnimState.IsName("Grounded_Tree"));
        Assert.Equal(1f, Time.timeScale);
        Assert.True(Game.stormObject == null);
        Assert.True(Save.gameContinue);
        Assert.True(Game.isIndoors);
        Assert.Equal(0, Fade);
    }

    [Fact]
    public void J3_ContinueRestoresTheSavedWorld()
    {
        var at = new Vector3(-5, 1, -20);
        // The edit runs on SaveControl before the save is written, so each field set here must
        // come back through the continue path.
        Continue(at, s =>
        {
            s.isIndoors = true;
            s.currentAmbient = 3;
            s.timeOfDay = 0.5f;
            s.slabUnlocks[0] = s.slabUnlocks[1] = true;
            s.geckoLocation = 2;
        });
        Assert.Equal(at, Player.transform.position);
        Assert.True(Game.isIndoors);
        Assert.Equal(3, Player.currentAmbient);
        // Time keeps running through the start fade, so the restored 0.5 only has to match within
        // a hundredth.
        Assert.InRange(Game.timeOfDay, 0.5f, 0.51f);
        // With slabs 0 and 1 unlocked, teleport 1 opens and attunement 1 lights but attunement 2
        // does not, and slab 0's first child marks it as attuned.
        Assert.True(Game.teleportUnlocks[1]);
        Assert.True(Game.astrolabeAttunements[1].activeSelf);
        Assert.False(Game.astrolabeAttunements[2].activeSelf);
        Assert.True(Save.slabList[0].transform.GetChild(0).gameObject.activeSelf);
        Assert.Equal(1565 - 400, Game.endTemple.transform.localPosition.z);
        // Gecko location 2 removes the gecko at index 1 and keeps the one at index 2 shown.
        Assert.True(Game.geckoList[1] == null);
        Assert.True(Game.geckoList[2].activeSelf);
        Assert.True(Game.stormObject == null);
    }

    [Fact]
    public void J4_QuitWhileGroundedKeepsTheSpotForTheNextLaunch()
    {
        // Walks for a second and settles for half a second so the player is grounded when quitting
        // from the pause menu; the next launch offers Continue and puts the player back on that
        // exact spot.
        Continue(new Vector3(0, 1, 0));
        Type("Vertical=1 1");
        Type("0.5");
        Vector3 spot = Player.transform.position;
        Type("Pause");
        Type("click Quit");

        Launch();
        Assert.True(Game.continueMenu.activeSelf);
        Type("click Start");
        Type("5");
        Assert.Equal(spot, Player.transform.position);
    }

    [Fact]
    public void J4_QuitInTheAirSavesTheTeleportPoint()
    {
        Continue(new Vector3(0, 1, 0));
        // Placed 20 units up with no frame to land, the player is airborne at quit, so the save
        // holds the current teleport point instead of the position.
        Player.transform.position = new Vector3(0, 20, 0);
        Type("Pause");
        Assert.False(Player.isGrounded);
        Type("click Quit");
        Assert.Equal(World.TeleportPoint(Game.teleportIndex), Save.playerPosition);
    }

    [Fact]
    public void J5_AstrolabeGoesToTheShrineThenItsPointThenTheStartMenu()
    {
        Continue(new Vector3(0, 1, 0));
        Type("Pause");
        // While cutscene 2 is incomplete the astrolabe picks point 8, sets outdoors and ambient 0,
        // and writes that point to the save at once.
        Type("click Astrolabe");
        Assert.Equal(8, Game.teleportIndex);
        Assert.False(Game.isIndoors);
        Assert.Equal(0, Player.currentAmbient);
        Assert.Equal(World.TeleportPoint(8), Save.playerPosition);
        // A second teleport requested while the first is pending leaves index 8 and outdoors
        // untouched.
        Game.Teleport(5);
        Assert.Equal(8, Game.teleportIndex);
        Assert.False(Game.isIndoors);
        Type("5");
        Assert.Equal(World.TeleportPoint(8), Player.transform.position);

        // Once cutscene 2 is done the astrolabe goes to point 9; once cutscene 3 is done it
        // reloads into the start menu instead, destroying the old player object and showing camera
        // 3.
        Save.cutsceneCompleted[2] = true;
        Type("Pause");
        Type("click Astrolabe");
        Type("5");
        Assert.Equal(World.TeleportPoint(9), Player.transform.position);

        Save.cutsceneCompleted[3] = true;
        Type("Pause");
        Type("click Astrolabe");
        GameObject before = World.player;
        Type("2.5");
        Assert.True(before == null);
        Assert.True(Game.startupMenu.activeSelf);
        Assert.True(Game.menuCameras[3].activeSelf);
    }

    [Fact]
    public void J5_TeleportSetsIndoorsAndAmbientByIndex()
    {
        Continue(new Vector3(0, 1, 0));
        // Teleport point 5 is indoors with ambient 2, and both values reach the save when the
        // player arrives.
        Game.Teleport(5);
        Assert.True(Game.isIndoors);
        Assert.Equal(2, Player.currentAmbient);
        Type("5");
        Assert.Equal(World.TeleportPoint(5), Player.transform.position);
        Assert.True(Save.isIndoors);
        Assert.Equal(2, Save.currentAmbient);
    }

    [Fact]
    public void J6_PauseStopsInputAndResumes()
    {
        Launch();
        // With no continued save there is no play under way, so Pause leaves the pause menu
        // hidden.
        Type("Pause");
        Assert.False(Game.pauseMenu.activeSelf);

        Continue(new Vector3(0, 1, 0));
        // Bad lines return an error text instead of acting, whether a button is not on screen or
        // an axis value is not a number, and neither touches the fade.
        Assert.Equal("not on screen: Astrolabe", Type("click Astrolabe"));
        Assert.Equal("not a number: Vertical=abc", Type("Vertical=abc 1"));
        Assert.Equal(0, Fade);
        Type("Pause");
        Assert.True(Game.pauseMenu.activeSelf);
        Assert.False(Player.inputAble);
        Vector3 at = Player.transform.position;
        // While the game is paused, a second of walking input leaves the player where it was.
        Type("Vertical=1 1");
        Assert.Equal(at, Player.transform.position);
        Type("Pause");
        Assert.False(Game.pauseMenu.activeSelf);
        Assert.True(Player.inputAble);

        Type("Pause");
        // Pause on the controls screen brings the pause menu back, and after the controls round
        // trip Resume still closes it and returns input.
        Type("click Controls");
        Type("Pause");
        Assert.True(Game.pauseMenu.activeSelf);
        Type("click Controls");
        Type("click Resume");
        Assert.False(Game.pauseMenu.activeSelf);
        Assert.True(Player.inputAble);
    }

    [Fact]
    public void J7_TheDayTurnsTheSunAndLightsTheNight()
    {
        Continue(new Vector3(0, 1, 0));
        Light sun = Game.sunObject.GetComponent<Light>(), moon = Game.moonObject.GetComponent<Light>();

        // Each time of day is set directly and applied by a one-frame empty line: at 0.5 the sun
        // tilts about 90 degrees and takes its colour from the sun gradient, the moon is off, the
        // leaves don't glow and the day skybox is set.
        Game.timeOfDay = 0.5f;
        Type("");
        Assert.Equal(Game.sunGradient.Evaluate(0.5f), sun.color);
        Assert.Equal(0, moon.intensity);
        Assert.InRange(Game.sunObject.transform.localRotation.eulerAngles.x, 89f, 91f);
        Assert.Equal(Color.black, Game.glowingLeaves.GetColor("_EmissionColor"));
        Assert.Same(Game.skyboxDay, RenderSettings.skybox);

        Game.timeOfDay = 0.75f;
        Type("");
        // Moon intensity climbs from 0 at 0.5 to about 0.3 at 0.75 and to 0.6 by 1.3, where the
        // night skybox and the green leaf glow take over.
        Assert.InRange(moon.intensity, 0.29f, 0.31f);

        Game.timeOfDay = 1.3f;
        Type("");
        Assert.Same(Game.skyboxNight, RenderSettings.skybox);
        Assert.Equal(new Color(0.2f, 0.9f, 0.4f), Game.glowingLeaves.GetColor("_EmissionColor"));
        Assert.Equal(0.6f, moon.intensity);

        // At 1.6 the clock resets to about 0 rather than keeping the fraction, which would give
        // 0.6.
        Game.timeOfDay = 1.6f;
        Type("");
        Assert.InRange(Game.timeOfDay, 0, 0.01f);

        // Outdoors, ten seconds move the ambient light's red channel toward the ambient gradient's
        // value for the current time, and the fog colour matches the ambient light.
        Game.isIndoors = false;
        Color before = RenderSettings.ambientLight;
        Type("10");
        Color target = Game.ambientGradient.Evaluate(Game.timeOfDay);
        Assert.True(Mathf.Abs(RenderSettings.ambientLight.r - target.r) < Mathf.Abs(before.r - target.r));
        Assert.Equal(RenderSettings.ambientLight, RenderSettings.fogColor);
    }
}
