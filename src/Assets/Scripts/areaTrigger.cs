using UnityEngine;
using System.Collections;

public class areaTrigger : MonoBehaviour 
{
	public GameObject[] areagroups; 		//Parent object holding a bunch of game objects
	public GameObject[] doors; 				//Doors to open when in the trigger
	public GameObject[] offAreaGroups;		//Sibling object holding a bunch of objects to turn off that are opaque!
	public bool useOnStay = false;
	public GameObject ChildTrigger = null;
	private bool 	turnDOFoff = false;		//Use this to turn off  depth of field when you enter an AreaTrigger
	public float	maxTime = 5.0f;			//Max amount of time in seconds to turn on all the objects
	private GameObject	mainCamera;			//Maincamera with depthoffield on it
	private DepthOfField dof = null;
	bool inited = false;
	bool playerInside = false;
	IxleniaCamera cam = null;	//Used to turn on Cam if we're in sim mode
	IxleniaSelect ks = null;	//Used to check if we're sim mode
	
	public bool IsPlayerInside()
	{
		return playerInside;
	}
	
	void Awake()
	{
		if (GameObject.Find("_PlayerSelect"))
		{
			IxleniaSelect ks = (IxleniaSelect)GameObject.Find("_PlayerSelect").GetComponent(typeof(IxleniaSelect));
			if (ks.isInSelectMode)
			{
				// A disabled component is not given Start, so Init never runs and inited stays
				// false; the trigger handlers then switch no groups.
				this.enabled = false;
				return;
			}
		}
	}
	
	void Start()
	{
		if (GameObject.Find("_PlayerSelect"))
			ks = (IxleniaSelect)GameObject.Find("_PlayerSelect").GetComponent(typeof(IxleniaSelect));
		gameObject.layer = 2;
		StartCoroutine(Init());
	}
	
	IEnumerator Init()
	{
		// Until this wait ends, inited is false, so entering or leaving only updates playerInside.
		yield return new WaitForSeconds(1);
		mainCamera = GameObject.Find("Player_Camera");
		cam = (IxleniaCamera)GameObject.FindWithTag("MainCamera").GetComponent(typeof(IxleniaCamera));
		dof = (DepthOfField)mainCamera.GetComponent(typeof(DepthOfField));
		inited = true;
		if (areagroups != null)
		{
			// If the player came in during the wait, the groups are left as they are.
			if (!playerInside)
				setAreaGroupsOn(false);
		}
		else
			Debug.LogWarning("No area GROUPS!! Please assign one");
	}
	
	void setAreaGroupsOn(bool inBool)
	{
		if (inited)
		{
			// Cancels any sweep still running, so an on sweep and an off sweep never interleave.
			StopAllCoroutines();
			StartCoroutine(areaGroupUpdate(inBool));
			if (inited)
				StartCoroutine(offAreaGroupUpdate(!inBool));
		}
	}
	
	IEnumerator areaGroupUpdate(bool inBool)
	{
		if (areagroups != null)
		{
			// Spreads the switch-on over maxTime, e.g. 5 s over 20 groups is 0.25 s each; 100
			// groups would give 0.05 s, raised to 0.1. Switching off always steps every 0.1 s.
			float triggerDelay = maxTime/areagroups.Length;
			if (triggerDelay < 0.1f)
				triggerDelay = 0.1f;
			for(int i = 0; i < areagroups.Length; i++)
			{
				areagroups[i].SetActiveRecursively(inBool);
				if (inBool)
					yield return new WaitForSeconds(triggerDelay);//Make a bunch of frustum checks and then take a break... for time
				else
					yield return new WaitForSeconds(0.1f);
			}
		}
	}
	
	IEnumerator offAreaGroupUpdate(bool inBool)
	{
		if (offAreaGroups != null)
		{
			// Called with the opposite flag, so these go off while the area groups come on, and
			// back on when those go off.
			float triggerDelay = maxTime/offAreaGroups.Length;
			if (triggerDelay < 0.1f)
				triggerDelay = 0.1f;
			for(int i = 0; i < offAreaGroups.Length; i++)
			{
				offAreaGroups[i].SetActiveRecursively(inBool);
				if (inBool)
					yield return new WaitForSeconds(triggerDelay);//Make a bunch of frustum checks and then take a break... for time
				else
					yield return new WaitForSeconds(0.1f);
			}
		}
	}
	
	void resetSettings()
	{
		if (!inited)
			return;
		mainCamera.camera.farClipPlane = 200.0f;
		if (doors != null)
		{
			for (int i = 0; i < doors.Length; i++)
			{
				// Any non-zero y angle counts as open, and doDoor is sent to close the door.
				if (doors[i].transform.localEulerAngles.y != 0)	//Make sure the door is always closed
					doors[i].SendMessage("doDoor");
			}
		}
	}
	
	void OnTriggerEnter(Collider c)
	{
		bool ballsTone = false;
		// In the editor or sim editor, a flying MainCamera acts like the player, but only a Player
		// changes playerInside.
		if (Application.isEditor || (ks && ks.getSimEditor()))
		{
			if (cam != null && cam.cameraFlyMode)
			{
				if (c.CompareTag("MainCamera"))
				{
					ballsTone = true;
				}
			}
			else
				ballsTone = false;
		}
		if ((c.CompareTag("Player")) || ballsTone)
		{
			bool child = false;
			// While the player is inside ChildTrigger, this trigger leaves the groups alone.
			if (ChildTrigger)
			{
				areaTrigger at = (areaTrigger)ChildTrigger.GetComponent(typeof(areaTrigger));
				if (at.IsPlayerInside())
					child = true;
			}
			if (inited)
			{
				if (!child)
				{
					setAreaGroupsOn(true);
					if (turnDOFoff)
						dof.turnOn(false);	//turn OFF DOF
				}
			}
			if (c.CompareTag("Player"))
				playerInside = true;
		}
	}
	
	void OnTriggerExit(Collider c)
	{
		bool ballsTone= false;
		if (Application.isEditor || (ks && ks.getSimEditor()))
		{
			if (cam != null && cam.cameraFlyMode)
			{
				if (c.CompareTag("MainCamera"))
				{
					ballsTone = true;
				}
			}
			else
				ballsTone = false;
		}
		if ((c.CompareTag("Player")) || ballsTone)
		{
			bool child = false;
			if (ChildTrigger)
			{
				areaTrigger at = (areaTrigger)ChildTrigger.GetComponent(typeof(areaTrigger));
				if (at.IsPlayerInside())
					child = true;
			}
			if (c.CompareTag("Player"))
				playerInside = false;
			if (inited)
			{
				if (!playerInside && !child)
				{
					if (turnDOFoff)
						dof.turnOn(true);	//turn ON DOF
					StopAllCoroutines();
					setAreaGroupsOn(false);
					resetSettings();
				}
			}
		}
	}
    
	float lastOnStayCheck = 0;
	void OnTriggerStay(Collider c)
	{	//Test to see if objects are disabled as stay.
		if (!useOnStay)
			return;
		// While a Player stays inside, the group check runs at most once a second.
		if (lastOnStayCheck < Time.time)
		{
			if (c.CompareTag("Player"))
			{
				lastOnStayCheck = Time.time+1;
				if (areagroups != null)
				{
					for(int i = 0; i < areagroups.Length; i++)
					{
						if (!areagroups[i].active)
							areagroups[i].SetActiveRecursively(true);
					}
				}
				if(offAreaGroups != null)
				{
					for(int i = 0; i < offAreaGroups.Length; i++)
					{
						if (offAreaGroups[i].active)
							offAreaGroups[i].SetActiveRecursively(false);
					}
				}
			}
		}
	}
	
	public void clearTrigger()
	{
		bool foob = false;
		if (Application.isEditor || (ks && ks.getSimEditor()))
		{
			// Keeps everything on when the fly camera is in use and the player is still inside.
			if (cam != null && cam.cameraFlyMode && playerInside)
				foob = true;//IF SIM/EDITOR MODE don't turn off  
		}
		if (inited && !foob)
		{
			if (turnDOFoff)
				dof.turnOn(true);	//turn ON DOF
			StopAllCoroutines();
			setAreaGroupsOn(false);
				resetSettings();
		}
		// Doors are reset even when the groups were kept on.
		if (doors != null)
		{
			for (int i = 0; i < doors.Length; i++)
			{
				doorObject door = (doorObject)doors[i].GetComponent(typeof(doorObject));
				door.resetDoor();
			}
		}
		if (!foob)
			playerInside = false;
	}
	
	void OnApplicationQuit()
	{
		StopAllCoroutines();
		resetSettings();
	}
}
