using UnityEngine;

/// <summary>
/// Spins its object about its local z while enabled. Once astrolabeAlign is set it eases its local
/// rotation back to identity instead; the cutscenes give it two seconds.
/// </summary>
public class ConstantRotate : MonoBehaviour
{
    public bool astrolabeAlign;
    // Degrees per second.
    float spinSpeed = 90;

    void Update()
    {
        if (astrolabeAlign)
        {
            transform.localRotation = Quaternion.Lerp(transform.localRotation, Quaternion.identity, Time.deltaTime * 3);
        }
        else
        {
            transform.Rotate(0, 0, spinSpeed * Time.deltaTime, Space.Self);
        }
    }
}
