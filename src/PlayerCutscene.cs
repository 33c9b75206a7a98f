/*
 * Runs one scripted scene, chosen by cutsceneIndex, when the player enters this trigger.
 * OnTriggerEnter takes input away and sets the player's inCutscene flag. Update then feeds the
 * playerPath points one at a time into PlayerControl.cutsceneDestination, and nextStep moves
 * currentStep on after each point's pause. Once the path is used up, CutsceneCompleted saves the
 * completion flag and, for indexes 1 to 3, starts one coroutine that shows the astrolabe and types
 * text into the shared dialog box. Start reads the saved flags so that finished scenes 1 to 3
 * remove themselves on load, and scene 1 also restores its equipped state.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class PlayerCutscene : MonoBehaviour
{
    public int cutsceneIndex;
    /// <summary>
    /// Hidden while a spinning astrolabe copy is shown, and set active again at the end of scenes 1
    /// and 2 and when a finished scene 1 is loaded.
    /// </summary>
    public GameObject[] astrolabeObjects;
    /// <summary>
    /// Scene 1 moves the pickup onto this point. In scenes 2 and 3 the copy spawns at its position,
    /// and its active children are hidden during the scene.
    /// </summary>
    public GameObject astrolabeBone;
    /// <summary>
    /// Scene 1 moves and then destroys this object; scenes 2 and 3 use it as the template for the
    /// spinning copy.
    /// </summary>
    public GameObject astrolabePickup;

    private Transform player;
    private PlayerControl playerControl;
    /// <summary>
    /// x and y give the world x and z of each point the player walks to, and z is the pause in
    /// seconds after reaching it. For (4, -2, 1.5) the destination is (4, player's y, -2), and the
    /// next point is used 1.5 s after arrival.
    /// </summary>
    public Vector3[] playerPath;
    private int currentStep;
    private Animator anim;
    /// <summary>
    /// Copy of astrolabePickup made by scenes 2 and 3; it is null until first made.
    /// </summary>
    private GameObject astrolabeSpin;
    /// <summary>
    /// Set when a completion coroutine starts, so repeated CutsceneCompleted calls do not start a
    /// second one.
    /// </summary>
    private Coroutine cutsceneCoroutine;

    public GameObject dialogBox;
    public Font dialogFont;
    public Font slabFont;

    // Start is called before the first frame update
    void Start()
    {
        // Both fonts are overwritten from GameControl on the object named GameController, so
        // values set in the Inspector are not kept.
        dialogFont = GameObject.Find("GameController").GetComponent<GameControl>().dialogFont;
        slabFont = GameObject.Find("GameController").GetComponent<GameControl>().slabFont;
        // Only an already finished scene is acted on here. Indexes 1 to 3 remove this trigger so
        // the scene cannot play again.
        if (SaveControl.control.cutsceneCompleted[cutsceneIndex])
        {
            if (cutsceneIndex == 0)
            {
            }
            else if (cutsceneIndex == 1)
            {
                // Puts the world back the way scene 1 leaves it: the pickup is gone and the held
                // astrolabe objects are shown.
                Destroy(astrolabePickup);
                foreach(GameObject obj in astrolabeObjects)
                {
                    obj.SetActive(true);
                }
                Destroy(gameObject);
            }
            else if (cutsceneIndex == 2 || cutsceneIndex == 3)
            {
                Destroy(gameObject);
            }
        }
    }

    private void OnTriggerEnter(Collider other)
    {
        if (other.tag == "Player")
        {
            player = other.transform;
            // The Animator is looked up on the player's first grandchild. It must exist, because
            // scenes 1 to 3 set Astrolabe_Equip on it.
            anim = player.GetChild(0).GetChild(0).GetComponent<Animator>();
            playerControl = player.GetComponent<PlayerControl>();
            playerControl.inputAble = false;
            // Each entry restarts the path from its first point.
            currentStep = 0;
            // Setting this flag is what makes Update start driving the player.
            playerControl.inCutscene = true;
        }
    }

    /// <summary>
    /// Update calls this every frame once the path is used up, until this object is destroyed.
    /// </summary>
    void CutsceneCompleted()
    {
        // The flag is saved as soon as the path ends, before the sequence plays, so Start treats
        // the scene as finished on a later load.
        SaveControl.control.cutsceneCompleted[cutsceneIndex] = true;
        if (cutsceneIndex == 0)
        {
            playerControl.inputAble = true;
            playerControl.inCutscene = false;
            Destroy(gameObject);
        }
        else if(cutsceneIndex == 1)
        {
            anim.SetBool("Astrolabe_Equip", true);
            // Update keeps calling this method while the coroutine runs, so the null check keeps
            // it to a single coroutine per scene.
            if (cutsceneCoroutine == null)
            {
                cutsceneCoroutine = StartCoroutine(AstrolabeEquip());
            }
        }
        else if (cutsceneIndex == 2)
        {
            anim.SetBool("Astrolabe_Equip", true);
            SaveControl.control.geckoLocation = 3;
            if (cutsceneCoroutine == null)
            {
                cutsceneCoroutine = StartCoroutine(ShrineUnlock());
            }
        }
        else if (cutsceneIndex == 3)
        {
            anim.SetBool("Astrolabe_Equip", true);
            SaveControl.control.geckoLocation = 4;
            if (cutsceneCoroutine == null)
            {
                cutsceneCoroutine = StartCoroutine(Ending());
            }
        }
    }

    /// <summary>
    /// Final scene: shows the spinning astrolabe, types the closing lines, fades out the panel and
    /// ends by waiting for the game fade, then destroys the trigger.
    /// </summary>
    IEnumerator Ending()
    {
        yield return new WaitForSeconds(2f);

        foreach (GameObject obj in astrolabeObjects)
        {
            obj.SetActive(false);
        }
        // Without the true argument only active transforms are collected, including the bone's
        // own. The restore at the end therefore turns back on exactly what was visible here.
        Transform[] playerAstrolabeAttunements = astrolabeBone.GetComponentsInChildren<Transform>();
        foreach(Transform t in playerAstrolabeAttunements)
        {
            t.gameObject.SetActive(false);
        }
        if (astrolabeSpin == null)
        {
            // The copy spawns at the bone, turned 90 degrees about x.
            astrolabeSpin = Instantiate(astrolabePickup, astrolabeBone.transform.position, Quaternion.Euler(90, 0, 0));
            // The list starts with the rings' parent itself, so it must hold at least 9 transforms,
            // or indexes 1 to 8 below throw.
            Transform[] astrolabeSpinAttuneList = astrolabeSpin.transform.GetChild(0).GetChild(0).GetComponentsInChildren<Transform>(true);
            int slabUnlockCount = 0;
            // Slabs 0 to 6 each light their own attunement; attunement 7 is shown only when all
            // seven are unlocked.
            for (int i = 0; i < 7; i++)
            {
                if (SaveControl.control.slabUnlocks[i])
                {
                    slabUnlockCount++;
                    // Also switches on the first child of each unlocked slab object in the saved
                    // slab list.
                    SaveControl.control.slabList[i].transform.GetChild(0).gameObject.SetActive(true);
                    astrolabeSpinAttuneList[i + 1].gameObject.SetActive(true);
                }
            }
            if (slabUnlockCount >= 7)
            {
                astrolabeSpinAttuneList[8].gameObject.SetActive(true);
            }
        }
        // The true argument also reaches rotators on rings that start inactive.
        ConstantRotate[] conRotList = astrolabeSpin.GetComponentsInChildren<ConstantRotate>(true);
        foreach (ConstantRotate conRot in conRotList)
        {
            conRot.enabled = true;
        }
        yield return new WaitForSeconds(1f);

        var dialogPanel = dialogBox.GetComponent<Image>();
        var textBox = dialogBox.GetComponentInChildren<Text>(true);
        textBox.font = slabFont;
        // Only this scene also shows this object's first child.
        transform.GetChild(0).gameObject.SetActive(true);
        textBox.enabled = false;
        dialogBox.SetActive(true);

        Color panelColor = dialogPanel.color;
        panelColor.a = 0;
        dialogPanel.color = panelColor;

        // Alpha rises by twice the frame time, so the fade-in lasts about half a second, about 30
        // frames at 60 fps. The text stays disabled until the panel is opaque.
        while (dialogPanel.color.a < 1)
        {
            panelColor = dialogPanel.color;
            panelColor.a += Time.deltaTime * 2;
            dialogPanel.color = panelColor;
            yield return new WaitForEndOfFrame();
        }
        yield return new WaitForSeconds(1f);
        textBox.enabled = true;

        int textLetter = 0;
        textBox.text = string.Empty;
        string textFull = "You have attuned your astrolabe to all tenets of Corvid's Social Order.";

        // Typewriter: one character, then a 0.01 s wait. WaitForSeconds resumes no earlier than
        // the next frame, so at most one character appears per frame.
        while (textLetter < textFull.Length)
        {
            textBox.text += textFull[textLetter++];
            yield return new WaitForSeconds(.01f);
        }
        yield return new WaitForSeconds(5f);

        textLetter = 0;
        textBox.text = string.Empty;
        textFull = "Soon we will be able to abandon this dying world and set our sights upon the stars. Corvid's grace alone can save their chosen followers.";

        while (textLetter < textFull.Length)
        {
            textBox.text += textFull[textLetter++];
            yield return new WaitForSeconds(.01f);
        }
        yield return new WaitForSeconds(5f);

        textLetter = 0;
        textBox.text = string.Empty;
        textFull = "As one of Corvid's flock, you are the pinnacle of the Order. Greive not for the lowly people of this world, for they are not worthy of salvation.";

        while (textLetter < textFull.Length)
        {
            textBox.text += textFull[textLetter++];
            yield return new WaitForSeconds(.01f);
        }
        yield return new WaitForSeconds(5f);
        textLetter = 0;
        textBox.text = string.Empty;
        textFull = "The lower orders lift us up so that we may prosper, but they are nothing without us. Their will is too broken to ever come together to oppose us.";

        while (textLetter < textFull.Length)
        {
            textBox.text += textFull[textLetter++];
            yield return new WaitForSeconds(.01f);
        }
        yield return new WaitForSeconds(5f);
        textLetter = 0;
        textBox.text = string.Empty;
        textFull = "The Social Order is eternal. Long live the Corvidae.";

        while (textLetter < textFull.Length)
        {
            textBox.text += textFull[textLetter++];
            yield return new WaitForSeconds(.01f);
        }
        yield return new WaitForSeconds(3f);
        textBox.enabled = false;
        yield return new WaitForSeconds(1f);
        // The last two lines switch to dialogFont, and the text stays hidden for a second around
        // the switch.
        textBox.font = dialogFont;

        textLetter = 0;
        textBox.text = string.Empty;
        textBox.enabled = true;
        textFull = "Fascists always underestimate the people. I just hope this place can fully recover from us.";

        while (textLetter < textFull.Length)
        {
            textBox.text += textFull[textLetter++];
            yield return new WaitForSeconds(.01f);
        }
        yield return new WaitForSeconds(2f);

        textLetter = 0;
        textBox.text = string.Empty;
        textBox.enabled = true;
        textFull = "Long live the Corvidae.";

        while (textLetter < textFull.Length)
        {
            textBox.text += textFull[textLetter++];
            yield return new WaitForSeconds(.01f);
        }
        yield return new WaitForSeconds(2f);

        GameObject.Find("GameController").GetComponent<GameControl>().FadeGame(0);

        // The panel fades out at the same rate it faded in.
        while (dialogPanel.color.a > 0)
        {
            panelColor = dialogPanel.color;
            panelColor.a -= Time.deltaTime * 2;
            dialogPanel.color = panelColor;
            yield return new WaitForEndOfFrame();
        }
        dialogBox.SetActive(false);
        textBox.enabled = true;



        //wait till game fades
        yield return new WaitUntil(() => GameObject.Find("GameController").GetComponent<GameControl>().fadeObject.GetComponent<Image>().color.a == 1);

        // The held astrolabe children come back only after the fade object's Image alpha has
        // reached 1.
        foreach (Transform t in playerAstrolabeAttunements)
        {
            t.gameObject.SetActive(true);
        }

        Destroy(gameObject);
    }

    /// <summary>
    /// Scene 2 shows the same astrolabe display as Ending, then one instruction line and ring
    /// alignment, and ends by handing control back.
    /// </summary>
    IEnumerator ShrineUnlock()
    {
        yield return new WaitForSeconds(2f);

        foreach (GameObject obj in astrolabeObjects)
        {
            obj.SetActive(false);
        }
        Transform[] playerAstrolabeAttunements = astrolabeBone.GetComponentsInChildren<Transform>();
        foreach(Transform t in playerAstrolabeAttunements)
        {
            t.gameObject.SetActive(false);
        }
        if (astrolabeSpin == null)
        {
            astrolabeSpin = Instantiate(astrolabePickup, astrolabeBone.transform.position, Quaternion.Euler(90, 0, 0));
            Transform[] astrolabeSpinAttuneList = astrolabeSpin.transform.GetChild(0).GetChild(0).GetComponentsInChildren<Transform>(true);
            int slabUnlockCount = 0;
            for (int i = 0; i < 7; i++)
            {
                if (SaveControl.control.slabUnlocks[i])
                {
                    slabUnlockCount++;
                    SaveControl.control.slabList[i].transform.GetChild(0).gameObject.SetActive(true);
                    astrolabeSpinAttuneList[i + 1].gameObject.SetActive(true);
                }
            }
            if (slabUnlockCount >= 7)
            {
                astrolabeSpinAttuneList[8].gameObject.SetActive(true);
            }
        }
        ConstantRotate[] conRotList = astrolabeSpin.GetComponentsInChildren<ConstantRotate>(true);
        foreach (ConstantRotate conRot in conRotList)
        {
            conRot.enabled = true;
        }
        yield return new WaitForSeconds(1f);

        var dialogPanel = dialogBox.GetComponent<Image>();
        var textBox = dialogBox.GetComponentInChildren<Text>(true);
        textBox.font = slabFont;
        textBox.enabled = false;
        dialogBox.SetActive(true);

        Color panelColor = dialogPanel.color;
        panelColor.a = 0;
        dialogPanel.color = panelColor;

        while (dialogPanel.color.a < 1)
        {
            panelColor = dialogPanel.color;
            panelColor.a += Time.deltaTime * 2;
            dialogPanel.color = panelColor;
            yield return new WaitForEndOfFrame();
        }
        yield return new WaitForSeconds(1f);
        textBox.enabled = true;

        string textFull = "Attune the Astrolabe at the seven sights of Corvid's tenets. Use the astrolabe to return here at will.";
        int textLetter = 0;
        textBox.text = string.Empty;
        while (textLetter < textFull.Length)
        {
            textBox.text += textFull[textLetter++];
            yield return new WaitForSeconds(.01f);
        }
        yield return new WaitForSeconds(3f);
        textBox.enabled = false;

        while (dialogPanel.color.a > 0)
        {
            panelColor = dialogPanel.color;
            panelColor.a -= Time.deltaTime * 2;
            dialogPanel.color = panelColor;
            yield return new WaitForEndOfFrame();
        }
        dialogBox.SetActive(false);
        textBox.enabled = true;


        yield return new WaitForSeconds(1f);

        // astrolabeAlign is set only after the dialog closes, and the copy is destroyed 2 s later.
        foreach (ConstantRotate conRot in conRotList)
        {
            conRot.astrolabeAlign = true;
        }

        yield return new WaitForSeconds(2f);

        Destroy(astrolabeSpin);
        foreach (GameObject obj in astrolabeObjects)
        {
            obj.SetActive(true);
        }
        foreach (Transform t in playerAstrolabeAttunements)
        {
            t.gameObject.SetActive(true);
        }
        // Control and the Astrolabe_Equip bool are restored only after the held objects are back.
        playerControl.inputAble = true;
        playerControl.inCutscene = false;
        anim.SetBool("Astrolabe_Equip", false);
        Destroy(gameObject);
    }

    /// <summary>
    /// Scene 1 starts the rotators under this object and eases the pickup onto the bone. It then
    /// types a pickup message and aligns the rings, and finally destroys the pickup and shows the
    /// held objects in its place.
    /// </summary>
    IEnumerator AstrolabeEquip()
    {
        yield return new WaitForSeconds(2f);

        ConstantRotate[] conRotList = GetComponentsInChildren<ConstantRotate>(true);
        foreach(ConstantRotate conRot in conRotList)
        {
            conRot.enabled = true;
        }
        // Each frame the pickup covers 1% of the remaining gap, so the gap shrinks by a factor of
        // 0.99 per frame. Going from 10 units to the 0.1 threshold takes about 458 frames, so the
        // duration depends on frame rate.
        while (Vector3.Distance(astrolabePickup.transform.position, astrolabeBone.transform.position) > 0.1)
        {
            astrolabePickup.transform.position = Vector3.Lerp(astrolabePickup.transform.position, astrolabeBone.transform.position, .01f);
            astrolabePickup.transform.rotation = Quaternion.Lerp(astrolabePickup.transform.rotation, astrolabeBone.transform.rotation, .01f);
            yield return new WaitForEndOfFrame();
        }
        var dialogPanel = dialogBox.GetComponent<Image>();
        var textBox = dialogBox.GetComponentInChildren<Text>(true);
        textBox.font = slabFont;
        textBox.enabled = false;
        dialogBox.SetActive(true);

        Color panelColor = dialogPanel.color;
        panelColor.a = 0;
        dialogPanel.color = panelColor;

        while (dialogPanel.color.a < 1)
        {
            panelColor = dialogPanel.color;
            panelColor.a += Time.deltaTime * 2;
            dialogPanel.color = panelColor;
            yield return new WaitForEndOfFrame();
        }
        yield return new WaitForSeconds(1f);
        textBox.enabled = true;

        string textFull = "You found a discarded Astrolabe. [Enter menu to use Astrolabe if you are stuck]";
        int textLetter = 0;
        textBox.text = string.Empty;
        while (textLetter < textFull.Length)
        {
            textBox.text += textFull[textLetter++];
            yield return new WaitForSeconds(.01f);
        }
        yield return new WaitForSeconds(3f);
        textBox.enabled = false;

        while(dialogPanel.color.a > 0)
        {
            panelColor = dialogPanel.color;
            panelColor.a -= Time.deltaTime * 2;
            dialogPanel.color = panelColor;
            yield return new WaitForEndOfFrame();
        }
        dialogBox.SetActive(false);
        textBox.enabled = true;


        yield return new WaitForSeconds(1f);

        foreach(ConstantRotate conRot in conRotList)
        {
            conRot.astrolabeAlign = true;
        }

        yield return new WaitForSeconds(2f);

        // Start relies on this end state when it loads a finished scene 1.
        Destroy(astrolabePickup);
        foreach(GameObject obj in astrolabeObjects)
        {
            obj.SetActive(true);
        }
        playerControl.inputAble = true;
        playerControl.inCutscene = false;
        anim.SetBool("Astrolabe_Equip", false);
        Destroy(gameObject);
    }

    // Update is called once per frame
    void Update()
    {
        // playerControl is null until the trigger has been entered.
        if (playerControl != null && playerControl.inCutscene)
        {
            if (currentStep < playerPath.Length)
            {
                // Path y becomes world z while the player's own height is kept, so the distance
                // test below is horizontal.
                playerControl.cutsceneDestination = new Vector3(playerPath[currentStep].x, player.transform.position.y, playerPath[currentStep].y);
                if (Vector3.Distance(playerControl.cutsceneDestination, player.transform.position) < 1)
                {
                    // Within 1 unit the pause for this point starts, and another wait starts on
                    // every frame until it ends. Each call captures the same step, so all of them
                    // set currentStep to the same next index.
                    StartCoroutine(nextStep(currentStep));
                }
            }
            else
            {
                CutsceneCompleted();
            }
        }
    }

    /// <summary>
    /// Sets the next index from the captured step rather than incrementing, so overlapping waits
    /// for one point advance it only once.
    /// </summary>
    IEnumerator nextStep(int step)
    {
        yield return new WaitForSeconds(playerPath[step].z);
        currentStep = step + 1;
    }
}
