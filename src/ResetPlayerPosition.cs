/*
 * When the player leaves this trigger below this object's position, it starts GameControl's
 * FadeOut coroutine with argument 1.
 */
using UnityEngine;

public class ResetPlayerPosition : MonoBehaviour
{
    public GameObject gameController;
    private GameControl gameControl;

    // Start is called before the first frame update
    void Start()
    {
        gameControl = gameController.GetComponent<GameControl>();
    }

    private void OnTriggerExit(Collider other)
    {
        if(other.gameObject.tag == "Player")
        {
            if(other.transform.position.y < transform.position.y)
            {
                // The coroutine runs on this component, so it stops if this object is disabled.
                StartCoroutine(gameControl.FadeOut(1));
            }
        }
    }
}
