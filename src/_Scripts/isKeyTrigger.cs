/*
 * When the player first touches this trigger, the object is parented to the player and passed to
 * the player's KWASAnimate to mount under mountName; isMounted makes this happen only once.
 */
using UnityEngine;

public class isKeyTrigger : MonoBehaviour
{

    public string mountName;
    bool isMounted;
    void Start()
    {
        gameObject.layer = 2;
    }


    void OnTriggerEnter(Collider c)
    {
        if (isMounted)
            return;

        if (c.CompareTag("Player") && mountName != null)
        {
           
            KWASAnimate anim = (KWASAnimate)c.gameObject.GetComponent(typeof(KWASAnimate));
            if (anim)
            {


                transform.parent = c.gameObject.transform;
                transform.position = Vector3.zero;
                transform.rotation = Quaternion.identity;
                anim.mount(transform, mountName);
                isMounted = true;
            }
        }
    }

}
