/*
 * Damages tagged characters staying in its trigger, at most once per cooldown each, and reports
 * each hit from Yorger's position. A 10-slot table stores each target and its next allowed strike
 * time. Targets on teamID, or without IxleniaAttack, are skipped.
 */
using UnityEngine;

public class yorg : MonoBehaviour
{
	public IxleniaAttack castorKA = null;
	public GameObject Yorger = null;
	public int damage = 10;
	public int IxleniaSelect_ID = -1;
	public int teamID = -1;

	struct	target_s
	{
		public GameObject	target;
		public float		lastStrikeTime;
	};
	target_s[] targets = new target_s[10];

	void OnTriggerStay(Collider c)
	{
		if (c.CompareTag("Player") ||
		    c.CompareTag("NPC") ||
		    c.CompareTag("Enemy") ||
		    c.CompareTag("netPlayer") ||
		    c.CompareTag("aiPlayer"))
		{
			strikeTarget(c.gameObject);
		}
	}

	/// <summary>
	/// On first contact the first empty slot is taken and damage is dealt at once, with the next
	/// strike allowed after more than 2 seconds, then once per 2.5 seconds. If all slots hold other
	/// live targets, the new one is ignored. Slots whose target was destroyed compare equal to null
	/// and can be reused.
	/// </summary>
	bool	strikeTarget(GameObject target)
	{
		bool	found = false;
		int		first_open = -1;

		for (int i=0 ; i<targets.Length ; i++)
		{
			if (targets[i].target == null && first_open == -1)
			{
				first_open = i;
			}

			if (targets[i].target == target)
			{
				found = true;
				if (targets[i].lastStrikeTime < Time.time)
				{
					// The cooldown is renewed before the team check, so same-team targets keep
					// their slot without ever being damaged.
					targets[i].lastStrikeTime = Time.time + 2.5f;
					IxleniaAttack ka = (IxleniaAttack)target.GetComponent(typeof(IxleniaAttack));
					if (!ka) return false;
					if (ka.getTeamID() == teamID) return false;

					ka.setDamage(null,
						damage, IxleniaSelect_ID, 0, Yorger.transform.position, false);
					return true;
				}
				break;
			}
		}

		if (!found && first_open > -1)
		{
			targets[first_open].target = target;
			targets[first_open].lastStrikeTime = Time.time + 2.0f;
			IxleniaAttack ka = (IxleniaAttack)target.GetComponent(typeof(IxleniaAttack));
			if (!ka) return false;
			if (ka.getTeamID() == teamID) return false;

			ka.setDamage(null,
				damage, IxleniaSelect_ID, 0, Yorger.transform.position, false);
			return true;
		}

		return false;
	}
}
