/*
 * Runs the session flow and day-night cycle from one scene object. Start caches components, keys
 * the three gradients and calls LoadGame, which starts the Reload coroutine. Reload restores saved
 * progress and then either shows the startup menu, places the player, or plays StartingCutscene
 * for a new game. Teleport and FadeGame save through SaveControl.control and start FadeOut, which
 * fades the screen to the current ambient color and then reloads the scene (teleportIndex 12) or
 * runs Reload again. Update handles pausing, advances timeOfDay and drives sun, moon, skybox,
 * emission, ambient light and fog from it.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

public class GameControl : MonoBehaviour {
	
	/// <summary>
	/// Parallel arrays indexed by teleport slot. teleportPositions gives the destination and
	/// tpIndoors says whether arriving there counts as indoors; slot 11 is where the intro flight
	/// starts and slot 7 is where the player wakes after it.
	/// </summary>
	public string[] teleportNames;
	public Vector3[] teleportPositions;
	/// <summary>
	/// The first seven entries mirror SaveControl.control.slabUnlocks, and each unlocked one turns
	/// on the matching entry of astrolabeAttunements.
	/// </summary>
	public bool[] teleportUnlocks;
	public GameObject[] astrolabeAttunements;
	public bool[] tpIndoors;
	
	private GameObject[] teleportObjects;
	
	/// <summary>
	/// Where Reload places the player on continue; it is replaced only when the saved position is
	/// not Vector3.zero.
	/// </summary>
	private Vector3 savePosition;
	private Quaternion saveRotation;
	
	/// <summary>
	/// Destination slot of the pending fade. SaveGame stores teleportPositions[teleportIndex] as
	/// the player position, and FadeOut treats 12 as a full scene reload.
	/// </summary>
	public int teleportIndex;
	public GameObject player;
	private PlayerControl playerControl;
	
	private bool fadeIn;
	private bool fadeOut;
	public GameObject fadeObject;
	public float fadeSpeed = 0.5f;
	/// <summary>
	/// Alpha is tracked apart from fadeImage and written back each frame; every fade loop clamps it
	/// to 0..1.
	/// </summary>
	private float fadeAlpha;
	private Image fadeImage;
	/// <summary>
	/// Set when a fade-out starts and cleared once the player gets input back; while it is true,
	/// Teleport does nothing.
	/// </summary>
	private bool isFading;

	/// <summary>
	/// Scales how much of the gap RenderSettings.ambientLight closes each frame in Update.
	/// </summary>
	public float indoorTransitionSpeed = 0.1f;
	
	public GameObject floatingCity;

	public GameObject stormObject;
	public GameObject endTemple;
	
	public GameObject pauseMenu;
	private bool isPaused;
	
	public GameObject rebindMenu;
	public Font slabFont;
	public Font dialogFont;
	
	
	//Day and Night
	public GameObject[] geckoList;
    //Lights
    public bool isIndoors = true;

    //Colors
	public Color indoorsAmbientColor = new Color (0.4f, 0.4f, 0.4f, 1);
    public Color currentAmbientColor;
    public Color outdoorsAmbientColor;

	/// <summary>
	/// Rates at which timeOfDay advances: daySpeed between 0.2 and 0.8, nightSpeed outside that
	/// range.
	/// </summary>
	public float daySpeed = 1.0f;
	public float nightSpeed = 2.0f;

	public Color nightAmbientColor = new Color(0.4f,0.4f,0.4f,1f);
	public Color twilightAmbientColor = new Color(0.4f, 0.4f, 0.4f, 1);
	public Color morningAmbientColor = new Color (0.59f, 1, 1, 1);
	public Color dayAmbientColor = new Color (0.59f, 1, 1, 1);
	public Color zenithColor;

	public Color nightSunColor = new Color(0.247f, 0.373f, 1, 0.529f);
	public Color sunriseSunColor = new Color (1, 1, 0.655f, 1);
	public Color morningSunColor = new Color (1, 1, 0.655f, 1);
	public Color noonSunColor = new Color (1, 1, 0.655f, 1);
	
	public Color nightHorizonColor = new Color(0.247f, 0.373f, 1, 0.529f);
	public Color sunriseHorizonColor = new Color(0.4f, 0.4f, 0.4f, 1);
	public Color twilightHorizonColor = new Color (0.4f, 0.4f, 0.4f, 1);
	public Color dayHorizonColor = new Color (0.59f, 1, 1, 1);

	public Gradient ambientGradient;
	public Gradient sunGradient;
	public Gradient horizonGradient;
	
	public GameObject sunObject;
	public GameObject moonObject;
	
	
	private Light sunLight;
	private Light moonLight;
	
	public Material skyboxNight;
	public Material skyboxDay;
	/// <summary>
	/// Moon intensity reached at the end of dusk and held through the night.
	/// </summary>
	private float fullMoonlight = 0.6f;
	
	public Material glowingLeaves;
	/// <summary>
	/// Emission colors are read at Start so that night can restore them after Update sets them to
	/// black.
	/// </summary>
	private Color glowingLeavesColor;
	public Material glowingWindows;
	private Color glowingWindowsColor;
	
	/// <summary>
	/// Runs from 0 to 1.6 before wrapping: 0.2 to 0.8 is day, while 0.8 to 1.6 and 0 to 0.2 are
	/// night. Update copies it into the save every frame.
	/// </summary>
	public float timeOfDay;

	
	
	//Main Menu
	public GameObject[] menuCameras;
	
	/// <summary>
	/// Set by the menu button; the startup path of Reload waits on it and then clears it.
	/// </summary>
	public bool startButton;
	public GameObject startupMenu;
	public GameObject introMusic;
	public GameObject menuMusic;
	
	public GameObject continueMenu;
	public GameObject newMenu;
	
	
	/// <summary>
	/// Caches components and the materials' original emission colors before Update or Reload use
	/// them. LoadGame comes last because Reload reads playerControl and fadeImage.
	/// </summary>
	void Start () {
		transform.Find ("Canvas").gameObject.SetActive (true);
		fadeImage = fadeObject.GetComponent<Image>();
		fadeAlpha = fadeImage.color.a;
		playerControl = player.GetComponent<PlayerControl> ();
		currentAmbientColor = indoorsAmbientColor;
		outdoorsAmbientColor = dayAmbientColor;
		sunLight = sunObject.GetComponent<Light> ();
		moonLight = moonObject.GetComponent<Light>();
		glowingLeavesColor = glowingLeaves.GetColor ("_EmissionColor");
		glowingWindowsColor = glowingWindows.GetColor ("_EmissionColor");
		SetupGradient ();
		LoadGame ();
		
	}

	public void StartButton() {
		startButton = true;
	}

	/// <summary>
	/// Restores saved state into the scene. With startup true it freezes the player, picks a menu
	/// camera and waits for StartButton before calling FadeOut, whose next Reload runs with startup
	/// false. With startup false it either plays the intro or drops the player at savePosition and
	/// hands back control.
	/// </summary>
	IEnumerator Reload(bool startup) {
		// Clears movement state so that a teleport made mid-glide or mid-climb does not carry
		// over.
		playerControl.isGliding = false;
		playerControl.isClimbing = false;
		playerControl.inputAble = false;
		playerControl.glideVel = 0;
		playerControl.diveEnergy = 0;
		
		// Unequips the astrolabe that AstrolabeUse equipped.
		player.transform.GetChild (0).GetChild (0).GetComponent<Animator> ().SetBool ("Astrolabe_Equip", false);
		
		SaveControl.control.Load ();
		floatingCity.transform.position = SaveControl.control.floatingcityPosition;

		// Destroys each gecko before the saved location and activates the one at it.
		if (SaveControl.control.geckoLocation > 0) {
			for (int i = 0; i < SaveControl.control.geckoLocation; i++) {
				geckoList [SaveControl.control.geckoLocation].SetActive (true);
				Destroy (geckoList [i]);
			}
		}
		
		int totalAttune = 0;
		// Copies the seven slab unlocks, counting them and lighting each unlocked slab and
		// attunement.
		for (int i = 0; i < 7; i++) {
			teleportUnlocks[i] = SaveControl.control.slabUnlocks[i];
			if (teleportUnlocks [i]) {
				totalAttune++;
				SaveControl.control.slabList [i].transform.GetChild (0).gameObject.SetActive (true);
				astrolabeAttunements [i].SetActive (true);
			}
		}
		
		
		// Each unlock pulls the temple 200 units closer along local z: 0 unlocks give 1565 and all
		// 7 give 165.
		endTemple.transform.localPosition = new Vector3 (endTemple.transform.localPosition.x, endTemple.transform.localPosition.y, 1565 - 200 * totalAttune);
		if (totalAttune >= 7) {
			if (SaveControl.control.cutsceneCompleted [3]) {
				astrolabeAttunements [7].SetActive (true);
			}
			endTemple.transform.GetChild (0).gameObject.SetActive (true);
		}
		
		// A zero position means nothing was saved, so the previous savePosition stays.
		if (SaveControl.control.playerPosition != Vector3.zero) {
			savePosition = SaveControl.control.playerPosition;
		}

		timeOfDay = SaveControl.control.timeOfDay;

		if (startup) {
			playerControl.gameObject.GetComponent<Rigidbody>().velocity = Vector3.zero;
			playerControl.gameObject.GetComponent<Rigidbody>().constraints = RigidbodyConstraints.FreezeAll;
			
			if (stormObject != null) {
				stormObject.SetActive (false);
			}			
			
			// A new game shows the new-game menu through the first camera.
			if (SaveControl.control.gameContinue == false) {
				menuCameras [0].SetActive (true);
				continueMenu.SetActive (false);
				newMenu.SetActive (true);
			} else {
				// When all slabs are attuned but cutscene 3 is not done, the last camera is used.
				if (totalAttune >= 7 && !SaveControl.control.cutsceneCompleted [3]) {
					menuCameras [menuCameras.Length - 1].SetActive (true);
					continueMenu.SetActive(true);
					newMenu.SetActive(false);
				} else {
					continueMenu.SetActive(true);
					newMenu.SetActive(false);
					// Picks the nearest of the cameras, leaving out the last two, starting from a
					// 10000-unit cap. If none is that close, camera 0 is used.
					float shortestDistance = 10000;
					int closestIndex = 0;
					for (int i = 0; i < menuCameras.Length - 2; i++) {
						float tempDistance = Vector3.Distance (savePosition, menuCameras [i].transform.position);
						if (tempDistance < shortestDistance) {
							shortestDistance = tempDistance;
							closestIndex = i;
						}
					}
					// Once cutscene 3 is done, the view from camera 1 is replaced by the last
					// camera.
					if (closestIndex == 1 && SaveControl.control.cutsceneCompleted[3]) {
						closestIndex = menuCameras.Length - 1;
					}
					menuCameras [closestIndex].SetActive (true);
				}
			}
			
			// This startup fade runs ten times faster than the others. With fadeSpeed 0.5, alpha
			// drops by 5 per second, so it clears from opaque in about 0.2 s.
			while (fadeImage.color.a > 0) {
				Color fadeColor = fadeImage.color;
				fadeAlpha -= fadeSpeed * 10 * Time.deltaTime;
				fadeAlpha = Mathf.Clamp01 (fadeAlpha);
				fadeColor.a = fadeAlpha;
				fadeImage.color = fadeColor;
				yield return new WaitForEndOfFrame ();
			}
			
			startupMenu.SetActive (true);
			Cursor.visible = true;
			Cursor.lockState = CursorLockMode.None;
			
			// Blocks here until StartButton is pressed.
			yield return new WaitUntil (() => startButton == true);
			startButton = false;
			StartCoroutine(FadeMusic(menuMusic));
			// The speed is non-zero, so FadeOut will call Reload(false) and spawn the player.
			StartCoroutine (FadeOut (fadeSpeed));
			playerControl.currentAmbient = SaveControl.control.currentAmbient;
			// Ambient track 0 plays quieter, at 0.2.
			if (playerControl.currentAmbient == 0) {
				playerControl.ambientVolume = 0.2f;
			}
			playerControl.CrossfadeAmbient(playerControl.currentAmbient, playerControl.ambientVolume);
		} else {
			// Turns off the menu cameras so the player camera takes over.
			for (int i = 0; i < menuCameras.Length; i++) {
				menuCameras [i].SetActive (false);
			}
			
			isIndoors = SaveControl.control.isIndoors;
			
			playerControl.gameObject.GetComponent<Rigidbody> ().velocity = Vector3.zero;
			playerControl.gameObject.GetComponent<Rigidbody> ().constraints = RigidbodyConstraints.FreezeAll;
			
			if (SaveControl.control.gameContinue == false) {
				StartCoroutine (StartingCutscene ());
			} else {
				// Destroy Storm Clouds
				if (stormObject != null) {
					Destroy (stormObject);
				}
				player.transform.position = savePosition;
				player.transform.rotation = Quaternion.identity;
				playerControl.currentAmbient = SaveControl.control.currentAmbient;
				if (playerControl.currentAmbient == 0) {
					playerControl.ambientVolume = 0.2f;
				}
				playerControl.CrossfadeAmbient(playerControl.currentAmbient, playerControl.ambientVolume);
				// Gives the placement and the ambient crossfade half a second before unpausing.
				yield return new WaitForSeconds (0.5f);
				Unpause ();
				// Unpause turns input back on, so it is switched off again until the fade ends.
				playerControl.inputAble = false;
				// Frees position while keeping rotation frozen, so the player can fall and settle.
				playerControl.gameObject.GetComponent<Rigidbody> ().constraints = RigidbodyConstraints.None;
				playerControl.gameObject.GetComponent<Rigidbody> ().constraints = RigidbodyConstraints.FreezeRotation;
				while (fadeImage.color.a > 0) {
					Color fadeColor = fadeImage.color;
					fadeAlpha -= fadeSpeed * Time.deltaTime;
					fadeAlpha = Mathf.Clamp01 (fadeAlpha);
					fadeColor.a = fadeAlpha;
					fadeImage.color = fadeColor;
					yield return new WaitForEndOfFrame ();
				}
				yield return new WaitUntil (() => fadeImage.color.a <= 0);
				// Input returns only once the animator reaches the Grounded_Tree state.
				yield return new WaitUntil (() => playerControl.currentAnimState.IsName ("Grounded_Tree"));
				playerControl.inputAble = true;
				isFading = false;
			}
			

		}
	}

	/// <summary>
	/// Lowers the source's volume by 0.2 per second and then destroys its object; from volume 1
	/// that takes five seconds. A null object, or one with no AudioSource, is skipped.
	/// </summary>
	IEnumerator FadeMusic(GameObject obj) {
		AudioSource musicPlayer = null;
		if (obj != null) {
			musicPlayer = obj.GetComponent<AudioSource> ();
		}
		if (musicPlayer != null) {
			float volume = musicPlayer.volume;
			while (volume > 0) {
				volume -= Time.deltaTime * 0.2f;
				musicPlayer.volume = volume;
				yield return new WaitForEndOfFrame ();
			}
			yield return new WaitForEndOfFrame ();
			Destroy(musicPlayer.gameObject);

		}
	}
	
	/// <summary>
	/// Plays the new-game intro: a slowed flight through the storm from teleportPositions[11]
	/// toward a fixed point, a dive, a fade to black, then waking at teleportPositions[7] with
	/// gameContinue set. Control returns only after the fade-in and the Grounded_Tree animation.
	/// </summary>
	IEnumerator StartingCutscene() {
		RenderSettings.fogDensity = 0.05f;
		stormObject.SetActive (true);
		player.transform.position = teleportPositions [11];
		player.transform.rotation = Quaternion.Euler(0,90,0);
		playerControl.gliderAnim.SetBool("CutsceneFlying",true);
		playerControl.rotHoriz = 90;
		playerControl.rotVert = -30;
		playerControl.mouseinputAble = false;
		playerControl.inputAble = false;
		playerControl.isGliding = true;
		playerControl.inCutscene = true;
		isIndoors = false;
		playerControl.cutsceneDestination = new Vector3 (-1216.075f, player.transform.position.y, 340.21f);

		player.GetComponent<Rigidbody> ().constraints = RigidbodyConstraints.None;
		player.GetComponent<Rigidbody> ().constraints = RigidbodyConstraints.FreezeRotation;
		
		playerControl.gravGlide = 0f;
		
		// Disable Lantern
		playerControl.lanternObject.SetActive (false);
		
		timeOfDay = 0.3f;
		// Slow motion for the flight. WaitForSeconds counts scaled time, so the waits below last
		// longer in real time until timeScale is set back to 1.
		Time.timeScale = 0.65f;
		
		StartCoroutine (FadeMusic (menuMusic));
		
		introMusic.SetActive (true);
		playerControl.currentAmbient = 0;
		playerControl.CrossfadeAmbient(playerControl.currentAmbient, 0.2f);
		
		yield return new WaitForSeconds (1.0f);
		
		// Fade Out
		while (fadeImage.color.a > 0) {
			Color fadeColor = fadeImage.color;
			fadeAlpha -= fadeSpeed * Time.deltaTime;
			fadeAlpha = Mathf.Clamp01 (fadeAlpha);
			fadeColor.a = fadeAlpha;
			fadeImage.color = fadeColor;
			yield return new WaitForEndOfFrame ();
		}
		
		isFading = false;
		
		yield return new WaitForSeconds (8.0f);
		
		float glideBlend = playerControl.gliderAnim.GetFloat ("Glide_Blend");
		
		// Glide_Blend ramps up at 2 per second, reaching 1 in about half a second, between the two
		// gravGlide settings.
		playerControl.gravGlide = 40;
		while (glideBlend < 1) {
			glideBlend = Mathf.Min (playerControl.gliderAnim.GetFloat ("Glide_Blend") + 2 * Time.deltaTime, 1);
			playerControl.gliderAnim.SetFloat ("Glide_Blend", glideBlend);
			yield return new WaitForEndOfFrame ();
		}
		playerControl.gravGlide = -70;
		
		yield return new WaitForSeconds (3.0f);
		
		playerControl.cameraMode = "Cutscene";
		
		yield return new WaitForSeconds (1.0f);
		
		// Returns to normal speed before the fade to black.
		Time.timeScale = 1.0f;
		
		// Fade In
		isFading = true;
		while (fadeImage.color.a < 1) {
			// This fade goes to black, not to the ambient tint that FadeOut uses.
			Color fadeColor = Color.black;
			fadeAlpha += fadeSpeed * Time.deltaTime;
			fadeAlpha = Mathf.Clamp01 (fadeAlpha);
			fadeColor.a = fadeAlpha;
			fadeImage.color = fadeColor;
			yield return new WaitForEndOfFrame ();
		}
		
		yield return new WaitForSeconds (2.0f);
		
		StartCoroutine (FadeMusic (introMusic));
		
		// Waits until the screen is fully opaque before moving the player, so the jump is hidden.
		yield return new WaitUntil (() => fadeImage.color.a == 1);
		
		playerControl.isGliding = false;
		playerControl.isClimbing = false;
		
		playerControl.inputAble = false;
		playerControl.inCutscene = false;
		playerControl.rotHoriz = 0;
		playerControl.rotVert = 0;
		playerControl.glideVel = 0;
		playerControl.diveEnergy = 0;
		playerControl.gravGlide = -5;
		
		player.transform.GetChild (0).GetChild (0).GetComponent<Animator> ().SetBool ("Astrolabe_Equip", false);
		
		playerControl.lanternObject.SetActive(true);
		isIndoors = true;
		
		// Freezes the player while the wake animation plays.
		playerControl.gameObject.GetComponent<Rigidbody> ().velocity = Vector3.zero;
		playerControl.gameObject.GetComponent<Rigidbody> ().constraints = RigidbodyConstraints.FreezeAll;
		
		Destroy (stormObject);
		
		playerControl.cameraMode = "Default";
		player.transform.position = teleportPositions[7];
		savePosition = teleportPositions [7];
		player.transform.rotation = Quaternion.identity;
		playerControl.gliderAnim.SetBool("Wake",true);
		
		yield return new WaitForSeconds (0.5f);
		
		playerControl.gliderAnim.SetBool("Wake",false);
		
		// From here on, a reload treats the save as a continued game.
		SaveControl.control.gameContinue = true;

		yield return new WaitForSeconds (0.5f);
		
		pauseMenu.SetActive (false);
		isPaused = false;
		playerControl.mouseinputAble = true;
        Cursor.visible = false;

		playerControl.gameObject.GetComponent<Rigidbody> ().constraints = RigidbodyConstraints.None;
		playerControl.gameObject.GetComponent<Rigidbody> ().constraints = RigidbodyConstraints.FreezeRotation;

		// Clears the dense storm fog set at the start.
		RenderSettings.fogDensity = 0.0015f;

		while (fadeImage.color.a > 0) {
            Color fadeColor = fadeImage.color;
			fadeAlpha -= fadeSpeed * Time.deltaTime;
			fadeAlpha = Mathf.Clamp01 (fadeAlpha);
			fadeColor.a = fadeAlpha;
			fadeImage.color = fadeColor;
			yield return new WaitForEndOfFrame ();
		}
		yield return new WaitUntil (() => fadeImage.color.a <= 0);
		yield return new WaitUntil (() => playerControl.currentAnimState.IsName ("Grounded_Tree"));
		playerControl.inputAble = true;
		isFading = false;
	}
	
	/// <summary>
	/// Equips the astrolabe and teleports through slot 9, which Teleport resolves from story
	/// progress.
	/// </summary>
	public void AstrolabeUse() {
		player.transform.GetChild (0).GetChild (0).GetComponent<Animator> ().SetBool ("Astrolabe_Equip", true);
		Teleport (9);
	}

	/// <summary>
	/// Ignored while isFading is set. Slot 9 resolves to 8 before cutscene 2, to 9 after it, and to
	/// 12 (scene reload) after cutscene 3; other slots are used as given. Indoors and the ambient
	/// track are chosen from the requested slot, then the game is saved and a fade-out starts.
	/// </summary>
	public void Teleport(int tpIndex) {
		if (isFading == false) {
			if (tpIndex == 9) {
				if (SaveControl.control.cutsceneCompleted [3]) {
					teleportIndex = 12;
				} else if (SaveControl.control.cutsceneCompleted [2] && SaveControl.control.cutsceneCompleted [3] == false) {
					teleportIndex = 9;
				} else if (SaveControl.control.cutsceneCompleted [2] == false) {
					teleportIndex = 8;
				}
			} else {
				teleportIndex = tpIndex;
			}

			if (tpIndoors [tpIndex]) {
				isIndoors = true;
				if (tpIndex == 1) {
					playerControl.currentAmbient = 6;
				} else if (tpIndex == 2) {
					playerControl.currentAmbient = 3;
				} else if (tpIndex == 5) {
					playerControl.currentAmbient = 2;
				} else {
					playerControl.currentAmbient = 7;
				}

			} else {
				isIndoors = false;
				playerControl.currentAmbient = 0;
			}
			// Saving before the fade stores teleportPositions[teleportIndex], so the Reload after
			// the fade places the player there.
			SaveGame (false);
			StartCoroutine (FadeOut (fadeSpeed));
		}
	}

	/// <summary>
	/// Slot 12 makes FadeOut reload the active scene once the save is written.
	/// </summary>
	public void FadeGame(float speed) {
		teleportIndex = 12;
		SaveGame (false);
		StartCoroutine (FadeOut (speed));
	}

	/// <summary>
	/// Fades the overlay to opaque in the current ambient color, then reloads the scene for
	/// teleportIndex 12 or restores state through Reload. A speed of 0 means fading at 1 per second
	/// and reloading in startup mode, which shows the menu again.
	/// </summary>
	public IEnumerator FadeOut(float speed) {
		bool fadeReload = false;
		isFading = true;
		if (speed == 0) {
			speed = 1.0f;
			fadeReload = true;
		}
		while (fadeImage.color.a < 1) {
			Color fadeColor = currentAmbientColor;
			// Alpha rises by speed per second: at 0.5, a full fade from clear takes two seconds.
			fadeAlpha += speed * Time.deltaTime;
			fadeAlpha = Mathf.Clamp01 (fadeAlpha);
			fadeColor.a = fadeAlpha;
			fadeImage.color = fadeColor;			
			yield return new WaitForEndOfFrame ();
		}
		yield return new WaitUntil (() => fadeImage.color.a == 1);
		if (teleportIndex == 12) {
			SceneManager.LoadScene (SceneManager.GetActiveScene ().name);
		} else {
			StartCoroutine (Reload (fadeReload));
		}
	}


	/// <summary>
	/// Stores the live position only when quitting while grounded; otherwise it stores the position
	/// of the pending teleport slot.
	/// </summary>
	public void SaveGame(bool quit) {
		if (playerControl.isGrounded && quit) {
			SaveControl.control.playerPosition = player.transform.position;
		} else {
			SaveControl.control.playerPosition = teleportPositions [teleportIndex];
		}
		
		// Only the first seven unlocks are stored.
		System.Array.Copy (teleportUnlocks, 0, SaveControl.control.slabUnlocks, 0, 7);
		
		SaveControl.control.isIndoors = isIndoors;
		SaveControl.control.floatingcityPosition = floatingCity.transform.position;
		
		SaveControl.control.currentAmbient = playerControl.currentAmbient;
		SaveControl.control.Save (false);
	}
	
	/// <summary>
	/// Loads the save and starts Reload in startup mode, which ends at the start menu.
	/// </summary>
	public void LoadGame() {
		SaveControl.control.Load ();
		StartCoroutine (Reload (true));
	}

	/// <summary>
	/// Overwrites the keys of the three inspector gradients from the color fields. Sun keys run
	/// from 0 to 0.8 and horizon keys from 0.1 to 0.9, so times outside those ranges get the end
	/// color; the ambient keys span 0 to 1.
	/// </summary>
	void SetupGradient() {
		//Sun Colors
		GradientColorKey[] gck1 = new GradientColorKey[7];
		GradientAlphaKey[] gak1 = new GradientAlphaKey[7];
		gck1 [0].color = nightSunColor;
		gck1 [0].time = 0.0f;
		gck1 [1].color = nightSunColor;
		gck1 [1].time = 0.2f;
		gck1 [2].color = sunriseSunColor;
		gck1 [2].time = 0.3f;
		gck1 [3].color = morningSunColor;
		gck1 [3].time = 0.4f;
		gck1 [4].color = noonSunColor;
		gck1 [4].time = 0.5f;
		gck1 [5].color = sunriseSunColor;
		gck1 [5].time = 0.7f;
		gck1 [6].color = nightSunColor;
		gck1 [6].time = 0.8f;	
		
		for (int i = 0; i < gak1.Length; i++) {
			gak1[i].alpha = 1;
		}
		
		
		sunGradient.SetKeys (gck1, gak1);
		
		//Ambient Colors
		GradientColorKey[] gck2 = new GradientColorKey[8];
		GradientAlphaKey[] gak2 = new GradientAlphaKey[8];
		gck2 [0].color = nightAmbientColor;
		gck2 [0].time = 0.0f;
		gck2 [1].color = twilightAmbientColor;
		gck2 [1].time = 0.2f;
		gck2 [2].color = morningAmbientColor;
		gck2 [2].time = 0.3f;
		gck2 [3].color = dayAmbientColor;
		gck2 [3].time = 0.4f;
		gck2[4].color = dayAmbientColor;
		gck2[4].time = 0.6f;
		gck2 [5].color = morningAmbientColor;
		gck2 [5].time = 0.7f;
		gck2 [6].color = twilightAmbientColor;
		gck2 [6].time = 0.8f;
		gck2 [7].color = nightAmbientColor;
		gck2 [7].time = 1.0f;
		
		for (int i = 0; i < gak2.Length; i++) {
			gak2[i].alpha = 1;
		}
		
		ambientGradient.SetKeys (gck2, gak2);
		
		//Horizon Color
		GradientColorKey[] gck3 = new GradientColorKey[8];
		GradientAlphaKey[] gak3 = new GradientAlphaKey[8];
		gck3 [0].color = nightHorizonColor;
		gck3 [0].time = 0.1f;
		gck3 [1].color = twilightHorizonColor;
		gck3 [1].time = 0.2f;
		gck3 [2].color = sunriseHorizonColor;
		gck3 [2].time = 0.25f;
		gck3 [3].color = dayHorizonColor;
		gck3 [3].time = 0.4f;
		gck3 [4].color = dayHorizonColor;
		gck3 [4].time = 0.6f;
		gck3 [5].color = sunriseHorizonColor;
		gck3 [5].time = 0.75f;
		gck3 [6].color = twilightHorizonColor;
		gck3 [6].time = 0.8f;
		gck3 [7].color = nightHorizonColor;
		gck3 [7].time = 0.9f;
		
		for (int i = 0; i < gak3.Length; i++) {
			gak3[i].alpha = 1;
		}
		
		horizonGradient.SetKeys (gck3, gak3);
		
	}
	
	/// <summary>
	/// Hides the pause menu and gives back mouse and movement input. Callers that need input off
	/// afterwards must switch it off again, as Reload does.
	/// </summary>
	public void Unpause() {
		pauseMenu.SetActive(false);
		isPaused = false;
		playerControl.mouseinputAble = true;
		playerControl.inputAble = true;
		Cursor.visible = false;
	}
	
	void Update() {
		// Pause is ignored while the startup menu is open, and while the rebind menu is open it
		// does not close.
		if (Sinput.GetButtonDown ("Pause") && startupMenu.activeSelf == false) {
			if (isPaused) {
				if (rebindMenu.activeSelf == false) {
					Unpause();
				}
			} else {
				playerControl.mouseinputAble = false;
				playerControl.inputAble = false;
				pauseMenu.SetActive(true);
				Cursor.visible = true;
				Cursor.lockState = CursorLockMode.None;
				isPaused = true;
			}
		}
		
		
		sunLight.color = sunGradient.Evaluate (timeOfDay);

		outdoorsAmbientColor = ambientGradient.Evaluate (timeOfDay);
		

		
		// At 1.6 the cycle wraps to 0. From 0 to 0.2 the night branch keeps the day skybox with a
		// black top.
		if (timeOfDay >= 1.6) {
			timeOfDay = 0;
			skyboxDay.SetColor("_SkyColor1", Color.black);
			skyboxDay.SetColor("_SkyColor2", Color.black);
					
			RenderSettings.skybox = skyboxDay;
		} else if (timeOfDay > 0.8 || timeOfDay < 0.2) {

            if (timeOfDay > 1.0f) {
                // Tint brightness is 3 minus the distance from 1.3 in tenths, capped at 1: 0 at
                // 1.0, 0.5 at 1.05, full from 1.1 to 1.5, and back to 0 at 1.6.
                Color nightColor = Color.HSVToRGB(0.0f, 0.0f, Mathf.Min(3.0f - Mathf.Abs((1.3f - timeOfDay) / 0.1f), 1f));
                skyboxNight.SetColor("_Tint", nightColor);

                RenderSettings.skybox = skyboxNight;

                // Turn on Night Emission
                if (timeOfDay > 1.1 && timeOfDay < 1.5) {
                    glowingLeaves.SetColor("_EmissionColor", glowingLeavesColor);
                    glowingWindows.SetColor("_EmissionColor", glowingWindowsColor);
                } else if (timeOfDay < 1.1) {
                    glowingLeaves.SetColor("_EmissionColor", Color.Lerp(Color.black, glowingLeavesColor, (timeOfDay - 1f) / 0.1f));
                    glowingWindows.SetColor("_EmissionColor", Color.Lerp(Color.black, glowingWindowsColor, (timeOfDay - 1f) / 0.1f));
                } else if (timeOfDay > 1.5) {
                    glowingLeaves.SetColor("_EmissionColor", Color.Lerp(glowingLeavesColor, Color.black, (timeOfDay - 1.5f) / 0.1f));
                    glowingWindows.SetColor("_EmissionColor", Color.Lerp(glowingWindowsColor, Color.black, (timeOfDay - 1.5f) / 0.1f));
                }
            } else {
                RenderSettings.skybox = skyboxDay;

				skyboxDay.SetColor ("_SkyColor1", Color.black);
				skyboxDay.SetColor ("_SkyColor2", horizonGradient.Evaluate (timeOfDay));
                // Turn off Night Emission
                glowingLeaves.SetColor("_EmissionColor", Color.black);
                glowingWindows.SetColor("_EmissionColor", Color.black);
            }
            // Night advances at nightSpeed, which with the default values is twice the day rate,
            // and the moon stays at full intensity.
            timeOfDay += Time.deltaTime * nightSpeed;
			moonLight.intensity = fullMoonlight;
		} else {
			glowingLeaves.SetColor("_EmissionColor", Color.black);
			glowingWindows.SetColor("_EmissionColor", Color.black);

			// Sun pitch is timeOfDay*360-90: 0 degrees at 0.25, 90 at 0.5 and 180 at 0.75.
			sunObject.transform.localRotation = Quaternion.Euler (timeOfDay * 360 - 90, 0, -25.975f);
			timeOfDay += Time.deltaTime * daySpeed;




			RenderSettings.skybox = skyboxDay;
			skyboxDay.SetColor ("_SkyColor2", horizonGradient.Evaluate (timeOfDay));

			// The sky top color sits 80% of the way from the ambient color to zenithColor.
			Color dayColor = Color.Lerp(outdoorsAmbientColor, zenithColor, 0.8f);

			if (timeOfDay > 0.7) {
				// The moon ramps from 0 at 0.7 to full at 0.8 (0.3 at 0.75) while the sky top
				// darkens to black.
				moonLight.intensity = fullMoonlight * 10 * (timeOfDay - 0.7f);
				skyboxDay.SetColor("_SkyColor1", Color.Lerp(dayColor, Color.black,(timeOfDay - 0.7f) / 0.1f));
			} else if (timeOfDay < 0.3) {
				// Mirrored at dawn: the moon falls from full at 0.2 to 0 at 0.3 as the sky top
				// brightens.
				moonLight.intensity = fullMoonlight * 10 * (0.3f - timeOfDay);
				skyboxDay.SetColor ("_SkyColor1", Color.Lerp(Color.black, dayColor, (timeOfDay - 0.2f) / 0.1f));
			} else {
				moonLight.intensity = 0;
				skyboxDay.SetColor("_SkyColor1", dayColor);
				// Takes back half of this frame's advance, so 0.3 to 0.7 passes at half speed.
				timeOfDay -= Time.deltaTime * daySpeed / 2;
			}
		}
		
		
		if (isIndoors) {
			currentAmbientColor = indoorsAmbientColor;
		} else {
			currentAmbientColor = outdoorsAmbientColor;
		}
		if (currentAmbientColor != RenderSettings.ambientLight) {
			// Closes a fraction indoorTransitionSpeed*deltaTime of the gap each frame; at 0.1 and
			// 60 fps that is about 0.17%, so changes ease in slowly.
			RenderSettings.ambientLight = Color.Lerp (RenderSettings.ambientLight, currentAmbientColor, indoorTransitionSpeed * Time.deltaTime);
		}
		if (RenderSettings.fogColor != RenderSettings.ambientLight) {
			// Fog color follows the ambient light.
			RenderSettings.fogColor = RenderSettings.ambientLight;
		}
		// Copies the clock into the save each frame, so any later Save includes it.
		SaveControl.control.timeOfDay = timeOfDay;
	}
}
