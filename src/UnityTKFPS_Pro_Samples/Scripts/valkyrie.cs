/*
 * Runs a strike spell in stages. The float object follows a spline; when it stops, FixedUpdate
 * destroys it, shows the strike and starts endIt. After 0.25 seconds endIt swaps the light effect
 * for the hit effect, damages the target, then applies area damage through the trackers that getPT
 * found. The target's controls are turned off from Start until this component is disabled.
 */
using UnityEngine;
using System.Collections;

public class valkyrie : MonoBehaviour
{
	public GameObject target = null;
	public IxleniaAttack shooterKA = null;
	public GameObject valkyrie_float = null;
	public GameObject float_particles = null;
	FollowSpline fs = null;
	public GameObject valkyrie_strike = null;
	public GameObject lightFX = null;
	public GameObject hitFX = null;

	public int damage = 10;
	public int IxleniaSelect_ID = -1;

	public float explosiveRange = 3.0f;

	PlayerTracker pt = null;
	BreakableTracker bt = null;
	IxleniaControls kc = null;

	/// <summary>
	/// Takes the first GameObject whose name matches "_KWAS_GameObj" ignoring case. If none
	/// matches, pt and bt stay null.
	/// </summary>
	void	getPT()
	{
		string	findName = "_KWAS_GameObj";
		GameObject	first_pt = null;

		Object[]	list = GameObject.FindObjectsOfType(typeof(GameObject));
		foreach(GameObject go in list)
		{
			if (go.name.ToLower().Equals(findName.ToLower()))
			{
				first_pt = go;
				break;
			}
		}
		if (first_pt != null)
		{
			pt = (PlayerTracker)first_pt.GetComponent(typeof(PlayerTracker));
			bt = (BreakableTracker)first_pt.GetComponent(typeof(BreakableTracker));
		}
	}
	
	void	Awake()
	{
		if (hitFX) {
			hitFX.SetActiveRecursively(false);
		}
		if (valkyrie_strike) {
			valkyrie_strike.SetActiveRecursively(false);
		}
	}

	// Use this for initialization
	void Start () {
		getPT();

		if (valkyrie_float != null) {
			fs = (FollowSpline)valkyrie_float.GetComponent(typeof(FollowSpline));
		}

		if (target) {
			kc = (IxleniaControls)target.GetComponent(typeof(IxleniaControls));
			if (kc) {
				kc.setNoControl(true);	// prevent animating
			}
		}
	}

	void OnDisable()
	{
		if (kc) {
			kc.setNoControl(false);
		}
	}

	void FixedUpdate()
	{
		if ((fs != null) && fs.isAtStop()) {
			if (float_particles) {
				float_particles.transform.parent = gameObject.transform;
			}
			Destroy(valkyrie_float);
			// Clearing fs makes this branch run only once.
			fs = null;

			valkyrie_strike.SetActiveRecursively(true);
			StartCoroutine(endIt());
		}
	}

	IEnumerator endIt()
	{
		yield return new WaitForSeconds(0.25f);

		if (lightFX) {
			lightFX.SetActiveRecursively(false);
		}
		if (hitFX) {
			hitFX.SetActiveRecursively(true);
		}

		if (target) {
			IxleniaAttack ka = (IxleniaAttack)target.GetComponent(typeof(IxleniaAttack));
			if (ka && shooterKA) {
				ka.setDamage(shooterKA.gameObject,
						damage, IxleniaSelect_ID, 0, valkyrie_strike.transform.position, true);
				explosiveDamage();
			}
		}
	}

	/// <summary>
	/// One index walks actors and breakables together. The loop count is the largest of the actor,
	/// breakable and spawner counts. With 4 actors, 6 breakables and 2 spawners it runs 6 times:
	/// actors are checked for i below 4 and breakables for all 6.
	/// </summary>
	public void explosiveDamage()
	{
		float	min_dist_sqr;
		int		i, my_pc;

		Vector3	my_pos = transform.position;

		my_pc = pt.getActorCount(); 
		if (my_pc < bt.getBreakableCount()) my_pc = bt.getBreakableCount();
		if (my_pc < pt.getSpawnerCount()) my_pc = pt.getSpawnerCount();

		min_dist_sqr = explosiveRange * explosiveRange;

		for (i=0 ; i<my_pc ; i++)
		{
			if (shooterKA == null) break;

			// Actor positions equal to Vector3.zero are skipped.
			if (pt.getActorPos(shooterKA.getTeamID(), i, false) != Vector3.zero)
			{
				Vector3 delta = my_pos - pt.getActorPos(shooterKA.getTeamID(), i, false);

				// The distance is compared squared, so explosiveRange 3 means sqrMagnitude under
				// 9. Actors take damage plus the shooter's attackSpellDmg.
				if (i < pt.getActorCount() &&
				    delta.sqrMagnitude < min_dist_sqr)
				{
					pt.getActorKA(i).ApplySpellDamage(
							shooterKA.gameObject,
							shooterKA.IxleniaSelect_ID,
							shooterKA,
							damage + shooterKA.attackSpellDmg, 
								transform, true);
				}
			}

			// Breakables get only attackSpellDmg together with the squared range, and their range
			// check happens inside bt.applyDamage.
			if (i < bt.getBreakableCount())
			{
				bt.applyDamage(i, transform,
					shooterKA.attackSpellDmg, min_dist_sqr);
			}
		}
	}
}
