/*
 * Follows paths for one agent: GoTo queues a request on AIPathControl.net, OnAIPathComplete stores
 * the returned waypoints, and findPathTo hands out the current waypoint. Seeking ends, and
 * searchFailed is called on AIs, when the destination is within arrivalRadius, the list empties,
 * no new waypoint is reached for 5 seconds, or the next waypoint is over 800 units away.
 */
using UnityEngine;
using System.Collections;

public class AIPaths : MonoBehaviour
{
	private ArrayList path;
	Vector3 lastPos = Vector3.zero;
	Vector3 destination;

	public string[] requiredTags;
	public string[] excludedTags;
	public float maxFrameTime = .01f;
	public float radius = 1;
	public float arrivalRadius = 2;

	private float seekTimer = 0;
	private AIIxleniaShade AIs;
	bool inited = false;
	
	public void Start()
	{
		AIs = GetComponent(typeof(AIIxleniaShade)) as AIIxleniaShade;
		GameObject PathControl = GameObject.Find("PathControl");
		
		// Without an object named PathControl the component disables itself, and inited stays
		// false so stopPath never calls removePath.
		if( !PathControl )
		{
			this.enabled = false;
			return;
		}
		
		inited = true;
	}
	
	void OnDisable()
	{		
		// When the whole GameObject is being deactivated, nothing is cleared.
		if( !gameObject.active )
		{
			return;
		}
		
		GameObject PathControl = GameObject.Find("PathControl");
		if( PathControl && PathControl.active )
		{
			stopPath();
		}
		else if( path != null )
		{
			path.Clear();		
		}
	}
	
	public void stopPath()
	{
		if( inited )
		{
			AIPathControl.net.removePath( this.gameObject );
		}
		if( path != null && path.Count > 0 )
		{
			path.Clear();
		}
		path = null;
	}
	
	public void stopSeeking()
	{
		stopPath();
		if( AIs )
		{
			AIs.searchFailed();
		}
		lastPos = Vector3.zero;
		seekTimer = 0;
		path = null;
	}
	
	/// <summary>
	/// Returns the front waypoint, or Vector3.zero with no path. Coming within radius +
	/// arrivalRadius of it (3 units with the defaults) pops it, though this call still returns it.
	/// seekTimer moves 5 s ahead whenever the front waypoint changes or one is reached.
	/// </summary>
	public Vector3 findPathTo(Vector3 toPos)
	{
		Vector3 wayPoint = Vector3.zero;
		Vector3 returnWaypoint = Vector3.zero;
		
		if( path != null )
		{
			if( path.Count > 0 )
			{
				wayPoint = (Vector3)path[0];
				if( lastPos != wayPoint ) // if we have a timer for goals we shouldn't have to search all the time
				{
					seekTimer = Time.time + 5;
				}
				returnWaypoint = wayPoint;			
				lastPos = wayPoint;
			}
			
			if( path.Count > 0 )
			{
				Vector3 dist = wayPoint - gameObject.transform.position; 
				if( dist.magnitude <= radius + arrivalRadius)
				{
					path.RemoveAt( 0 );
					seekTimer = Time.time + 5;
				}
			}
			
			if( path.Count > 0 )
			{
				Vector3 dist = wayPoint - gameObject.transform.position; 
				if( dist.magnitude > 800 )
				{
					stopSeeking();
					return Vector3.zero;
				}
			}
			
			if( ( destination - gameObject.transform.position ).magnitude < arrivalRadius || ( path != null && path.Count == 0 ) || ( seekTimer > 0 && seekTimer < Time.time )) // can't get there, or can't find way there, or reached destination
			{
				stopSeeking();
			}
		}		

		return returnWaypoint;
	}
	
	public void GoTo(Vector3 dest)
	{	
		stopPath();
		destination = dest;
		AIPathControl.net.findPathTo( gameObject, OnAIPathComplete, dest );
	}
	
	/// <summary>
	/// ToPath may be null; the previous list is cleared before being replaced.
	/// </summary>
	public void OnAIPathComplete(ArrayList ToPath)
	{
		if( path != null && path.Count > 0 )
		{
			path.Clear();
		}
		
		path = ToPath;
	}
	
	public void OnDrawGizmos()
	{
		Gizmos.color = Color.red;
		Gizmos.DrawWireSphere(this.transform.position, radius);
	}
}
