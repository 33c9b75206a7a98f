/*
 * Checks trigger zones and scripted scenes by moving the player into and out of them and reading
 * the shared dialogue box: NPC talk, teleport stones, slab attunement, doorways and roofs, the
 * fall respawn, cutscenes, the frame counter and an editor-only rock. Shown counts the box only
 * when it is active and fully opaque, so a box still fading in or out does not count. Positions
 * are set directly or reached by timed walks, and Walk waits on cutscene states with caps of up to
 * 90 s.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class ZoneTests : SceneTest
{
    /// <summary>
    /// Inactive children are searched too, so the text can be read while the box is hidden.
    /// </summary>
    static Text Line => World.dialogBox.GetComponentInChildren<Text>(true);
    static bool Shown => World.dialogBox.activeSelf && World.dialogBox.GetComponent<Image>().color.a >= 1;

    /// Shows the zone's box, steps out for a fifth of a second while it fades out, and steps back in.
    static void ComeBackMidFadeOut(Vector3 inside, Vector3 outside)
    {
        Player.transform.position = inside;
        Type("1");
        Assert.True(Shown);
        Player.transform.position = outside;
        Type("0.2");
        Player.transform.position = inside;
        Type("1");
    }

    /// Waits for the cutscene's spinning astrolabe and returns its rings.
    static Transform SpinningRings()
    {
        Walk("", () => GameObject.Find("AstrolabeDisplay(Clone)") != null, 30);
        // The rings sit two levels below the spawned display's root.
        return GameObject.Find("AstrolabeDisplay(Clone)").transform.GetChild(0).GetChild(0);
    }

    [Fact]
    public void J14_NpcTalksThenWalksAndRepeats()
    {
        Continue(new Vector3(0, 1, 24));
        // The talk zone is reached by walking for a second from z = 24 and then letting a second
        // pass.
        Type("Vertical=1 1");
        Type("1");
        Assert.True(Shown);
        Assert.Equal("Hello, traveller.", Line.text);
        // Interact moves to the next line within 0.5 s; the second Interact ends the talk, gives
        // the NPC a movement component and hides the box within 0.6 s.
        Type("Interact");
        Type("0.5");
        Assert.Equal("The storm took the bridge.", Line.text);
        Type("Interact");
        Assert.NotNull(World.npc.GetComponent<NPCMovement>());
        Type("0.6");
        Assert.False(World.dialogBox.activeSelf);

        // The movement component removes itself when the NPC arrives at (6, 1, 40); walking back
        // in from six units away shows the repeat line, and walking off hides the box.
        Walk("", () => World.npc.GetComponent<NPCMovement>() == null);
        Assert.Equal(new Vector3(6, 1, 40), World.npc.transform.position);
        Player.transform.position = new Vector3(6, 1, 34);
        Type("Vertical=1 1");
        Type("1");
        Assert.Equal("Safe travels.", Line.text);
        Type("Vertical=-1 1");
        Type("0.5");
        Assert.False(World.dialogBox.activeSelf);
    }

    [Fact]
    public void J14_AnNpcTakingInputKeepsItsZoneShut()
    {
        Continue(new Vector3(0, 1, 24));
        // While the NPC takes input, its zone does not open the box.
        World.npc.GetComponent<NPCControl>().inputAble = true;
        Type("Vertical=1 1");
        Type("1");
        Assert.False(Shown);
    }

    [Fact]
    public void J14_ComingBackWhileTheBoxFadesOutShowsItAgain()
    {
        Continue(new Vector3(0, 1, 24));
        // Leaving for only 0.2 s starts the fade-out without finishing it, so coming back must
        // show the box again with the first line.
        ComeBackMidFadeOut(new Vector3(0, 1, 28), new Vector3(0, 1, 24));
        Assert.True(Shown);
        Assert.Equal("Hello, traveller.", Line.text);
    }

    [Fact]
    public void J15_LockedStoneIgnoresInteractUnlockedOneTeleports()
    {
        Continue(new Vector3(20, 1, 55));
        Type("Vertical=1 1");
        Type("1");
        Assert.Equal("The stone is silent.", Line.text);
        // Interact on a locked stone neither teleports, leaving teleportIndex at 0, nor closes the
        // box.
        Type("Interact");
        Type("1");
        Assert.True(Shown);
        Assert.Equal(0, Game.teleportIndex);

        Game.teleportUnlocks[3] = true;
        // The text is chosen on entry, so the player steps out and back in to see the unlocked
        // line; Interact then hides the box, and the trip ends at point 3 within 5 s.
        Type("Vertical=-1 1");
        Type("Vertical=1 1");
        Type("1");
        Assert.Equal("The stone hums. [Interact to travel]", Line.text);
        Type("Interact");
        Assert.False(World.dialogBox.activeSelf);
        Type("5");
        Assert.Equal(World.TeleportPoint(3), Player.transform.position);
    }

    [Fact]
    public void J16_DiveAtTheSlabAttunesSavesAndRemovesItsDialogue()
    {
        Continue(new Vector3(0, 1, 142));
        // The slab's second child holds its dialogue zone.
        GameObject zone = Save.slabList[3].transform.GetChild(1).gameObject;
        Type("Vertical=1 1");
        Type("1.5");
        Assert.True(Shown);
        Assert.Equal("An old slab of the Order. [Dive to attune]", Line.text);
        // Dive inside the zone attunes slab 3: it sets the teleport and save flags, hides the box
        // and removes the zone's dialogue components.
        Type("Dive");
        Assert.True(Game.teleportUnlocks[3]);
        Assert.True(Save.slabUnlocks[3]);
        Assert.False(World.dialogBox.activeSelf);
        Assert.True(zone.GetComponent<DialogBackup>() == null);
        Assert.True(zone.GetComponent<DialogActivate>() == null);

        // Relaunching without an explicit save still finds slab 3 unlocked, its first child shown
        // and no dialogue backup left, inactive ones included.
        Launch();
        Assert.True(Save.slabUnlocks[3]);
        Assert.True(Save.slabList[3].transform.GetChild(0).gameObject.activeSelf);
        Assert.Null(Save.slabList[3].GetComponentInChildren<DialogBackup>(true));
    }

    [Fact]
    public void J16_LeavingOrComingBackMidFadeEndsWithTheRightBox()
    {
        Continue(new Vector3(0, 1, 142));
        // Stepping into the zone for 0.2 s and back out must end with the box hidden a second
        // later, not left on by the unfinished fade-in.
        Player.transform.position = new Vector3(0, 1, 146);
        Type("0.2");
        Player.transform.position = new Vector3(0, 1, 142);
        Type("1");
        Assert.False(World.dialogBox.activeSelf);

        ComeBackMidFadeOut(new Vector3(0, 1, 146), new Vector3(0, 1, 142));
        Assert.True(Shown);
    }

    [Fact]
    public void J16_ASlabZoneAtTheSceneRootWaitsForThePlayer()
    {
        Continue(new Vector3(30, 1, 142));
        // The zone is built with no parent; Dive before the player enters must not attune, while
        // Dive from inside must.
        World.AttunementZone("LoneSlabZone", null, new Vector3(30, 1, 147), "A lone slab.");
        Type("Dive");
        Assert.False(Game.teleportUnlocks[3]);

        Player.transform.position = new Vector3(30, 1, 146);
        Type("1");
        Assert.True(Shown);
        Type("Dive");
        Assert.True(Game.teleportUnlocks[3]);
    }

    [Fact]
    public void J17_DoorwaySetsIndoorsAndItsAmbient()
    {
        Continue(new Vector3(-37, 1, 0));
        // Walking left through the doorway sets indoors with ambient 4; walking back out sets
        // outdoors, ambient 0 and volume 0.2.
        Walk("Horizontal=-1", () => Game.isIndoors);
        Assert.Equal(4, Player.currentAmbient);
        Walk("Horizontal=1", () => !Game.isIndoors);
        Assert.Equal(0, Player.currentAmbient);
        Assert.Equal(0.2f, Player.ambientVolume);
    }

    [Fact]
    public void J18_RoofFadesWhileThePlayerIsInside()
    {
        Continue(new Vector3(-37, 1, 0));
        Material roof = World.roof.GetComponent<Renderer>().material;
        // One second past x = -43 the roof's alpha is below 0.2, and three seconds after walking
        // back past x = -40 it is restored to 0.9 or more.
        Walk("Horizontal=-1", () => Player.transform.position.x < -43);
        Type("1");
        Assert.True(roof.color.a < 0.2f);
        Walk("Horizontal=1", () => Player.transform.position.x > -40);
        Type("3");
        Assert.InRange(roof.color.a, 0.9f, 1);
    }

    [Fact]
    public void J19_FallingOffTheWorldRespawnsAtTheSavedPoint()
    {
        var saved = new Vector3(195, 1, 0);
        Continue(saved);
        // Three seconds of walking right from x = 195 carry the player off the ground; by the time
        // the fade starts the player is below -40, input is off at full black, and control returns
        // on the saved point.
        Type("Horizontal=1 3");
        Assert.False(Player.isGrounded);
        Walk("", () => Fade > 0);
        Assert.True(Player.transform.position.y < -40);
        Walk("", () => !Player.inputAble);
        Assert.Equal(1, Fade);
        Walk("", () => Player.inputAble);
        Assert.Equal(saved, Player.transform.position);
    }

    [Fact]
    public void J20_WalkThePathThenHandBackControl()
    {
        Continue(new Vector3(-30, 1, 75));
        Type("Vertical=1 1");
        // A second's walk enters cutscene 0, which takes input away and walks the player to within
        // a unit of (-28, 1, 86), then marks the cutscene completed and destroys its object.
        Assert.True(Player.inCutscene);
        Assert.False(Player.inputAble);
        Walk("", () => Player.inputAble);
        Assert.True(Vector3.Distance(new Vector3(-28, 1, 86), Player.transform.position) < 1);
        Assert.True(Save.cutsceneCompleted[0]);
        Assert.True(GameObject.Find("Cutscene0") == null);
    }

    [Fact]
    public void J20_AstrolabePickupIsEquippedAndGoneOnTheNextLoad()
    {
        Continue(new Vector3(-10, 1, 75));
        GameObject pickup = GameObject.Find("AstrolabePickup");
        GameObject equipped = Player.playerModel.transform.GetChild(0).Find("EquippedAstrolabe").gameObject;
        Type("Vertical=1 1");
        Walk("", () => Line.text.StartsWith("You found a discarded Astrolabe."), 30);
        // When the found line shows, the pickup sits within 0.1 of the astrolabe bone; after
        // control returns the pickup is destroyed and the equipped astrolabe is shown, and both
        // states survive a save and relaunch.
        Assert.True(Vector3.Distance(pickup.transform.position, Player.astrolabeBone.transform.position) <= 0.1f);
        Walk("", () => Player.inputAble, 30);
        Assert.True(pickup == null);
        Assert.True(equipped.activeSelf);

        Game.SaveGame(false);
        Launch();
        Assert.True(GameObject.Find("AstrolabePickup") == null);
        Assert.True(GameObject.Find("Cutscene1") == null);
        Assert.True(Player.playerModel.transform.GetChild(0).Find("EquippedAstrolabe").gameObject.activeSelf);
    }

    [Fact]
    public void J20_ShrineShowsTheSpinningAstrolabeWithItsAttunements()
    {
        // With only slab 2 unlocked, Ring2 is the single spinning ring besides the rings' own
        // rotator, and the rings' z angle must change over half a second.
        Continue(new Vector3(10, 1, 75), s => s.slabUnlocks[2] = true);
        Type("Vertical=1 1");
        Transform rings = SpinningRings();
        Assert.Equal("Ring2", Assert.Single(rings.GetComponentsInChildren<ConstantRotate>(), r => r.transform != rings).name);
        Quaternion before = rings.localRotation;
        Type("0.5");
        Assert.NotEqual(before.eulerAngles.z, rings.localRotation.eulerAngles.z, 0);
        Walk("", () => Line.text.StartsWith("Attune the Astrolabe"), 30);
        Walk("", () => Player.inputAble, 30);
        Assert.True(GameObject.Find("AstrolabeDisplay(Clone)") == null);
        // The shrine scene ends with the display destroyed, the gecko at location 3 and cutscene 2
        // marked completed.
        Assert.Equal(3, Save.geckoLocation);
        Assert.True(Save.cutsceneCompleted[2]);
    }

    [Fact]
    public void J20_EndingReloadsIntoTheStartMenuWithTheEndingCamera()
    {
        // With slab 0 alone, Ring0 spins; the ending may take 90 s to reach its last line and 20
        // more to return to the start menu with the ending camera, cutscene 3 set, the gecko at 4
        // and the cutscene object gone.
        Continue(new Vector3(30, 1, 75), s => s.slabUnlocks[0] = true);
        Type("Vertical=1 1");
        Transform rings = SpinningRings();
        Assert.Equal("Ring0", Assert.Single(rings.GetComponentsInChildren<ConstantRotate>(), r => r.transform != rings).name);
        Walk("", () => Line.text == "Long live the Corvidae.", 90);
        Walk("", () => Game.startupMenu.activeSelf, 20);
        Assert.True(Game.continueMenu.activeSelf);
        Assert.True(Game.menuCameras[3].activeSelf);
        Assert.True(Save.cutsceneCompleted[3]);
        Assert.Equal(4, Save.geckoLocation);
        Assert.True(GameObject.Find("Cutscene3") == null);
    }

    [Fact]
    public void J21_FpsCounterShowsFrameTimeAndRate()
    {
        Launch();
        Type("2");
        // At 60 fps a frame lasts 1000 / 60 = 16.67 ms, shown as 16.7 both on the screen label and
        // in the status text.
        Assert.Contains("16.7 ms (60 fps)", GUI.labels);
        Assert.Contains("16.7 ms (60 fps)", Program.Status());
    }

    [Fact]
    public void J22_RockSpinsAndDropsOntoTheFloorEveryEleventhFrameInTheEditorOnly()
    {
        Launch();
        Transform rock = World.rock.transform;
        Assert.Equal(new Vector3(8, 3, 10), rock.position);
        Assert.Equal(Quaternion.identity, rock.rotation);

        // Clearing isPlaying runs the rock as in the editor; the walk lines its frame count up
        // with a drop, then after a reset 0.166 s leaves the rock untouched, and one more frame
        // drops it to 0.5 and turns it.
        Application.isPlaying = false;
        Walk("", () => rock.position.y == 0.5f, 0.2f);
        rock.position = new Vector3(8, 3, 10);
        Quaternion spin = rock.rotation;
        Type("0.166");
        Assert.Equal(3, rock.position.y);
        Assert.Equal(spin, rock.rotation);
        Type("");
        Assert.Equal(0.5f, rock.position.y);
        Assert.NotEqual(spin, rock.rotation);
    }
}
