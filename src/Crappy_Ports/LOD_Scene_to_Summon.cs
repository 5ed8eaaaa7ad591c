/*
 * A trigger that summons a gateway once. Start finds the player-select and sun-light components,
 * and outside demo mode it starts watchIt, which removes the trigger once saved progress has
 * passed this scene and act. When the player enters, or the main camera does in demo or intro
 * mode, and demo, intro or a positive "bone" count in the inventory allows it, OnTriggerEnter does
 * the summon. It spawns LOD_Summoner and hands levelName and spawnerName to its
 * LOD_GatewayActivate, mutes the level audio, and resets the time of day and the skybox.
 * restartMusic then restores the audio and the time later.
 */
using UnityEngine;
using System.Collections;

public class LOD_SummonTrig : MonoBehaviour
{
	public string	levelName;
	public string	spawnerName;

	public GameObject levelMusic = null;
	public GameObject levelAmbient = null;

	public Material LOD_SummonSkyBox = null;
	public GameObject LOD_Summoner = null;
	public GameObject lodgateway = null;
	public int scene = 0;
	public int act = 0;

	public float restartMusicIn = 21.0f;

	IxleniaSelect ks = null;
	GameTime gt = null;
	Inventory inv = null;
	
	void Start ()
	{
		if (ks == null) {
			ks = (IxleniaSelect)GameObject.Find("_PlayerSelect").GetComponent(
					typeof(IxleniaSelect));
		}

		if (GameObject.Find("Directional Sun Light")) {
			gt = (GameTime)GameObject.Find("Directional Sun Light").GetComponent(
					typeof(GameTime));
		}

		// The watcher runs only outside demo mode, so in demo mode the trigger stays no matter
		// what the progress is.
		if (!ks.isDemoMode) {
			StartCoroutine(watchIt());
		}
	}

	IEnumerator	watchIt()
	{
		while (Application.isPlaying)
		{
			if (ks != null && ks.getCurrentIxlenia(0) != null)
			{
				// Progress is compared scene first, then act. With scene 2 and act 1, a save at
				// scene 2 act 2 or scene 3 act 0 has passed it, but scene 2 act 1 has not.
				if (ks.gameScene > scene || (ks.gameScene == scene && ks.gameAct > act))
				{
					if (lodgateway) {
						lodgateway.SetActiveRecursively(true);
					}

					// Unity destroys children with their parent, so the children are detached
					// first and survive the trigger's removal.
					gameObject.transform.DetachChildren();
					Destroy(gameObject);
					break;
				}
			}

			yield return new WaitForSeconds(0.5f);
		}
	}
	
	void OnTriggerEnter (Collider c)
	{
		if (LOD_Summoner == null)
		{
			return;
		}

		if (   c.CompareTag("Player") ||
		    ((ks.isDemoMode || ks.isIntro) && c.CompareTag("MainCamera"))  )
		{
			if (inv == null) {
				inv = (Inventory)GameObject.Find("InventoryCam").GetComponent(
						typeof(Inventory));
			}

			if (ks.isDemoMode || ks.isIntro || inv.getSlotQty(0, "bone", true) > 0) {	// success
				// This stops watchIt. The gameAct increment below would otherwise let the watcher
				// destroy this object, and that would also kill restartMusic.
				StopAllCoroutines();

				if (levelMusic) {
					levelMusic.active = false;
				}
				if (levelAmbient) {
					levelAmbient.active = false;
				}
				GameObject go = GameObject.Instantiate(LOD_Summoner,
							gameObject.transform.position,
							gameObject.transform.rotation) as GameObject;

				LOD_GatewayActivate lga = (LOD_GatewayActivate)go.GetComponentInChildren(
						typeof(LOD_GatewayActivate));
				lga.levelName = levelName;
				lga.spawnerName = spawnerName;
				// Clearing the prefab makes the early return above fire on every later entry, so
				// the summon happens only once.
				LOD_Summoner = null;

				if (gt != null) {
					gt.setTimeOfDay(0);
				}
				if (LOD_SummonSkyBox != null) {
					RenderSettings.skybox = LOD_SummonSkyBox;
				}

				StartCoroutine(restartMusic());

				// The act advances, XP is added and the game is saved only when progress sits
				// exactly at this scene and act.
				if (!ks.isDemoMode && ks.gameScene == scene && ks.gameAct == act) {
				ks.gameAct++;
				int xpadd = ks.getMaxXP(0) + 1;
				ks.addToXP(0, xpadd);
				ks.NPCQuest_SaveGame();
				}
			}
		}
	}

	/// <summary>
	/// After restartMusicIn seconds (21 by default) the audio comes back. The clock goes to hour 12
	/// in demo or intro mode; otherwise it comes from ks.timeOfDay via Deg2Time, cut to an int.
	/// </summary>
	IEnumerator restartMusic()
	{
		yield return new WaitForSeconds(restartMusicIn);

		if (levelMusic) {
			levelMusic.active = true;
		}
		if (levelAmbient) {
			levelAmbient.active = true;
		}

		if (gt != null) {
			if (ks.isDemoMode || ks.isIntro) {
				gt.setTimeOfDay(12);
			} else {
				gt.setTimeOfDay((int)gt.Deg2Time(ks.timeOfDay));
			}
		}
	}
}
