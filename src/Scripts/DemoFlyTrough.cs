/*
 * Ends a fly-through sequence. After a short start delay it disables a camera and a line-of-sight
 * fader, then tracks the highest index the spline follower has reached. Once that reaches
 * triggerAtIndex, it stops the spline, re-enables both components, toggles the listed objects and
 * loads "StartScreen_demo".
 */
using UnityEngine;
using System.Collections;

public class DemoFlyTrough : MonoBehaviour {

	public FollowSpline fs;
	public IxleniaCamera activateCam;
	public FadeoutLineOfSight fadeCam;
	public int triggerAtIndex;
	public GameObject [] activeObjs;
	public GameObject [] deActiveObjs;
		
	private bool inited;
	private int currentIDX;
	IEnumerator Start()
	{
		// Until this delay ends inited stays false, so FixedUpdate does nothing.
		yield return new WaitForSeconds(0.15f);
		if(activateCam != null)
			activateCam.enabled = false;
		if(fadeCam != null)
			fadeCam.enabled = false;
		
		inited = true;
	}
	
	void FixedUpdate()
	{
		if(!inited)
			return;
		
		if(fs==null)
		{
			enabled = false;
			return;
		}
		// Keeps the maximum, so a spline index that falls back to a lower value does not undo
		// progress.
		if(fs.currentIDX>currentIDX)
			currentIDX = fs.currentIDX;
		
		
		if(currentIDX >= triggerAtIndex)
		{
			if(fs!=null)
			{
				fs.enabled = false;
				// Each reference is cleared once it has been acted on, so every action happens
				// only once.
				fs = null;
			}
			if(activateCam!=null)
			{
				activateCam.enabled = true;
				activateCam = null;
			}
			if(fadeCam!=null)
			{
				fadeCam.enabled = true;
				fadeCam = null;
			}
			
			if(deActiveObjs!=null && deActiveObjs.Length>0)
			{
				for(int i = 0; i < deActiveObjs.Length; i++)
				{
					if(deActiveObjs[i]!=null)
						deActiveObjs[i].SetActiveRecursively(false);
				}
				deActiveObjs = null;
			}
			
			if(activeObjs!=null && activeObjs.Length>0)
			{
				for(int j = 0; j < activeObjs.Length; j++)
				{
					if(activeObjs[j]!=null)
						activeObjs[j].SetActiveRecursively(true);
				}
				activeObjs = null;
			}
			// fs is now null, so the next FixedUpdate disables this component and the trigger does
			// not repeat.
			Application.LoadLevel("StartScreen_demo");
		}
	}
}
