/*
 * Switches GameControl between indoor and outdoor lighting and crossfades the player's ambient
 * sound when the player leaves this trigger volume.
 */
using UnityEngine;

public class IndoorsTrigger : MonoBehaviour {

    public GameObject gameController;
	private GameControl gameControl;
	public int indoorSound;
	public int outdoorSound;

    void Start() {
        gameControl = gameController.GetComponent<GameControl>();
    }
    /// <summary>
    /// The exit side decides the result: leaving on the side of the trigger's forward axis counts
    /// as indoors. Outdoor track 0 plays at 0.2, matching GameControl.
    /// </summary>
    void OnTriggerExit(Collider other) {
        if (other.tag == "Player")
        {
            if (Vector3.Dot(other.transform.position-transform.position, transform.forward) > 0)
            {
                gameControl.isIndoors = true;
				other.GetComponent<PlayerControl>().CrossfadeAmbient(indoorSound, 1.0f);
            }
            else
            {
                gameControl.isIndoors = false;
				if (outdoorSound == 0) {
					other.GetComponent<PlayerControl>().CrossfadeAmbient(outdoorSound, 0.2f);
				} else {
					other.GetComponent<PlayerControl>().CrossfadeAmbient(outdoorSound, 1.0f);
				}
            }
        }
    }


}
