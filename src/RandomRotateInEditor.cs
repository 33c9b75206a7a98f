/*
 * Scatters placed objects in the editor only. Every eleventh editor Update adds a random spin
 * about local z, and it can drop the object onto the surface below.
 */
using UnityEngine;

[ExecuteInEditMode]
public class RandomRotateInEditor : MonoBehaviour
{
    float stop;
    public bool placeOnFloor;
    public bool rotateWithFloor;
    public float placeOffset;

    // Update is called once per frame
    void Update()
    {
        if (Application.isPlaying)
            return;
        // stop counts ten calls from 0 up to 10, and the eleventh call acts and resets it.
        if(stop < 10)
        {
            stop++;
        }
        else
        {
            transform.Rotate(0, 0, Random.Range(0f, 360f), Space.Self);
            RaycastHit hit;
            // The ray goes down 1000 units against layer mask 1, the Default layer, and ignores
            // triggers.
            if(placeOnFloor && Physics.Raycast(transform.position, Vector3.down, out hit, 1000f, 1, QueryTriggerInteraction.Ignore))
            {
                transform.position = hit.point + placeOffset * Vector3.up;
                if (rotateWithFloor)
                {
                    // This replaces the whole rotation, dropping the random spin, and points local
                    // z along the surface normal.
                    transform.rotation = Quaternion.LookRotation(hit.normal);
                }
            }
            stop = 0;
        }
    }
}
