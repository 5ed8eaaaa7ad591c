/*
 * Runs a timed build sequence once on start. It plays this object's sound and then its parent's,
 * enables every FollowSpline on this object and its children, and spawns flames. It then spawns
 * the gateway prefab, hands it the level and spawner names, and destroys itself. With default
 * values these steps fall at 1, 4, 5, 10 and 14 seconds.
 */
using UnityEngine;
using System.Collections;

public class LOD_GatewayActivate : MonoBehaviour 
{
	public GameObject 		gateway;
	public GameObject 		flames;
	public string		levelName = "";
	public string		spawnerName = "";
	public float		timeToBuild = 5.0f;
	public float 		startDelay = 4.0f;
	
	// Use this for initialization
	IEnumerator Start () 
	{
		yield return new WaitForSeconds(1.0f);
		AudioSource source = ((AudioSource)gameObject.GetComponent(typeof(AudioSource)));
		source.Play();
		
		yield return new WaitForSeconds(startDelay-1.0f);
		source = ((AudioSource)gameObject.transform.parent.gameObject.GetComponent(typeof(AudioSource)));
		source.Play();
		
		yield return new WaitForSeconds(1.0f);
		Component []Splines = gameObject.GetComponentsInChildren(typeof(FollowSpline));
		for(int i=0; i<Splines.Length; i++)
		{
			FollowSpline fs = ((FollowSpline)Splines[i]);
			// Sets the component's own enabled flag, so each spline's Start and FixedUpdate begin
			// running only from this point.
			fs.enabled = true;
		}
		
		yield return new WaitForSeconds(timeToBuild);
		Instantiate(flames, gameObject.transform.position, gameObject.transform.rotation);
		
		yield return new WaitForSeconds(4.0f);
		GameObject go = (GameObject)Instantiate(gateway, gameObject.transform.position, gameObject.transform.rotation);
		// The gateway prefab must carry a LoadLevelTrig somewhere in its hierarchy.
		LoadLevelTrig llt = ((LoadLevelTrig)go.GetComponentInChildren(typeof(LoadLevelTrig)));
		llt.levelName = levelName;
		llt.spawnerName = spawnerName;
		
		Destroy(gameObject);	
	}
}
