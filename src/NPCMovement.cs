using System.Collections;
using UnityEngine;

/// <summary>
/// Added by a dialogue: walks its object through movementPoints, then removes itself. Each point
/// is packed like PlayerCutscene.playerPath: x and y are the world x and z, z the pause in seconds.
/// </summary>
public class NPCMovement : MonoBehaviour
{
    public Vector3[] movementPoints;
    // The player's cutscene walking speed.
    float walkSpeed = 1.5f;

    void Start()
    {
        StartCoroutine(Walk());
    }

    IEnumerator Walk()
    {
        foreach (Vector3 point in movementPoints)
        {
            Vector3 target = new Vector3(point.x, transform.position.y, point.y);
            while (Vector3.Distance(transform.position, target) > 0.05f)
            {
                transform.rotation = Quaternion.LookRotation(target - transform.position);
                transform.position = Vector3.Lerp(transform.position, target, walkSpeed * Time.deltaTime / Vector3.Distance(transform.position, target));
                yield return null;
            }
            transform.position = target;
            yield return new WaitForSeconds(point.z);
        }
        Destroy(this);
    }
}
