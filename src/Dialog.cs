/*
 * Runs trigger-driven dialogue on the shared dialog panel. Entering the player trigger fades the
 * panel in and types out the current phrase, each Interact press moves to the next phrase, and
 * leaving the trigger fades the panel out. Start picks currentList: the unique phrases first when
 * there are any, otherwise the repeated ones, and interact-only objects choose by their
 * teleportUnlocks entry. Update only reads input while dialogueActive is set, and only the fade
 * coroutine changes that flag. After the unique list has played through, the object switches to
 * the repeated list and can give its parent an NPCMovement built from movementCommands.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class Dialog : MonoBehaviour
{
    /// <summary>
    /// Set in Start when uniquePhrases is non-empty, and cleared once the unique list has been
    /// played through; only Start reads it.
    /// </summary>
    private bool hasUnique= false;
    public Vector3[] movementCommands;
    public string[] uniquePhrases;
    public string[] repeatedPhrases;
    /// <summary>
    /// Handle of the running typewriter coroutine, kept so that it can be stopped before the next
    /// phrase starts; otherwise two coroutines would append characters into the same Text.
    /// </summary>
    private Coroutine textCoroutine;
    /// <summary>
    /// When set, Interact teleports if the slot is unlocked instead of advancing phrases, and
    /// entering the trigger uses slabFont.
    /// </summary>
    public bool interactOnly;
    public int teleportIndex;

    public GameObject gameController;

    /// <summary>
    /// Position in currentList, reset to 0 on trigger entry and after the last phrase.
    /// </summary>
    private int phraseIndex;

    /// <summary>
    /// Always points at uniquePhrases or repeatedPhrases itself, because Update tells the lists
    /// apart by reference equality (currentList == repeatedPhrases), not by contents.
    /// </summary>
    public string[] currentList;

    public GameObject dialogBox;
    private Text textBox;

    private GameControl gameControl;
    private NPCControl npcControl;

    private Image dialogPanel;

    /// <summary>
    /// Gates Update. It is set only after a fade-in reaches full alpha, and cleared when a fade-out
    /// starts or when the NPC reports inputAble.
    /// </summary>
    private bool dialogueActive;

    private Font dialogFont;
    private Font slabFont;
    
    private void Start()
    {
        if (uniquePhrases.Length > 0)
        {
            hasUnique = true;
            currentList = uniquePhrases;
        }
        else
        {
            currentList = repeatedPhrases;
        }

        if (gameController == null)
        {
            gameController = GameObject.Find("GameController");
            // With no controller assigned, the box is taken as child 3 of child 4 of the object
            // named GameController, so it depends on that hierarchy order; an assigned controller
            // skips this, and dialogBox must then be set as well.
            dialogBox = gameController.transform.GetChild(4).GetChild(3).gameObject;
        }

        gameControl = gameController.GetComponent<GameControl>();
        dialogFont = gameControl.dialogFont;
        slabFont = gameControl.slabFont;
        textBox = dialogBox.GetComponentInChildren<Text>();
        if (transform.parent != null)
        {
            // npcControl stays null for unparented objects or parents without NPCControl, and
            // OnTriggerEnter branches on that null.
            npcControl = transform.parent.GetComponent<NPCControl>();
        }

        dialogPanel = dialogBox.GetComponent<Image>();

        // Interact-only objects override the choice above: an unlocked slot shows the repeated
        // phrases, a locked one the unique phrases. A missing GameControl returns early and keeps
        // the earlier choice.
        if (interactOnly)
        {
            if (gameControl == null)
            {
                return;
            }
            
            if (gameControl.teleportUnlocks[teleportIndex])
            {
                currentList = repeatedPhrases;
            }
            else
            {
                currentList = uniquePhrases;
            }
        }
        else if (hasUnique)
        {
            currentList = uniquePhrases;
        }
        else
        {
            currentList = repeatedPhrases;
        }
        
        dialogueActive = false;
    }
    
    private void Update()
    {
        if (dialogueActive)
        {
            // The dialogue stops taking input while the NPC reports inputAble, but the box is not
            // hidden here.
            if (npcControl != null && npcControl.inputAble)
            {
                dialogueActive = false;
                return;
            }
            
            if (Sinput.GetButtonDown("Interact"))
            {
                if (interactOnly)
                {
                    if (gameControl.teleportUnlocks[teleportIndex])
                    {
                        dialogBox.SetActive(false);
                        gameControl.Teleport(teleportIndex);
                    }
                }
                else
                {

                    // Example: with three phrases, presses at index 0 and 1 move to 1 and 2, and a
                    // press at index 2 falls through to one of the branches below.
                    if (phraseIndex < currentList.Length - 1)
                    {
                        phraseIndex++;
                    }
                    else if (phraseIndex == currentList.Length - 1 && (currentList == repeatedPhrases || repeatedPhrases.Length == 0))
                    {
                        //Final text prompt that will make dialog boxes come back up again if interacted with
                        if (dialogBox.activeSelf)
                        {
                            // Fade-out clears dialogueActive, so input stops until the player
                            // re-enters the trigger.
                            StartCoroutine(dialogFadeOut(true));
                        }
                        else
                        {
                            phraseIndex = 0;
                            dialogBox.SetActive(true);
                        }
                    }
                    else
                    {
                        // Reached at the end of the unique list when repeated phrases exist. The
                        // switch to the repeated list happens once, because currentList no longer
                        // equals uniquePhrases afterwards.
                        if (currentList == uniquePhrases)
                        {
                            //Overrides current unique text prompts with repeatable ones. Right now, only causes the unique movement so ones run once, but virtually any one time event could be tied to the reset
                            if (movementCommands.Length > 0)
                            {
                                // This needs a parent object. The movement component is added only
                                // on this one-time switch, and the panel fades out while the NPC
                                // starts moving.
                                NPCMovement movement = transform.parent.gameObject.AddComponent<NPCMovement>();
                                movement.movementPoints = movementCommands;
                                StartCoroutine(dialogFadeOut(true));
                                currentList = repeatedPhrases;
                                hasUnique = false;
                            }
                            else
                            {
                                currentList = repeatedPhrases;
                                hasUnique = false;
                            }

                        }
                        phraseIndex = 0;
                    }

                    //Animated with coroutines to start them on input
                    if (textCoroutine!= null)
                    {
                        StopCoroutine(textCoroutine);
                    }
                    // Runs after every branch above, including the fade-out ones, and restarts
                    // typing from the phrase now at phraseIndex.
                    textCoroutine = StartCoroutine(AnimateText(currentList[phraseIndex]));
                }
                
            }
        }
    }
    
    /// <summary>
    /// Fade-out hides the text at once, lowers the panel alpha by 2 per second (about 0.5 s from 1
    /// to 0), deactivates the box, then re-enables the text so the next fade-in finds it enabled.
    /// Fade-in activates the box at alpha 0, raises it to 1, then turns on the text and input and
    /// types the current phrase. Each loop ends on the first frame the alpha crosses its bound.
    /// </summary>
    public IEnumerator dialogFadeOut(bool fadeOut)
    {
        if (fadeOut == true)
        {
            dialogueActive = false;
            textBox.enabled = false;
            while (dialogPanel.color.a > 0)
            {
                Color panelColor = dialogPanel.color;
                panelColor.a -= Time.deltaTime * 2;
                dialogPanel.color = panelColor;
                yield return new WaitForEndOfFrame();
            }
            dialogBox.SetActive(false);
            textBox.enabled = true;
        }
        else
        {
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
            textBox.enabled = true;
            dialogueActive = true;
            if (textBox != null)
            {
                if (textCoroutine != null)
                {
                    StopCoroutine(textCoroutine);
                }
                textCoroutine = StartCoroutine(AnimateText(currentList[phraseIndex]));
            }
        }
            
    }

    private void OnTriggerEnter(Collider other)
    {
        if (other.tag == "Player" && npcControl != null)
        {
            if (npcControl.inputAble == false)
            {
                phraseIndex = 0;
                textBox.font = dialogFont;
                // Stops any fade or typing still running so that two coroutines don't change the
                // alpha or the text at the same time.
                StopAllCoroutines();
                StartCoroutine(dialogFadeOut(false));
            }
        }
        else if(other.tag == "Player" && npcControl == null)
        {
            phraseIndex = 0;
            if (interactOnly)
            {
                textBox.font = slabFont;
                // An unlocked slab switches to the repeated phrases on entry; a locked one keeps
                // its current list.
                if (gameControl.teleportUnlocks[teleportIndex])
                {
                    currentList = repeatedPhrases;
                }
            }
            else
            {
                textBox.font = dialogFont;
            }
            StopAllCoroutines();
            StartCoroutine(dialogFadeOut(false));
        }
    }
    
    private void OnTriggerExit(Collider other)
    {
        if (other.tag == "Player")
        {
            StopAllCoroutines();
            StartCoroutine(dialogFadeOut(true));
        }
    }
    
    //Animated with coroutines to start them on input
    private IEnumerator AnimateText(string strComplete)
    {
        int i = 0;
        textBox.text = string.Empty;
        while (i < strComplete.Length)
        {
            textBox.text += strComplete[i++];
            yield return new WaitForSeconds(0.01f);
        }
    }
}
