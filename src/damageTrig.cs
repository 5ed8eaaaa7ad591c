/*
 * Damages or heals any tagged character entering the trigger by a share of its full health.
 */
using UnityEngine;

public class damageTrig : MonoBehaviour
{
    public bool isHealer; //dont damage player, but heal them.
    public float damagePercent = 0.1f; // 0.1f = 10%

    void Start()
    {
        gameObject.layer = 2;
    }

    void OnTriggerEnter(Collider c)
    {
        if (c.CompareTag("Player") || c.CompareTag("NPC") || c.CompareTag("Enemy") || c.CompareTag("netPlayer")
            || c.CompareTag("aiPlayer"))
        {
            IxleniaAttack ka = (IxleniaAttack)c.gameObject.GetComponent(typeof(IxleniaAttack));
            if (ka)
            {
                // The result is truncated to an int: 250 full health at 0.1 gives 25, while 5 full
                // health gives 0.5, which becomes 0.
                int dam = (int)(ka.getFullHealthPoints() * damagePercent);
                if (isHealer)
                {
                    ka.ApplyHeal(dam);
                }
                else ka.ApplyStraightDamage(-1, dam, transform);
            }
        }
    }

}
