/*
 * While the player is inside this object's trigger, the material's alpha eases toward zero; after
 * the player leaves, it eases back to the alpha it had at startup.
 */
using UnityEngine;

public class FadeOutCollision : MonoBehaviour
{
    private bool fadeOut;
    private Material mat;
    private float maxTransparency;

    // Start is called before the first frame update
    void Start()
    {
        // Renderer.material returns this renderer's own material instance, so objects sharing the
        // asset are not faded.
        mat = this.GetComponent<Renderer>().material;
        maxTransparency = mat.color.a;
    }

    // Update is called once per frame
    void Update()
    {
        if(fadeOut == true)
        {
            if(mat.color.a > 0)
            {
                Color c = mat.color;
                // Each frame removes a 3×deltaTime share of the alpha, about 5% per frame at 60
                // fps, so the alpha approaches zero without reaching it exactly.
                c.a = Mathf.Lerp(mat.color.a, 0, Time.deltaTime * 3.0f);
                mat.SetColor("_Color", c);
            }
        }
        else if (fadeOut == false)
        {
            if (mat.color.a < maxTransparency)
            {
                Color c = mat.color;
                // Recovers three times slower than the fade-out, easing toward the starting alpha.
                c.a = Mathf.Lerp(mat.color.a, maxTransparency, Time.deltaTime);
                mat.SetColor("_Color", c);
            }
        }
    }

    private void OnTriggerEnter(Collider other)
    {
        if (other.tag == "Player")
        {
            fadeOut = true;
        }
    }

    private void OnTriggerExit(Collider other)
    {
        if (other.tag == "Player")
        {
            fadeOut = false;
        }
    }
}
