/*
 * Handles the player trigger and the panel fades for the DialogBackup component on the same
 * object. That component is switched off at the start of every fade-out and switched on only after
 * a fade-in completes, so its Dive input handling and its OnEnable typing run only while the panel
 * is fully shown.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Fades the shared dialog box for a sibling DialogBackup and enables that component only once the panel
/// is fully visible.
/// </summary>
public class DialogActivate : MonoBehaviour
{
    private DialogBackup dialog;
    private GameObject dialogBox;
    private Image dialogPanel;
    private NPCControl npcControl;
    private Text textBox;
    
    
    private void Start()
    {
        dialog = GetComponent<DialogBackup>();
        if (dialog.dialogBox == null)
        {
            // The fallback looks up the same GameController child path as DialogBackup.Start, so
            // both components use one panel.
            dialogBox = GameObject.Find("GameController").transform.GetChild(4).GetChild(3).gameObject;
        }
        else
        {
            dialogBox = dialog.dialogBox;
        }

        dialogPanel = dialogBox.GetComponent<Image>();

        if(transform.parent != null)
        {
            npcControl = transform.parent.GetComponent<NPCControl>();
        }

        textBox = dialogPanel.gameObject.GetComponentInChildren<Text>();

    }
    
    public IEnumerator dialogFadeOut(bool fadeOut)
    {
        if (fadeOut == true)
        {
            // Disabling the component first stops its Update from reading Dive while the panel
            // fades.
            dialog.enabled = false;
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

            // For an empty list the box stays active at alpha 0 with the text hidden, and
            // DialogBackup is not enabled, since its OnEnable types element 0 of its list.
            if (dialog.currentList.Length == 0)
                yield break;

            while (dialogPanel.color.a < 1)
            {
                panelColor = dialogPanel.color;
                panelColor.a += Time.deltaTime * 2;
                dialogPanel.color = panelColor;
                yield return new WaitForEndOfFrame();
            }
            textBox.enabled = true;
            // Enabling DialogBackup runs its OnEnable, which picks the list, resets to the first
            // phrase and starts typing.
            dialog.enabled = true;
        }

    }

    private void OnTriggerEnter(Collider other)
    {
        if (other.tag == "Player" && npcControl != null)
        {
            // NPCs only open the dialog while their inputAble flag is false.
            if (npcControl.inputAble == false)
            {
                StopAllCoroutines();
                StartCoroutine(dialogFadeOut(false));
            }
        }
        else if (other.tag == "Player" && npcControl == null)
        {
            StopAllCoroutines();
            StartCoroutine(dialogFadeOut(false));
        }
    }
    
    private void OnTriggerExit(Collider other)
    {
        if (other.tag == "Player" )
        {
            StopAllCoroutines();
            StartCoroutine(dialogFadeOut(true));
        }
    }
    
}
