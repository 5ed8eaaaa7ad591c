/*
 * Pushes any character-tagged collider that enters: its IxleniaControls receives power and this
 * object's local up axis in world space, and the optional texture animation and sound play.
 */
using UnityEngine;

public class propellerTrig : MonoBehaviour
{
    public float power = 1;
    TextureAnimator ta;
    AudioSource AS;
    void Start()
    {
        gameObject.layer = 2;
        ta = (TextureAnimator)gameObject.GetComponent(typeof(TextureAnimator));
        AS = (AudioSource)gameObject.GetComponent(typeof(AudioSource));
    }

    void OnTriggerEnter(Collider c)
    {

        if (c.CompareTag("Player") || c.CompareTag("NPC") || c.CompareTag("Enemy") || c.CompareTag("netPlayer") || c.CompareTag("aiPlayer"))
        {
            IxleniaControls kc = (IxleniaControls)c.gameObject.GetComponent(typeof(IxleniaControls));
            if (kc)
                kc.propeller(power, transform.TransformDirection(Vector3.up));

            // The animation and sound play for these tags even when the collider has no
            // IxleniaControls.
            if (ta)
                ta.playIt();
            if (AS)
                AS.Play();
        }
    }
}
