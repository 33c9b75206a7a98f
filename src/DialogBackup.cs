/*
 * Holds the phrases and Dive input for dialog whose panel fades are handled by DialogActivate.
 * Start picks the phrase list and then disables the component, and DialogActivate enables it once
 * the panel is fully shown. OnEnable then re-picks the list, resets to the first phrase and starts
 * typing. An interact-only attunement slab unlocks its teleport slot, saves, and removes both
 * components; other interact-only objects teleport when unlocked.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class DialogBackup : MonoBehaviour
{
    private bool hasUnique= false;
    public Vector3[] movementCommands;
    public string[] uniquePhrases;
    public string[] repeatedPhrases;
    private Coroutine textCoroutine;
    public bool interactOnly;
    public bool attunementSlab;
    /// <summary>
    /// Marks an interact-only object whose Dive press unlocks teleportIndex instead of using it.
    /// </summary>
    public int teleportIndex;

    public GameObject gameController;

    private int phraseIndex;

    /// <summary>
    /// Must reference uniquePhrases or repeatedPhrases themselves, because Update compares them by
    /// reference.
    /// </summary>
    public string[] currentList;

    public GameObject dialogBox;
    private Text textBox;

    private GameControl gameControl;
    private NPCControl npcControl;
    
    
    private void Start()
    {
        if(uniquePhrases.Length > 0)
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
            dialogBox = gameController.transform.GetChild(4).GetChild(3).gameObject;
        }

        gameControl = gameController.GetComponent<GameControl>();
        textBox = dialogBox.GetComponentInChildren<Text>();
        if (transform.parent != null)
        {
            npcControl = transform.parent.GetComponent<NPCControl>();
        }
        if (interactOnly)
        {
            if(gameControl == null)
            {
                return;
            }
            
            if (gameControl.teleportUnlocks[teleportIndex])
            {
                // An unlocked slot with nothing to say hides the box and removes both components,
                // so the object stops reacting to the player.
                if (repeatedPhrases.Length == 0)
                {
                    dialogBox.SetActive(false);
                    Destroy(gameObject.GetComponent<DialogActivate>());
                    Destroy(this);
                    return;
                }
                else
                {
                    currentList = repeatedPhrases;
                }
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
        

        // Keeps Update idle until DialogActivate enables the component after a fade-in.
        enabled = false;
    }
    
    /// <summary>
    /// Unity calls OnEnable before Start on first activation. At that point gameControl is null, so
    /// interact-only objects return at once. Other objects take repeatedPhrases, since hasUnique is
    /// still false, and skip typing because textBox is null. Start then sets the real list.
    /// </summary>
    void OnEnable()
    {
        if (interactOnly)
        {
            if (gameControl == null)
            {
                return;
            }
            
            if (gameControl.teleportUnlocks[teleportIndex])
            {
                if (repeatedPhrases.Length == 0)
                {
                    dialogBox.SetActive(false);
                    Destroy(gameObject.GetComponent<DialogActivate>());
                    Destroy(this);
                    return;
                }
                else
                {
                    currentList = repeatedPhrases;
                }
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
        phraseIndex = 0;
        
        
        if (textBox != null)
        {
            if (textCoroutine != null)
            {
                StopCoroutine(textCoroutine);
            }
            textCoroutine = StartCoroutine(AnimateText(currentList[phraseIndex]));
        }
        
    }
    
    private void Update()
    {
        // There is no return here, so a Dive press in this same frame is still handled.
        if (npcControl != null && npcControl.inputAble == true)
        {
            enabled = false;
        }
        // Uses the Dive button through Input, whereas Dialog reads Interact through Sinput.
        if (Input.GetButtonDown("Dive"))
        {
            if (interactOnly)
            {
                if (attunementSlab)
                {
                    // The unlock is written to teleportUnlocks and saved before both components
                    // are destroyed.
                    dialogBox.SetActive(false);
                    gameControl.teleportUnlocks[teleportIndex] = true;
                    gameControl.SaveGame(false);
                    Destroy(gameObject.GetComponent<DialogActivate>());
                    Destroy(this);
                }
                else if (gameControl.teleportUnlocks[teleportIndex])
                {
                    dialogBox.SetActive(false);
                    gameControl.Teleport(teleportIndex);
                }
            }
            else
            {

                if (phraseIndex < currentList.Length - 1)
                {
                    phraseIndex++;
                }
                else if (phraseIndex == currentList.Length - 1 && (currentList == repeatedPhrases || repeatedPhrases.Length == 0))
                {
                    //Final text prompt that will make dialog boxes come back up again if interacted with
                    if (dialogBox.activeSelf)
                    {
                        StartCoroutine(GetComponent<DialogActivate>().dialogFadeOut(true));
                    }
                    else
                    {
                        phraseIndex = 0;
                        dialogBox.SetActive(true);
                    }
                }
                else
                {
                    if (currentList == uniquePhrases)
                    {
                        //Overrides current unique text prompts with repeatable ones. Right now, only causes the unique movement so ones run once, but virtually any one time event could be tied to the reset
                        if (movementCommands.Length > 0)
                        {
                            // The one-time switch from the unique list to the repeated list; it
                            // needs a parent object to move.
                            NPCMovement movement = transform.parent.gameObject.AddComponent<NPCMovement>();
                            movement.movementPoints = movementCommands;
                            StartCoroutine(GetComponent<DialogActivate>().dialogFadeOut(true));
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
                // Runs after every non-interact branch and restarts typing from the current
                // phrase.
                textCoroutine = StartCoroutine(AnimateText(currentList[phraseIndex]));
            }
            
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
