/*
 * Runs a third-person character's movement, camera, animation and audio. Each Update reads look
 * and move input, places the camera (an orbit with collision pull-in, or a zoomed telescope view),
 * turns the body toward the input, then runs one of three movement states: grounded, climbing, or
 * airborne and gliding. It writes the result into `speed`, then raycasts and Rigidbody sweeps set
 * isGrounded and isClimbing for the next frame; FixedUpdate copies `speed` onto the Rigidbody. The
 * states share the flags isGrounded, isClimbing, isGliding, inputAble and inCutscene, along with
 * Animator parameters. Coroutines fade audio sources, time the glide boost and flap sound, and
 * lock input briefly. Start must cache its components before Update runs.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class PlayerControl : MonoBehaviour {

    public float walkSpeed = 3;
    public float lanternSpeed = 1;
    /// <summary>
    /// Current ground speed. It scales the move axes and is eased toward walkSpeed, or 1.5 times
    /// walkSpeed while sprinting, in the grounded branch.
    /// </summary>
    float movementSpeed = 3;
    /// <summary>
    /// Pitch is clamped to the range from -vertRange - 60 up to vertRange, so the default of 35
    /// allows -95 to 35 degrees.
    /// </summary>
    public float vertRange = 35;
    public float jumpSpeed = 5;
    public float jumpCD = 2;
    /// <summary>
    /// Slots 0 to 3 take the first four SkinnedMeshRenderers found under playerModel, and slot 4
    /// takes the lantern's MeshRenderer. All are toggled together by EnablePlayerMesh.
    /// </summary>
    public Component[] playerMesh = new Component[5];
    private Rigidbody rb;
    /// <summary>
    /// Accumulated look pitch in degrees, fed by mouse input and, while the telescope is held, by
    /// the move axes.
    /// </summary>
    public float rotVert;
    /// <summary>
    /// Vertical velocity carried between frames. Gravity, jumps, dives and rises modify it, and it
    /// is copied into speed.y whenever the player is not grounded and not climbing.
    /// </summary>
    public float velVert;
    public float rotHoriz;
    /// <summary>
    /// Counts down in Update. While it is above zero, grounded frames neither reset velVert nor
    /// snap speed.y downward, so a jump can leave the ground.
    /// </summary>
    public float jumpTimer;
    RaycastHit hitInfo;
    public GameObject cameraTarget;
    public GameObject playerModel;
    public float gravDefault = -15;
	public float gravGlide = -5;
	public float rotateSpeed = 10;
    public float rotateSpeedGliding = 2;
    public float camDistanceMax = 20;
    /// <summary>
    /// When the collision-adjusted camera distance falls below this value, the player model is
    /// hidden so the camera does not clip into it.
    /// </summary>
    public float camDistanceMin;
    public float camScrollSpeed = -5;
    /// <summary>
    /// Desired orbit distance, used as a multiplier on offset. camDistanceCollide is the value
    /// actually used after walls pull the camera in.
    /// </summary>
    float camDistance = 10;
    float camDistanceCollide;
    /// <summary>
    /// Compared as a string against "Default", "FirstPerson" and "Cutscene" to pick the camera
    /// branch in Update.
    /// </summary>
    public string cameraMode = "Default";
    public bool cameraSmoothing = false;
    Vector3 cameraVelocity;
    /// <summary>
    /// Orbit distance saved on entering the telescope and restored on leaving it, because
    /// first-person mode drives camDistance toward zero.
    /// </summary>
    float savedCamDistance;
    public GameObject telescopeOverlay;
    public bool isGliding = false;
    public float diveSpeed = 30;
    /// <summary>
    /// Built up while diving, spent while rising, and turned into extra forward glide speed when a
    /// flap fires. It is reset to 0 on landing or when a climb starts.
    /// </summary>
    public float diveEnergy = 0;
    /// <summary>
    /// Target forward speed while gliding. It is set to glideSpeed on entering the glide, doubled
    /// during a dive or rise, and raised by diveEnergy on a flap.
    /// </summary>
    public float glideVel = 5;
    public float glideSpeed = 5;
    Vector3 glideMovement;
    public GameObject[] glideParticles;
    /// <summary>
    /// Second material of the first glide particle object. Its _TintColor alpha is faded to show or
    /// hide the dive trail.
    /// </summary>
    Material glideParticleMat;
    /// <summary>
    /// Cooldown after letting go of a wall. A new climb can only start once it reaches zero, so the
    /// player is not grabbed straight back onto the same wall.
    /// </summary>
    float climbTimer;
    public float climbStaminaMax = 100;
    /// <summary>
    /// Shared by climbing (drained at 3 per second) and sprinting (drained at 30 per second). It
    /// regenerates at 15 per second on the ground when not sprinting.
    /// </summary>
    float climbStamina = 100;
    /// <summary>
    /// Last wall normal seen while climbing. It is used to push the player away from the wall on
    /// release.
    /// </summary>
    Vector3 climbNormal;
    RaycastHit climbHit;
    public RectTransform staminaBar;
	public Animator gliderAnim;
    public AnimatorStateInfo currentAnimState;
    /// <summary>
    /// Camera pullback per unit of distance. At camDistance 10 the unrotated pullback is (0, 3,
    /// -9).
    /// </summary>
    Vector3 offset;
    float glideBlend;
    public GameObject lanternObject;
    public GameObject lanternBelt;
    public GameObject lanternHand;
    Light lanternLight;
    public bool isGrounded;
    public bool isClimbing;
    public float slopeLimit = 45;
    public float slideFriction = -5;
    float yRot;
    RaycastHit sweepHit;
    RaycastHit groundHit;
    public bool inputAble;
    public bool mouseinputAble = true;
    float sideSpeed;
	float forwardSpeed;
	/// <summary>
	/// Velocity built in Update and applied to the Rigidbody in FixedUpdate.
	/// </summary>
	Vector3 speed;
    public Vector3 cutsceneDestination;
	public bool inCutscene;
    public GameObject astrolabeBone;
    public GameObject ambientAudioObject;
    AudioSource ambientAudio;
    public float ambientVolume = 0.2f;
    public AudioClip[] ambientClips;
    /// <summary>
    /// Countdown to the next random music clip. It only runs while the ambient index is 0 or 7 and
    /// the player has control.
    /// </summary>
    float soundTimer;
    public AudioClip[] musicClips;
    public GameObject musicClipObject;
    public AudioClip flapSound;
    /// <summary>
    /// Handle of the running flap-sound coroutine, so a new flap can stop the previous one before
    /// starting again.
    /// </summary>
    Coroutine glideFlapSound;
    AudioSource clipAudio;
    public int currentAmbient;
    bool musicPlaying;
    /// <summary>
    /// Non-null while a dive wind AudioSource exists. Update checks it so only one DiveStart is
    /// started, and uses it to decide whether DiveEnd is needed.
    /// </summary>
    AudioSource diveAudio;
    Coroutine diveAudioCor;

    void Start()
    {
        // The Animator is expected on the first child of the first child of this object.
        gliderAnim = transform.GetChild(0).GetChild(0).GetComponent<Animator>();
        glideParticleMat = glideParticles[0].GetComponent<Renderer>().materials[1];
        offset = new Vector3(0, 0.3f, -0.9f);
        Cursor.lockState = CursorLockMode.Locked;
        Cursor.visible = false;
        rb = GetComponent<Rigidbody>();
        // Copies exactly four renderers, including inactive ones. Array.Copy throws if fewer than
        // four SkinnedMeshRenderers exist under playerModel.
        System.Array.Copy(playerModel.transform.GetComponentsInChildren(typeof(SkinnedMeshRenderer), true), playerMesh, 4);
        playerMesh[4] = lanternObject.GetComponent<MeshRenderer>();
        lanternLight = lanternObject.transform.GetComponentInChildren<Light>();
        ambientAudio = ambientAudioObject.GetComponent<AudioSource>();
        clipAudio = musicClipObject.GetComponent<AudioSource>();
        // The first random music clip can play five seconds after control begins.
        soundTimer = 5;
    }

    /// <summary>
    /// Shows or hides every renderer in playerMesh and the astrolabe object together. Each slot is
    /// tried as a SkinnedMeshRenderer first, then as a MeshRenderer. It is used for telescope mode
    /// and when the camera gets too close.
    /// </summary>
    void EnablePlayerMesh(bool enableBool)
    {
        astrolabeBone.SetActive(enableBool);
        foreach (Component mesh in playerMesh)
        {
            SkinnedMeshRenderer skinnedMesh = mesh.transform.GetComponent<SkinnedMeshRenderer>();
            if (skinnedMesh != null)
                skinnedMesh.enabled = enableBool;
            else
            {
                MeshRenderer meshRenderer = mesh.transform.GetComponent<MeshRenderer>();
                if (meshRenderer != null)
                    meshRenderer.enabled = enableBool;
            }
        }
    }

    void Update()
    {
        // Fades a new ambient source in at 0.1 volume per second until it reaches ambientVolume.
        // For example, going from 0 to 0.2 takes two seconds. CrossfadeAmbient relies on this to
        // complete its crossfade.
        if (ambientAudio.volume < ambientVolume)
            ambientAudio.volume = Mathf.Min(ambientAudio.volume + (Time.deltaTime * 0.1f), ambientVolume);
        // The bar is 42 units wide at full stamina, so 50 out of 100 stamina gives a width of 21.
        staminaBar.sizeDelta = new Vector2(climbStamina / climbStaminaMax * 42, staminaBar.sizeDelta.y);
        // The bar's parent is shown only while stamina is below its maximum.
        if (climbStamina < climbStaminaMax)
            staminaBar.transform.parent.gameObject.SetActive(true);
        else
            staminaBar.transform.parent.gameObject.SetActive(false);
        if (climbTimer > 0)
            climbTimer -= Time.deltaTime;
        if (jumpTimer > 0)
            jumpTimer -= Time.deltaTime;
        if (inputAble && !inCutscene)
        {
            if (currentAmbient == 0 || currentAmbient == 7)
            {
                if (soundTimer > 0)
                    soundTimer -= Time.deltaTime;
                else
                {
                    // After a clip starts, the next one is scheduled between 180 and 250 seconds
                    // later.
                    soundTimer = Random.Range(180f, 250f);
                    // The int overload of Random.Range excludes its upper bound, so any clip can be
                    // picked.
                    clipAudio.clip = musicClips[Random.Range(0, musicClips.Length)];
                    clipAudio.Play();
                }
            }
        }

        // Layer-0 state is sampled once here and reused for the rest of the frame. Lantern code
        // queries layer 1 separately.
        currentAnimState = gliderAnim.GetCurrentAnimatorStateInfo(0);

        if (mouseinputAble)
        {
            rotHoriz += Sinput.GetAxis("Look Horizontal");
            rotVert -= Sinput.GetAxis("Look Vertical");
            rotVert = Mathf.Clamp(rotVert, -vertRange - 60, vertRange);
        }

        if (inputAble)
        {
            // The axes are scaled by movementSpeed, so these values also drive the Move_ Animator
            // floats.
            forwardSpeed = Sinput.GetAxis("Vertical") * movementSpeed;
            sideSpeed = Sinput.GetAxis("Horizontal") * movementSpeed;
        }
        else if (inCutscene)
        {
            // In a cutscene without input, the player is steered toward cutsceneDestination and
            // stops once within 1 unit of it.
            if (Vector3.Distance(cutsceneDestination, transform.position) > 1)
            {
                Vector3 relMove = cutsceneDestination - transform.position;
                // This is the inverse of the camera's flattened yaw. Multiplying the world offset
                // by it gives a camera-relative direction, whose z becomes forward input and x
                // becomes side input. The later rotation code maps these back to world space the
                // same way.
                Quaternion cameraRot = Quaternion.Inverse(Quaternion.LookRotation(Vector3.Normalize(new Vector3(Camera.main.transform.forward.x, 0, Camera.main.transform.forward.z))));
                Vector3 moveDirection = Vector3.Normalize(cameraRot * relMove);
                forwardSpeed = moveDirection.z;
                sideSpeed = moveDirection.x;
            }
            else
            {
                forwardSpeed = 0;
                sideSpeed = 0;
            }
		}
        else
        {
            forwardSpeed = 0;
            sideSpeed = 0;
        }
        gliderAnim.SetFloat("Move_Forward", forwardSpeed);
        gliderAnim.SetFloat("Move_Side", sideSpeed);


        //TELESCOPE----------------------

        if (Sinput.GetButton("Telescope") && inputAble)
        {
            // While the telescope is held, the move axes also steer the view, and movement is
            // zeroed.
            rotHoriz += Sinput.GetAxis("Horizontal");
            rotVert -= Sinput.GetAxis("Vertical");
            rotVert = Mathf.Clamp(rotVert, -vertRange - 60, vertRange);
            forwardSpeed = 0;
            sideSpeed = 0;
            // The telescope view can only be entered on the ground. The return skips the rest of
            // this frame, so speed keeps its last value until the next frame.
            if (cameraMode != "FirstPerson" && isGrounded && !inCutscene)
            {
                cameraMode = "FirstPerson";
                telescopeOverlay.SetActive(true);
                EnablePlayerMesh(false);
                savedCamDistance = camDistance;
                return;
            }
        }
        else if (cameraMode != "Default" && !inCutscene)
        {
            cameraMode = "Default";
            telescopeOverlay.SetActive(false);
            inputAble = true;
            EnablePlayerMesh(true);
            camDistance = savedCamDistance;
        }

        Quaternion horizRot = Quaternion.Euler(rotVert + 200, rotHoriz, 0);

        if (cameraMode == "Default")
        {
            //CAMERA MOVEMENT----------------
            camDistance = Mathf.Clamp(camDistance, camDistanceMin, camDistanceMax);
            // Eases the field of view back to 60 after the telescope's 20.
            if (Camera.main.fieldOfView < 60)
                Camera.main.fieldOfView = Mathf.Lerp(Camera.main.fieldOfView, 60, Time.deltaTime * 4);

            RaycastHit hit;
            Vector3 cameraPullback = (horizRot * -(offset * camDistance));
            // Casts from the camera target along the pullback on layer mask 1, ignoring triggers,
            // with 0.8 extra reach. A hit pulls the camera in to 0.8 short of the surface; for
            // example, a hit at 6 gives camDistanceCollide 5.2. The second cast rechecks the
            // shortened path.
            if (Physics.Raycast(cameraTarget.transform.position, cameraPullback, out hit, cameraPullback.magnitude + 0.8f, 1, QueryTriggerInteraction.Ignore))
            {
                camDistanceCollide = Mathf.Clamp(hit.distance - 0.8f, 0, camDistanceMax);
                cameraPullback = (horizRot * -(offset * camDistanceCollide));
                if (Physics.Raycast(cameraTarget.transform.position, cameraPullback, out hit, cameraPullback.magnitude + 0.8f, 1, QueryTriggerInteraction.Ignore))
                {
                    camDistanceCollide = Mathf.Clamp(hit.distance - 0.8f, 0, camDistanceMax);
                }
            }
            else
            {
                // With nothing in the way, the distance eases back out toward camDistance at a
                // rate of 5 per second instead of jumping.
                camDistanceCollide = Mathf.Lerp(camDistanceCollide, camDistance, Time.deltaTime * 5);
            }
            if (cameraSmoothing == true)
            {
                // In smoothing mode the position comes from the camera's current forward and
                // camDistance, so collision results are not used.
                Vector3 posNoZ = (Quaternion.Inverse(horizRot)) * ((Camera.main.transform.forward) * camDistance);
                Camera.main.transform.position = cameraTarget.transform.position - (horizRot * (offset + posNoZ));
            }
            else
            {
                Camera.main.transform.position = cameraTarget.transform.position - (horizRot * (offset * camDistanceCollide));
            }
            Camera.main.transform.LookAt(cameraTarget.transform);
            // Only slot 0 is checked before re-enabling, which avoids toggling every renderer each
            // frame.
            if (camDistanceCollide < camDistanceMin)
            {
                EnablePlayerMesh(false);
            }
            else if (!playerMesh[0].transform.GetComponent<SkinnedMeshRenderer>().enabled)
            {
                EnablePlayerMesh(true);
            }
        }
        else if (cameraMode == "FirstPerson")
        {
            // Zooms in by easing camDistance toward zero and the field of view toward 20 at rate
            // 4. Once the distance is not above zero, both are set exactly.
            if (camDistance <= 0)
            {
                camDistance = 0;
                Camera.main.fieldOfView = 20;
            }
            else
            {
                camDistance = Mathf.Lerp(camDistance, 0.0f, Time.deltaTime * 4);
                Camera.main.fieldOfView = Mathf.Lerp(Camera.main.fieldOfView, 20, Time.deltaTime * 4);
            }
            Camera.main.transform.position = cameraTarget.transform.position;
            // The telescope pitch adds 30 degrees to rotVert, and the rotation eases in at rate
            // 10.
            Quaternion teleRotation = Quaternion.Euler(rotVert + 30, rotHoriz, 0);
            Camera.main.transform.rotation = (Quaternion.Lerp(Camera.main.transform.rotation, teleRotation, Time.deltaTime * 10));
        }
        else if (cameraMode == "Cutscene")
        {

        }

        //PLAYER ROTATION----------------
        Vector3 forward = Vector3.Normalize(new Vector3(Camera.main.transform.forward.x, 0, Camera.main.transform.forward.z));
        // Flattened camera axes used to map input into world directions for rotation and cutscene
        // walking.
        Vector3 right = Vector3.Normalize(new Vector3(Camera.main.transform.right.x, 0, Camera.main.transform.right.z));
        // Removes any roll left over from banking while gliding once the player is on the ground.
        if (isGrounded)
            if (transform.rotation.eulerAngles.z != 0)
                transform.rotation = Quaternion.Euler(transform.rotation.eulerAngles.x, transform.rotation.eulerAngles.y, 0);
        // With no input, the model's bank eases back to level while gliding and snaps back
        // otherwise.
        if (forwardSpeed == 0 && sideSpeed == 0)
        {
            if (isGliding)
                playerModel.transform.localRotation = Quaternion.Lerp(playerModel.transform.localRotation, Quaternion.identity, Time.deltaTime * rotateSpeedGliding);
            else
                playerModel.transform.localRotation = Quaternion.identity;
        }
        else
        {
            // The input direction is rotated by the camera's yaw, so pushing forward always faces
            // away from the camera.
            Vector3 inputVect = Vector3.Normalize(new Vector3(sideSpeed, 0, forwardSpeed));
            Quaternion newLookRotation = Quaternion.LookRotation(Quaternion.LookRotation(forward) * inputVect);
            if (isGliding)
            {
                // Backward input while gliding is mirrored so the glider does not turn around. The
                // braking happens later, where speed eases toward zero.
                if (forwardSpeed < 0)
                {
                    inputVect = Vector3.Normalize(new Vector3(sideSpeed, 0, -forwardSpeed));
                    newLookRotation = Quaternion.LookRotation(Quaternion.LookRotation(forward) * inputVect);
                }

                // Measures the yaw between the current heading and the target. Angles within 5
                // degrees of zero count as zero, and angles above 180 become negative. The result
                // is clamped to plus or minus 70 and used as the model's roll, so turns bank: a
                // 320-degree difference gives -40 degrees of roll.
                Quaternion yAngleRot = Quaternion.Inverse(newLookRotation) * transform.rotation;
                float clampYAngle;
                if (yAngleRot.eulerAngles.y > 355 || yAngleRot.eulerAngles.y < 5)
                {
                    clampYAngle = 0;
                }
                else
                {
                    if (yAngleRot.eulerAngles.y > 180)
                    {
                        clampYAngle = yAngleRot.eulerAngles.y - 360;
                    }
                    else
                    {
                        clampYAngle = yAngleRot.eulerAngles.y;
                    }
                }
                clampYAngle = Mathf.Clamp(clampYAngle, -70, 70);
                Quaternion yAngleToZAngle = Quaternion.Euler(0, 0, clampYAngle);
                // While gliding, the body turns at the slower rotateSpeedGliding rate.
                transform.rotation = Quaternion.Lerp(transform.rotation, newLookRotation, Time.deltaTime * rotateSpeedGliding);
                playerModel.transform.localRotation = Quaternion.Lerp(playerModel.transform.localRotation, yAngleToZAngle, Time.deltaTime * rotateSpeedGliding);
            }
            else if (!isClimbing && !isGliding)
            {
                transform.rotation = Quaternion.Lerp(transform.rotation, newLookRotation, Time.deltaTime * rotateSpeed);
                playerModel.transform.localRotation = Quaternion.identity;
            }
            else if (isClimbing)
            {
                playerModel.transform.localRotation = Quaternion.identity;
            }
        }

        // Touching ground ends gliding and climbing and clears glide energy. velVert is held at
        // one frame of default gravity unless the jump timer is running.
        if (isGrounded)
        {
            isClimbing = false;
            glideVel = 0;
            diveEnergy = 0;
            if (jumpTimer <= 0)
                velVert = gravDefault * Time.deltaTime;
            isGliding = false;
            // Landing from a dive fires Dive_Land and returns, skipping the rest of this frame,
            // including the ground raycasts.
            if (currentAnimState.IsName("Gliding_Tree") && gliderAnim.GetFloat("Glide_Blend") < 0)
            {
                gliderAnim.SetTrigger("Dive_Land");
                return;
            }
            else
            {
                gliderAnim.SetFloat("Glide_Blend", 0);
            }
            gliderAnim.SetBool("Grounded_Tree", true);
            gliderAnim.SetBool("Gliding_Tree", false);

            float currentWalkBlend = gliderAnim.GetFloat("Walk_Blend");
            float currentLanternBlend = gliderAnim.GetFloat("Lantern_Blend");

            float blendSpeed = 3f;

            // Walk_Blend reads 0 for idle, 1 for walk and 2 for sprint, and rises at 3 per second.
            // Sprinting needs stamina and drains it at 30 per second.
            if ((forwardSpeed != 0 || sideSpeed != 0) && (currentWalkBlend < 2 || currentLanternBlend < 1))
            {
                if (Sinput.GetButton("Sprint") && climbStamina > 0)
                {
                    gliderAnim.SetFloat("Walk_Blend", Mathf.Min(currentWalkBlend + (blendSpeed * Time.deltaTime), 2));
                    climbStamina -= Time.deltaTime * 30;
                }
                else
                {
                    gliderAnim.SetFloat("Walk_Blend", Mathf.Min(currentWalkBlend + (blendSpeed * Time.deltaTime), 1));
                }
            }
            else if (forwardSpeed == 0 && sideSpeed == 0)
            {
                if (currentWalkBlend > 0 || currentLanternBlend > 0)
                {
                    // With no input, the walk blend falls twice as fast as it rises.
                    gliderAnim.SetFloat("Walk_Blend", Mathf.Max(currentWalkBlend - (blendSpeed * 2f * Time.deltaTime), 0));
                }
            }

            // Raising the lantern needs Lantern held while not sprinting (walk blend at most 1).
            // The light's range grows at 50 per second, up to 25.
            if (inputAble && Sinput.GetButton("Lantern") && currentLanternBlend < 1 && gliderAnim.GetBool("Grounded_Tree") && currentWalkBlend <= 1)
            {
                gliderAnim.SetFloat("Lantern_Blend", Mathf.Min(currentLanternBlend + (blendSpeed * Time.deltaTime), 1));
                lanternLight.transform.GetChild(0).gameObject.SetActive(true);
                lanternLight.range = Mathf.Min(lanternLight.range + (50 * Time.deltaTime), 25);
            }
            else if (currentLanternBlend > 0)
            {
                lanternLight.transform.GetChild(0).gameObject.SetActive(false);
                gliderAnim.SetFloat("Lantern_Blend", Mathf.Max(currentLanternBlend - (blendSpeed * 2f * Time.deltaTime), 0));
            }

            // The lantern is moved to the hand bone. At full blend the light range pulses between
            // 20 and 30 on a sine wave.
            if (inputAble && Sinput.GetButton("Lantern") && gliderAnim.GetBool("Grounded_Tree") && currentWalkBlend <= 1)
            {
                lanternObject.transform.parent = lanternHand.transform;
                lanternObject.transform.localPosition = new Vector3(0, 0, -0.024f);
                lanternObject.transform.localRotation = Quaternion.Euler(181.454f, 0, 0);
                gliderAnim.SetBool("Lantern_Equip", true);
                if (currentLanternBlend == 1)
                {
                    lanternLight.range = 25 + Mathf.Sin(Time.time * 2) * 5;
                }
            }
            else
            {
                if (Sinput.GetButton("Sprint") && climbStamina > 0 && !Sinput.GetButton("Lantern"))
                    movementSpeed = Mathf.Lerp(movementSpeed, walkSpeed * 1.5f, Time.deltaTime);
                else
                    movementSpeed = Mathf.Lerp(movementSpeed, walkSpeed, Time.deltaTime);
                gliderAnim.SetBool("Lantern_Equip", false);
                lanternLight.range = Mathf.Max(lanternLight.range - (50 * Time.deltaTime), 0);
                // The lantern goes back to the belt only once Animator layer 1 reaches its "None"
                // state, so the put-away animation can finish first.
                if (gliderAnim.GetCurrentAnimatorStateInfo(1).IsName("None"))
                {
                    gliderAnim.SetFloat("Lantern_Blend", 0);
                    lanternObject.transform.parent = lanternBelt.transform;
                    lanternObject.transform.localPosition = new Vector3(-0.077f, 0.009f, -0.002f);
                    lanternObject.transform.localRotation = Quaternion.Euler(-14.241f, -173.057f, 175.145f);

                }
            }
            // A jump sets a 0.075-second jumpTimer so the grounded snap does not cancel velVert.
            // With jumpSpeed 5, the jump speed is 7.5.
            if (Sinput.GetButtonDown("Jump") && inputAble)
            {
                jumpTimer = 0.075f;
                gliderAnim.SetTrigger("Jump");
                velVert = jumpSpeed * 1.5f;
                isGrounded = false;
            }
        }
        else if (isClimbing)
        {
            
            // While climbing, the lantern blend is forced to zero every frame.
            gliderAnim.SetFloat("Lantern_Blend", 0);
            if (climbStamina > 0)
            {
                // Dive or Interact lets go. The player is pushed 10 units per second along the
                // wall normal, and climbTimer blocks grabbing again for one second.
                if (Sinput.GetButtonDown("Dive") || Sinput.GetButtonDown("Interact"))
                {
                    isClimbing = false;
                    speed = climbNormal * 10;
                    climbTimer = 1;
                }
                else if (!Physics.Raycast(transform.position + transform.up, new Vector3(transform.forward.x, 0, transform.forward.z), 2.5f, 1, QueryTriggerInteraction.Ignore) && forwardSpeed > 0)
                {
                    gliderAnim.SetTrigger("Jump");
                    climbTimer = 2f;
                    jumpTimer = 0.05f;
                    speed = climbNormal;
                    velVert = jumpSpeed * 2;
                    StartCoroutine(StopMovement(0.3f));
                    isClimbing = false;
                }
                else if (Physics.Raycast(transform.position, transform.forward, out climbHit, 2f, 1, QueryTriggerInteraction.Ignore))
                {
                    if (Vector3.Angle(Vector3.up, climbHit.normal) > slopeLimit)
                    {
                        climbNormal = climbHit.normal;
                        // Turns the player to face into the wall. The constant 1 along forward
                        // keeps the player pressed against it, while forward and side input move
                        // up at half rate and sideways at one third.
                        transform.rotation = Quaternion.Lerp(transform.rotation, Quaternion.LookRotation(-climbHit.normal), Time.deltaTime * 10);
                        speed = (transform.up * forwardSpeed/2) + (transform.right * sideSpeed/3) + (transform.forward * 1);
                        climbStamina -= Time.deltaTime * 3;
                        velVert = speed.y;
                    }
                }
                else
                {
                    isClimbing = false;
                    speed = climbNormal * 10;
                    climbTimer = 1;
                }
                if (!currentAnimState.IsName("Climbing_Tree"))
                {
                    gliderAnim.SetTrigger("Enter_Climb");
                }
                else
                {
                    gliderAnim.ResetTrigger("Enter_Climb");
                }
                gliderAnim.SetBool("Grounded_Tree", false);
                gliderAnim.SetBool("Gliding_Tree", false);
            }
            else
            {
                isClimbing = false;
                speed = climbNormal * 10;
                climbTimer = 1;
            }
        }
        else if (!isGliding && !isClimbing && !isGrounded)
        {
            if (gliderAnim.GetCurrentAnimatorStateInfo(1).IsName("None"))
            {
                gliderAnim.SetFloat("Lantern_Blend", 0);
                lanternObject.transform.parent = lanternBelt.transform;
                lanternObject.transform.localPosition = new Vector3(-0.077f, 0.009f, -0.002f);
                lanternObject.transform.localRotation = Quaternion.Euler(-14.241f, -173.057f, 175.145f);

            }
            velVert += gravDefault * Time.deltaTime;
            // Because && binds tighter than ||, gliding starts on a fresh Jump press, or on a held
            // Jump once velVert is 4 or lower. Both cases need jumpTimer to have expired, and
            // jumpTimer is then set to jumpCD.
            if (Sinput.GetButtonDown("Jump") && (jumpTimer <= 0) || Sinput.GetButton("Jump") && velVert <= 4 && (jumpTimer <= 0))
            {
                jumpTimer = jumpCD;
                if (!currentAnimState.IsName("Gliding_Tree") && !gliderAnim.GetBool("Gliding_Tree"))
                    gliderAnim.SetBool("Gliding_Tree", true);
                StartCoroutine(GlideEntryJump());
            }
        }

        // isGliding only becomes true once the Animator has actually reached the Gliding_Tree
        // state, not at the moment Jump is pressed.
        if (currentAnimState.IsName("Gliding_Tree") && !isGliding && !isGrounded && !isClimbing)
        {
            glideVel = glideSpeed;
            isGliding = true;
        }

        if (isGliding)
        {
            // Fades the dive trail out while diveEnergy is 20 or less, or while rising or
            // flapping. It is disabled once its alpha reaches 0 and neither Rise nor a flap is
            // active.
            if ((diveEnergy <= 20 || Sinput.GetButton("Rise") || currentAnimState.IsName("Glide_Flap")) && glideParticles[0].activeSelf == true)
            {
                Color particleColor = glideParticleMat.GetColor("_TintColor");
                particleColor.a = Mathf.Max(Mathf.Lerp(particleColor.a, -0.05f, Time.deltaTime * 10), 0);
                glideParticleMat.SetColor("_TintColor", particleColor);
                if (particleColor.a == 0 && !Sinput.GetButton("Rise") && !currentAnimState.IsName("Glide_Flap"))
                {
                    glideParticles[0].SetActive(false);
                }
            }
            else if (diveEnergy > 20 && glideParticleMat.GetColor("_TintColor").a < 0.02f)
            {
                glideParticles[0].SetActive(true);
                glideParticles[1].SetActive(true);
                glideParticles[2].SetActive(true);
                Color particleColor = glideParticleMat.GetColor("_TintColor");
                particleColor.a = Mathf.Min(Mathf.Lerp(particleColor.a, 0.3f, Time.deltaTime * 0.5f), 0.02f);
                glideParticleMat.SetColor("_TintColor", particleColor);
            }
        }
        else
        {
            // When not gliding, the trail is cleared and all three particle objects are disabled.
            Color particleColor = glideParticleMat.GetColor("_TintColor");
            particleColor.a = 0;
            glideParticleMat.SetColor("_TintColor", particleColor);
            glideParticles[0].SetActive(false);
            glideParticles[1].SetActive(false);
            glideParticles[2].SetActive(false);
        }
        //Gravity Translate
        if (isGliding)
        {
            gliderAnim.SetBool("Grounded_Tree", false);
            gliderAnim.SetBool("Gliding_Tree", true);
            gliderAnim.SetFloat("Lantern_Blend", 0);

            if (velVert > gravGlide)
            {
                velVert += gravDefault * Time.deltaTime;
            }
            else
            {
                velVert += gravGlide * Time.deltaTime;
            }
            if (velVert < gravGlide && !Sinput.GetButton("Dive") && !Sinput.GetButton("Rise"))
            {
                velVert = gravGlide;
            }
            // During a flap the dive blend resets and a stale Flap trigger is cleared.
            if (currentAnimState.IsName("Glide_Flap"))
            {
                gliderAnim.SetFloat("Glide_Blend", 0);
                gliderAnim.ResetTrigger("Flap");
            }
            if (currentAnimState.IsName("Gliding_Tree"))
            {
                float glideBlend = gliderAnim.GetFloat("Glide_Blend");
                // Diving pushes velVert down by diveSpeed per second, capped at -diveSpeed. It
                // builds diveEnergy at the same rate and doubles glideVel. With diveSpeed 30, two
                // seconds of diving stores 60 energy.
                if (Sinput.GetButton("Dive") && !Sinput.GetButton("Rise"))
                {
                    if(glideBlend > -1)
                        gliderAnim.SetFloat("Glide_Blend", Mathf.Max(glideBlend - Time.deltaTime, -1));
                    if (velVert > -diveSpeed)
                        velVert -= diveSpeed * Time.deltaTime;
                    else
                        velVert = -diveSpeed;
                    diveEnergy += diveSpeed * Time.deltaTime;
                    glideVel = glideSpeed * 2;
                    if(diveAudio == null)
                        diveAudioCor = StartCoroutine(DiveStart());
                }
                else if (Sinput.GetButton("Rise") && !Sinput.GetButton("Dive") && diveEnergy > 0)
                {
                    if (glideBlend < 1)
                        gliderAnim.SetFloat("Glide_Blend", Mathf.Min(glideBlend + (2.0f * Time.deltaTime), 1));
                    if (velVert < diveSpeed)
                        velVert += (diveSpeed * 2) * Time.deltaTime;
                    else
                        velVert = diveSpeed;
                    diveEnergy -= diveSpeed * Time.deltaTime;
                    glideVel = glideSpeed * 2;
                    if (diveAudio == null)
                        diveAudioCor = StartCoroutine(DiveStart());
                }
                else if ((!Sinput.GetButton("Dive") && (!Sinput.GetButton("Rise") || (diveEnergy <= 0 && glideBlend != 0)) && (Sinput.GetButtonUp("Dive") || (Sinput.GetButtonUp("Rise") && glideBlend != 0) || (Sinput.GetButton("Rise") && diveEnergy <= 0 && glideBlend != 0))) || (Sinput.GetButtonDown("Jump") && jumpTimer <= 0))
                {
                    jumpTimer = jumpCD;
                    gliderAnim.SetTrigger("Flap");
                    if (Sinput.GetButtonDown("Jump") && inputAble)
                        velVert = jumpSpeed * 2.5f;
                    else
                        glideVel = glideSpeed + (diveEnergy / 5);
                    if (glideFlapSound != null)
                        StopCoroutine(glideFlapSound);
                    glideFlapSound = StartCoroutine(GlideFlapSound());
                    if (diveAudio != null)
                        StartCoroutine(DiveEnd());
                }
                else
                {
                    if (glideBlend > 0)
                    {
                        gliderAnim.SetFloat("Glide_Blend", Mathf.Max(glideBlend - Time.deltaTime, 0));
                    }
                    else if (glideBlend < 0)
                    {
                        gliderAnim.SetFloat("Glide_Blend", Mathf.Min(glideBlend + Time.deltaTime, 0));
                    }
                    if (diveAudio != null)
                        StartCoroutine(DiveEnd());
                }
            }

            // Backward input brakes the glide and bleeds diveEnergy. No input eases speed toward
            // glideVel at rate 1, and forward input at rate 2.
            if (forwardSpeed < 0)
            {
                speed = Vector3.Lerp(speed, Vector3.zero, Time.deltaTime * 2);
                diveEnergy = Mathf.Lerp(diveEnergy, 0, Time.deltaTime);
            }
            else if (forwardSpeed == 0)
            {
                speed = Vector3.Lerp(speed, transform.forward * glideVel, Time.deltaTime);
            }
            else
            {
                speed = Vector3.Lerp(speed, transform.forward * glideVel, Time.deltaTime * 2);
            }
        }
        else if (!isClimbing && !isGliding && inputAble)
        {
            // Walking moves along the model's facing. Normalizing makes the magnitude exactly
            // movementSpeed for any nonzero input and zero otherwise.
            speed = playerModel.transform.forward * Mathf.Min(Mathf.Max(Mathf.Abs(forwardSpeed), Mathf.Abs(sideSpeed)), 1);
            speed = movementSpeed * Vector3.Normalize(speed / movementSpeed);
            if (diveAudio != null)
                StartCoroutine(DiveEnd());
        }
        else if (diveAudio != null)
        {
            StartCoroutine(DiveEnd());
        }

        if (inCutscene)
        {
            // In a cutscene the steering result is replaced by a walk at half walkSpeed along the
            // camera-relative direction. It is zero once the destination is reached.
            speed = forward * forwardSpeed + right * sideSpeed;
            speed = (walkSpeed / 2) * Vector3.Normalize(speed);
        }

        // On the ground, speed.y becomes one frame of gravity to keep the player on the floor.
        // Otherwise velVert is used, except while climbing, where the climb code has already set
        // speed.y.
        if (isGrounded && !Sinput.GetButtonDown("Jump") && jumpTimer <= 0)
        {
            speed.y = gravDefault * Time.deltaTime;
        }
        else
        {
            if (!isClimbing)
                speed.y = velVert;
        }
        
        //Raycasting Begin
        if (!isClimbing)
        {
            // Probes 1.5 units down on layer mask 1, ignoring triggers, to classify the ground.
            if (Physics.Raycast(transform.position, Vector3.down, out groundHit, 1.5f, 1, QueryTriggerInteraction.Ignore))
            {
                if (groundHit.transform.tag == "Parenting_Terrain")
                {
                    // Ground tagged Parenting_Terrain becomes the player's parent, so the player
                    // rides along with it.
                    transform.parent = groundHit.transform;
                }
                if (Vector3.Angle(Vector3.up, groundHit.normal) <= slopeLimit)
                {
                    isGrounded = true;
                }
                else
                    isGrounded = false;
                if (isGrounded)
                {
                    gliderAnim.SetBool("Grounded_Tree", true);
                    isClimbing = false;
                    gliderAnim.ResetTrigger("Dive_Land");
                    gliderAnim.SetBool("Climbing_Tree", false);
                    // Stamina regenerates at 15 per second on the ground while not sprinting.
                    if (!Sinput.GetButton("Sprint") && climbStamina < climbStaminaMax)
                        climbStamina = Mathf.Min(climbStaminaMax, climbStamina + 15f * Time.deltaTime);
                    // When hovering between 1.2 and 1.5 above the ground and facing away from the
                    // slope, speed is projected onto the slope and its upward part capped at
                    // gravDefault / 10 (-1.5 by default). This keeps the player on descending
                    // slopes.
                    if (groundHit.distance > 1.2f && jumpTimer <= 0)
                    {
                        speed = Vector3.ProjectOnPlane(speed, groundHit.normal);
                        if (speed.y > gravDefault / 10 && Vector3.Angle(groundHit.normal, transform.forward) <= 90)
                        {
                            speed.y = gravDefault / 10;
                        }
                    }
                }
                else
                {
                    isClimbing = false;
                    gliderAnim.SetBool("Grounded_Tree", false);
                    gliderAnim.SetBool("Climbing_Tree", false);
                }
                // Sweeps the Rigidbody one frame ahead and slides speed along any surface it would
                // hit.
                if (rb.SweepTest(speed, out sweepHit, speed.magnitude * Time.deltaTime, QueryTriggerInteraction.Ignore))
                {
                    speed = Vector3.ProjectOnPlane(speed, sweepHit.normal);
                }
            }
            else
            {
                // With no ground below, the sweep decides the state. A steep hit starts a climb if
                // a wall lies 2.5 ahead at 1.3 height, stamina remains and the climb cooldown has
                // expired.
                if (rb.SweepTest(speed, out sweepHit, speed.magnitude * Time.deltaTime, QueryTriggerInteraction.Ignore))
                {
                    if (Vector3.Angle(Vector3.up, sweepHit.normal) <= slopeLimit)
                        isGrounded = true;
                    else
                        isGrounded = false;
                    speed = Vector3.ProjectOnPlane(speed, sweepHit.normal);
                    if (!isGrounded && !isClimbing && climbTimer <= 0 && climbStamina > 0 && Physics.Raycast(transform.position + transform.up * 1.3f, transform.forward, 2.5f, 1, QueryTriggerInteraction.Ignore))
                    {
                        isGliding = false;
                        isClimbing = true;
                        glideVel = 0;
                        diveEnergy = 0;
                        gliderAnim.SetBool("Climbing_Tree", true);
                        if (!currentAnimState.IsName("Climbing_Tree"))
                        {
                            gliderAnim.SetTrigger("Enter_Climb");
                        }
                    }
                }
                else
                {
                    // Nothing below and nothing ahead means the player is airborne.
                    isGrounded = false;
                    isClimbing = false;
                    gliderAnim.SetBool("Grounded_Tree", false);
                    gliderAnim.SetBool("Climbing_Tree", false);
                }
            }
        }
        //Raycasting End
    }

    /// <summary>
    /// Swaps the ambient loop only when the clip name differs. The old source fades out in a
    /// coroutine, while the new source starts at volume 0 and is faded in by Update.
    /// </summary>
    public void CrossfadeAmbient(int clip, float newVolume)
    {
        if(ambientClips[clip].name != ambientAudio.clip.name)
        {
            currentAmbient = clip;
            StartCoroutine(FadeDeleteAudioSource(ambientAudio));
            ambientAudio = ambientAudioObject.AddComponent<AudioSource>();
            ambientAudio.volume = 0;
            ambientAudio.clip = ambientClips[clip];
            ambientVolume = newVolume;
            ambientAudio.Play();
            ambientAudio.loop = true;
        }
    }

    IEnumerator FadeDeleteAudioSource(AudioSource audio)
    {
        // Lowers volume by 1 per second, then destroys the source, so a 0.2 source is removed
        // after about 0.2 seconds.
        while (audio.volume > 0)
        {
            audio.volume -= Time.deltaTime;
            yield return new WaitForEndOfFrame();
        }
        Destroy(audio);
    }

    IEnumerator DiveStart()
    {
        // Assigning diveAudio at once makes it non-null, so Update does not start a second
        // DiveStart on the next frame.
        diveAudio = ambientAudioObject.AddComponent<AudioSource>();
        diveAudio.volume = 0;
        diveAudio.clip = ambientClips[1];
        diveAudio.Play();
        // Fades in at 0.1 per second, up to 0.3, which takes about three seconds. It stops early
        // if DiveEnd destroys the source.
        while (diveAudio.volume < 0.3)
        {
            diveAudio.volume += (Time.deltaTime * 0.1f);
            yield return new WaitForEndOfFrame();
            if (diveAudio == null)
                yield break;
        }
    }

    IEnumerator DiveEnd()
    {
        if (diveAudio == null)
            yield break;
        // Fades out at 0.05 per second, so a full 0.3 source takes about six seconds. diveAudio
        // stays non-null until the final Destroy.
        while (diveAudio.volume > 0)
        {
            diveAudio.volume -= (Time.deltaTime * 0.05f);
            yield return new WaitForEndOfFrame();
            if (diveAudio == null)
                yield break;
        }
        Destroy(diveAudio);
    }

    IEnumerator GlideEntryJump()
    {
        // Waits until the current layer-0 state's normalized time reaches 10/39. The boost of
        // three times jumpSpeed is given only if the player is still airborne and has control.
        yield return new WaitUntil(() => gliderAnim.GetCurrentAnimatorStateInfo(0).normalizedTime >= 10f/39f);
        if (!isGrounded && !isClimbing && inputAble)
        {
            velVert = jumpSpeed * 3;
            musicClipObject.GetComponent<AudioSource>().PlayOneShot(flapSound, 0.5f);
        }
    }

    IEnumerator GlideFlapSound()
    {
        // First waits for a flap or entry state, so that the normalized time checked next belongs
        // to that state.
        yield return new WaitUntil(() => gliderAnim.GetCurrentAnimatorStateInfo(0).IsName("Glide_Flap") || gliderAnim.GetCurrentAnimatorStateInfo(0).IsName("Glide_Entry"));
        yield return new WaitUntil(() => gliderAnim.GetCurrentAnimatorStateInfo(0).normalizedTime >= 10f / 39f);
        if (!isGrounded && !isClimbing && inputAble)
        {
            musicClipObject.GetComponent<AudioSource>().PlayOneShot(flapSound, 0.3f);
        }
    }

    void FixedUpdate()
	{

		// Grounded with no input and outside a cutscene, horizontal drift is removed before the
		// velocity is applied.
		if (isGrounded == true && forwardSpeed == 0 && sideSpeed == 0 && !inCutscene)
		{
			speed.x = 0;
			speed.z = 0;
		}
		if (Sinput.GetButtonDown("Telescope"))
		{
			// Clears vertical velocity on the frame the telescope button goes down.
			speed = new Vector3(speed.x, 0, speed.z);
		}
		rb.velocity = speed;
    }

    /// <summary>
    /// Blocks movement input for the given number of seconds. It is used after vaulting off a wall.
    /// </summary>
    IEnumerator StopMovement(float time)
    {
        inputAble = false;
        yield return new WaitForSeconds(time);
        inputAble = true;
    }
}
