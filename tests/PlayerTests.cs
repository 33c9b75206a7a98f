/*
 * Plays the character through typed input to check its movement and senses: walking along the
 * camera's view, sprinting on stamina and jumping, orbiting and a wall pulling the camera in, the
 * lantern, gliding with dive and rise, climbing, the telescope, and the ambient and music audio.
 * Each test starts from Continue at a fixed point. JumpOntoTheWall and GlideFrom put the player on
 * the wall or in the air from set positions. Walk waits on a state with a time cap, so a landing
 * or climb that never finishes fails with the game's status text.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class PlayerTests : SceneTest
{
    /// <summary>
    /// Read fresh on each use, so a camera or lantern replaced after a reload is still the one
    /// checked.
    /// </summary>
    static Transform Camera => UnityEngine.Camera.main.transform;
    static Transform Lantern => Player.lanternObject.transform;

    /// Walks into the wall beside the start at (17, 1, 0) and jumps onto it.
    static void JumpOntoTheWall()
    {
        Type("Horizontal=1 1");
        Type("Horizontal=1 Jump 0.3");
    }

    /// Puts the player in the air and jumps into a glide.
    static void GlideFrom(Vector3 at)
    {
        Player.transform.position = at;
        Type("0.1");
        Type("Jump");
        Type("0.4");
    }

    [Fact]
    public void J8_WalkAlongTheViewSprintOnStaminaAndJump()
    {
        Continue(new Vector3(0, 1, 0));
        Vector3 start = Player.transform.position;
        // The walk direction is the camera's forward flattened onto the ground, so a second of
        // forward input should cover 2 to 3.1 units within 5 degrees of it.
        Vector3 view = new Vector3(Camera.forward.x, 0, Camera.forward.z);
        Type("Vertical=1 1");
        Vector3 walked = Player.transform.position - start;
        Assert.InRange(walked.magnitude, 2, 3.1f);
        Assert.True(Vector3.Angle(walked, view) < 5);

        // Two seconds of sprint show the stamina frame and drain the bar to 10–20 wide; one more
        // sprint second must beat the walk's 3.1 by covering over 3.5.
        Type("Vertical=1 Sprint 2");
        Assert.True(World.canvas.transform.Find("StaminaFrame").gameObject.activeSelf);
        Assert.InRange(Player.staminaBar.sizeDelta.x, 10, 20);
        start = Player.transform.position;
        Type("Vertical=1 Sprint 1");
        Assert.True((Player.transform.position - start).magnitude > 3.5f);

        // A tenth of a second after Jump the player is above 1.4, and a second later is back on
        // the ground within 0.05 of its start height.
        Type("Jump 0.1");
        Assert.False(Player.isGrounded);
        Assert.True(Player.transform.position.y > 1.4f);
        Type("1");
        Assert.True(Player.isGrounded);
        Assert.InRange(Player.transform.position.y, 1, 1.05f);
    }

    [Fact]
    public void J8_MouseLookOrbitsTheCameraAndWallsPullItIn()
    {
        Continue(new Vector3(0, 1, 0));
        Vector3 target = Player.cameraTarget.transform.position;
        Vector3 before = Camera.position - target;
        Type("Look_Horizontal=1 0.5");
        Vector3 after = Camera.position - target;
        // The orbit keeps the camera's distance to one decimal place while half a second of full
        // look input turns it 25 to 35 degrees about the vertical.
        Assert.Equal(before.magnitude, after.magnitude, 1);
        Assert.InRange(Vector3.Angle(new Vector3(before.x, 0, before.z), new Vector3(after.x, 0, after.z)), 25, 35);

        // The wall's end at z = 10 stands between the player and the camera behind.
        Player.transform.position = new Vector3(21, 1, 11.5f);
        Type("Look_Horizontal=-1 0.5");
        Type("0.5");
        // Once the camera is pulled in to under 2 units from the target, the first player mesh is
        // hidden.
        Assert.True(Vector3.Distance(Camera.position, Player.cameraTarget.transform.position) < 2);
        Assert.False(Player.playerMesh[0].GetComponent<SkinnedMeshRenderer>().enabled);
    }

    [Fact]
    public void J9_LanternRisesToTheHandWithAGrowingLight()
    {
        Continue(new Vector3(0, 1, 0));
        Light light = Lantern.GetComponentInChildren<Light>();
        // After 0.2 s the lantern is in the hand with a range near 10 and its child shown; holding
        // it a second longer widens the range to 20–30.
        Type("Lantern 0.2");
        Assert.Same(Player.lanternHand.transform, Lantern.parent);
        Assert.InRange(light.range, 9, 11);
        Assert.True(light.transform.GetChild(0).gameObject.activeSelf);
        Type("Lantern 1");
        Assert.InRange(light.range, 20, 30);
        // Once released it returns to the belt within a tenth of a second and its child turns off,
        // and a second later the range reaches 0.
        Type("0.1");
        Assert.Same(Player.lanternBelt.transform, Lantern.parent);
        Assert.False(light.transform.GetChild(0).gameObject.activeSelf);
        Type("1");
        Assert.Equal(0, light.range);
    }

    [Fact]
    public void J10_GlideDiveRiseFlapBankAndLand()
    {
        Continue(new Vector3(0, 1, 0));
        GlideFrom(new Vector3(0, 80, 0));
        Assert.True(Player.isGliding);
        Assert.True(Player.currentAnimState.IsName("Gliding_Tree"));
        // The jump that starts the glide leaves an upward speed above 5.
        Assert.True(Player.velVert > 5);

        // A second of Dive drops the speed below -20 and builds 25–35 dive energy; 0.3 s of Rise
        // spends some of it, leaving 15–25.
        Type("Dive 1");
        Assert.True(Player.velVert < -20);
        Assert.InRange(Player.diveEnergy, 25, 35);
        Assert.True(Player.glideParticles[0].activeSelf);
        Type("Rise 0.3");
        Assert.True(Player.velVert > -10);
        Assert.InRange(Player.diveEnergy, 15, 25);
        Type("");
        // Glide speed is the base speed plus a fifth of the dive energy, so 20 energy adds 4; the
        // check holds to three decimal places.
        Assert.Equal(Player.glideSpeed + Player.diveEnergy / 5, Player.glideVel, 3);

        Type("Horizontal=1 0.3");
        // Sideways input banks the model's roll past 5 degrees.
        Assert.True(Player.playerModel.transform.localRotation.eulerAngles.z > 5);

        // Landing may take up to 30 s of gliding; a tenth of a second after touchdown the grounded
        // tree is expected, with no glide particles.
        Walk("", () => Player.isGrounded, 30);
        Type("0.1");
        Assert.False(Player.isGliding);
        Assert.True(Player.currentAnimState.IsName("Grounded_Tree"));
        Assert.False(Player.glideParticles[0].activeSelf);
    }

    [Fact]
    public void J10_LandingOutOfADiveOnAnEdgeReturnsToTheGround()
    {
        Continue(new Vector3(0, 1, 0));
        // Over the wall's edge, so the ground probe from the centre misses and the sweep lands.
        GlideFrom(new Vector3(19.6f, 20, 0));
        Walk("Dive", () => Player.isGrounded);
        // Touching down out of a dive leaves the glide blend negative, yet the next 0.1 s must
        // still reach the grounded state, and walking must then move the player more than 2 units.
        Assert.True(Player.gliderAnim.GetFloat("Glide_Blend") < 0);
        Type("0.1");
        Assert.True(Player.currentAnimState.IsName("Grounded_Tree"));
        Vector3 at = Player.transform.position;
        Type("Vertical=1 1");
        Assert.True(Vector3.Distance(at, Player.transform.position) > 2);
    }

    [Fact]
    public void J11_ClimbTheWallLetGoAndVaultAtTheTop()
    {
        Continue(new Vector3(17, 1, 0));
        JumpOntoTheWall();
        // The jump onto the wall starts the climb; a second of upward input raises the player over
        // a unit and shows stamina, and Dive lets go so the player falls back.
        Assert.True(Player.isClimbing);
        Assert.True(Player.currentAnimState.IsName("Climbing_Tree"));
        float y = Player.transform.position.y;
        Type("Vertical=1 1");
        Assert.True(Player.transform.position.y > y + 1);
        Assert.True(Player.staminaBar.transform.parent.gameObject.activeSelf);
        Type("Dive");
        Assert.False(Player.isClimbing);
        Walk("", () => Player.isGrounded);

        // After 1.5 s on the ground to recover, the climb runs to the top, where the player vaults
        // over and lands 7 to 7.2 units up.
        Type("1.5");
        JumpOntoTheWall();
        Walk("Vertical=1", () => !Player.isClimbing);
        Walk("Vertical=1", () => Player.isGrounded);
        Assert.InRange(Player.transform.position.y, 7, 7.2f);
    }

    [Fact]
    public void J11_NoStaminaDropsTheClimber()
    {
        Continue(new Vector3(17, 1, 0));
        JumpOntoTheWall();
        Assert.True(Player.isClimbing);
        // Thirty still seconds on the wall keep the climb going, and within five more the stamina
        // bar is empty and the player drops.
        Type("30");
        Assert.True(Player.isClimbing);
        Walk("", () => !Player.isClimbing, 5);
        Assert.True(Player.staminaBar.sizeDelta.x <= 0);
    }

    [Fact]
    public void J12_TelescopeZoomsInFirstPerson()
    {
        Continue(new Vector3(0, 1, 0));
        Type("Telescope 2");
        Assert.Equal("FirstPerson", Player.cameraMode);
        Assert.True(Player.telescopeOverlay.activeSelf);
        // In first person the first four meshes are hidden, and all of them show again on the next
        // frame once Telescope is no longer held.
        Assert.All(Player.playerMesh.Take(4), m => Assert.False(((Renderer)m).enabled));
        // After 2 s the field of view has narrowed to 20–21 and the camera sits on the target
        // point.
        Assert.InRange(UnityEngine.Camera.main.fieldOfView, 20, 21);
        Assert.Equal(Player.cameraTarget.transform.position, Camera.position);
        Type("");
        Assert.Equal("Default", Player.cameraMode);
        Assert.False(Player.telescopeOverlay.activeSelf);
        Assert.All(Player.playerMesh, m => Assert.True(((Renderer)m).enabled));
    }

    [Fact]
    public void J12_NoTelescopeInTheAir()
    {
        Continue(new Vector3(0, 1, 0));
        Player.transform.position = new Vector3(0, 50, 0);
        // After a tenth of a second in the air at 50 units, holding Telescope must not switch to
        // first person.
        Type("0.1");
        Type("Telescope 0.5");
        Assert.Equal("Default", Player.cameraMode);
    }

    [Fact]
    public void J13_AmbientCrossfadesMusicPlaysAndTheDiveWindFades()
    {
        Continue(new Vector3(0, 1, 0));
        AudioSource ambient = World.ambient.GetComponent<AudioSource>();
        Assert.True(ambient.isPlaying);
        // Outdoors the ambient source starts at volume 0.2, and the music waits until 5 s in
        // before playing the Theme clip.
        Assert.Equal(0.2f, ambient.volume);
        AudioSource music = Player.musicClipObject.GetComponent<AudioSource>();
        Assert.False(music.isPlaying);
        Type("5");
        Assert.True(music.isPlaying);
        Assert.Equal("Theme", music.clip.name);

        AudioSource old = World.ambient.GetComponents<AudioSource>().Last();
        // A crossfade adds a new source with ambient 4's House clip and destroys the old source
        // within a second; asking again for the same ambient adds no further source.
        Player.CrossfadeAmbient(4, 1);
        AudioSource fresh = World.ambient.GetComponents<AudioSource>().Last();
        Assert.Equal("House", fresh.clip.name);
        Type("1");
        Assert.True(old == null);
        Assert.InRange(fresh.volume, 0.09f, 0.11f);
        Player.CrossfadeAmbient(4, 1);
        Assert.Same(fresh, World.ambient.GetComponents<AudioSource>().Last());

        GlideFrom(new Vector3(0, 80, 0));
        // The dive wind source is near 0.1 after a second of Dive, falls once the dive stops and
        // is gone within 10 s.
        Type("Dive 1");
        AudioSource wind = World.ambient.GetComponents<AudioSource>().Single(s => s.clip.name == "DiveWind");
        Assert.InRange(wind.volume, 0.08f, 0.12f);
        Type("0.5");
        Assert.True(wind.volume < 0.1f);
        Walk("", () => wind == null, 10);
    }
}
