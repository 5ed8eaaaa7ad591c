/*
 * Moves this object each physics step along a closed cubic curve through Points, with Rotations
 * and Speeds giving a rotation and a speed for each point; addSpline, insertSpline and
 * replaceSpline edit these arrays. Curve time T comes from StartTime and Speed: its integer part
 * picks the segment and its fraction places the object inside it. Changes of speed or of stopIDX
 * rewrite StartTime, so T either stays continuous or restarts. getCurrentTransform walks a
 * separate cursor, curPos, through the points, and insertSpline and replaceSpline act on the point
 * that cursor last returned.
 */
using UnityEngine;

public class FollowSpline : MonoBehaviour 
{
	public float 				Speed = 1.0f;
	public float 				Tightness = 0.5f;
	public int					currentIDX = 0;
	public Vector3 				[]Points;
	public Quaternion 			[]Rotations;
	public float 				[]Speeds;
	public bool					stopAtPoint = false;
	public int					stopIDX = 0;
    /// <summary>
    /// Holds the stopIDX value seen last; a mismatch in FixedUpdate triggers the StartTime reset.
    /// </summary>
    private int                 lastStopAtIDX;
	/// <summary>
	/// This is distinct from the component's enabled property and is set only in Start, so a spline
	/// that starts with no points stays idle even after points are added.
	/// </summary>
	private bool 				Enabled;
	private float StartTime;
	public bool					playerInReverse = false;
	public int					[]skipIDXs = null;
	/// <summary>
	/// Cursor for getCurrentTransform, separate from currentIDX, which FixedUpdate writes.
	/// </summary>
	private int					curPos = 0;
	public bool					useLocalSpace = false;

	// Use this for initialization
	void Start ()
	{
		if(Points.Length > 0)
		{
			Enabled = true;
		}
		StartTime = Time.time;
	}

	public void setStartTime(float inTime)
	{
		StartTime = inTime;
	}

	public float getStartTime()
	{
		return StartTime;
	}

	void FixedUpdate() 
	{
		if(!Enabled)
		{
			return;
		}

		// While stopping is on and the object sits within 0.01 of Points[stopIDX], playback
		// freezes there and currentIDX reports the stop.
		if(stopAtPoint && isAtStop())
		{
			currentIDX = stopIDX;
			return;
		}

		// When stopIDX changes, StartTime is moved so that T restarts at the previous stop index
		// times Speed. For example, lastStopAtIDX 3 with Speed 1 gives T = 3, the segment from
		// point 3; in reverse the offset is mirrored.
		if(lastStopAtIDX != stopIDX)
		{
			StartTime = Time.time - (lastStopAtIDX);
			if(playerInReverse)
			{
				StartTime = Time.time + (lastStopAtIDX);
			}

            lastStopAtIDX = stopIDX;
		}

		int Size = Points.Length;
		if(Size == 0)
		{
			return;
		}
		else if(Size == 1)
		{
			if(useLocalSpace)
			{
				transform.localPosition = Points[0];
				transform.localRotation = Rotations[0]; 
			}
			else
			{
				transform.position = Points[0];
				transform.rotation = Rotations[0]; 
			}
			return;
		}

		// A zero Speed would freeze T, so it is forced to 1.
		if(Speed == 0)
		{
			Speed = 1.0f;
		}
		float T = (Time.time - StartTime) * Speed;
		// In reverse, T runs negative as time passes.
		if(playerInReverse)
		{
			T = (StartTime - Time.time) * Speed;
		}

		float Ratio = fract(T);

		// C# % keeps the sign, so a negative T gives a negative Pos, which is folded back: with 5
		// points, T = -1.3 floors to -2, giving Pos 3 and Ratio 0.7. Going forward, T = 7.3 gives
		// Pos 2 and Ratio 0.3.
		int Pos = ((int) Mathf.Floor(T) % Size);
		if(playerInReverse)
		{
			if(Pos < 0)
			{
				Pos = Points.Length + Pos;
			}
		}

		// The segment runs from P1 to P2, with P0 and P3 as the neighbours used for tangents;
		// clamp wraps the indices so the curve closes on itself.
		Vector3 P0 = Points[clamp(Pos - 1, Size)];
		Vector3 P1 = Points[clamp(Pos + 0, Size)];
		Vector3 P2 = Points[clamp(Pos + 1, Size)];
		Vector3 P3 = Points[clamp(Pos + 2, Size)];

		// Cubic Hermite basis: at Ratio 0 the result is P1 and at Ratio 1 it is P2, with M1 and M2
		// as the end tangents.
		float T1 = 2.0f * Ratio * Ratio * Ratio - 3.0f * Ratio * Ratio + 1.0f;
		float T2 = -2.0f * Ratio * Ratio * Ratio + 3.0f * Ratio * Ratio;
		float T3 = Ratio * Ratio * Ratio - 2.0f * Ratio * Ratio + Ratio;
		float T4 = Ratio * Ratio * Ratio - Ratio * Ratio;

		// Tangents are scaled neighbour differences. Tightness 0.5 gives a Catmull-Rom curve;
		// Tightness 0 moves in straight lines between points, easing in and out at each one.
		Vector3 M1 = (P2 - P0) * Tightness;
		Vector3 M2 = (P3 - P1) * Tightness;

		Vector3 Final = (P1 * T1 + P2 * T2 + M1 * T3 + M2 * T4);

		if(useLocalSpace)
		{
			transform.localPosition = Final;
		}
		else
		{
			transform.position = Final;
		}

		Quaternion R0 = Rotations[clamp(Pos + 0, Size)]; 
		Quaternion R1 = Rotations[clamp(Pos + 1, Size)];
		// Identity rotations mean no rotation was given, so the rotation is blended only when both
		// ends are set; otherwise the object keeps its current rotation. The ease-in-out weight T2
		// is the blend factor.
		if(R0 != Quaternion.identity && R1 != Quaternion.identity)
		{
			Quaternion F = Quaternion.Lerp(R0, R1, T2);
			if(useLocalSpace)
			{
				transform.localRotation = F;
			}
			else
			{
				transform.rotation = F;
			}
		}

		// Switching to the segment's own speed rescales elapsed time by old speed over new speed
		// so that T does not jump: 4 seconds at speed 1 becomes 2 seconds at speed 2, and both
		// give T = 4. Only indices that have a Speeds entry take part.
		if(Pos < Speeds.Length && Speed != Speeds[clamp(Pos + 0, Size)])
		{
			// change SPEED
			float curTime = Time.time - StartTime;
			if(playerInReverse)
			{
				curTime = StartTime - Time.time;
			}

			curTime *= Speed / Speeds[clamp(Pos + 0, Size)];
			StartTime = Time.time - curTime;
			if(playerInReverse)
			{
				StartTime = Time.time + curTime;
			}
			Speed = Speeds[clamp(Pos + 0, Size)];
		}

		currentIDX = Pos;
	}

	/// <summary>
	/// Wraps by one period only, so it is valid for idx from -size to 2*size-1: with size 5, -1
	/// gives 4 and 6 gives 1.
	/// </summary>
	int clamp(int idx, int size)
	{
		return (idx >= 0 ? (idx < size ? idx : idx - size) : size + idx);
	}

	/// <summary>
	/// Returns the fractional part in [0,1), negatives included: fract(-1.3) is 0.7.
	/// </summary>
	float fract(float x) {
		return x - Mathf.Floor(x);
	}

	public int getCurrentIDX()
	{
		return currentIDX;
	}
	/// <summary>
	/// Returns the speed of the segment FixedUpdate last used; Speeds must reach that index.
	/// </summary>
	public float getCurrentSpeed()
	{
		return Speeds[currentIDX];
	}
	
	/// <summary>
	/// Appends the object's transform, local or world to match useLocalSpace, as a new last point
	/// with the current Speed. Rotations and Speeds must have at least as many entries as Points.
	/// </summary>
	public void addSpline(GameObject go)
	{
		Vector3 curPos = go.transform.position;
		Quaternion curRot = go.transform.rotation;
		if(useLocalSpace)
		{
			curPos = go.transform.localPosition;
			curRot = go.transform.localRotation;
		}
		int currentNum = 0;
		if(Points != null)
		{
			currentNum = Points.Length;
		}
		
		if(currentNum == 0)
		{
			currentNum++;
			Points = new Vector3[currentNum];
			Rotations = new Quaternion[currentNum];
			Speeds = new float[currentNum];
			Points[0] = curPos;
			Rotations[0] = curRot;
			Speeds[0] = Speed;
		}
		else
		{
			Vector3 []oldPoints = new Vector3[Points.Length];
			Quaternion []oldRotations = new Quaternion[Rotations.Length];
			float []oldSpeeds = new float[Speeds.Length];
			for(int i=0; i<Points.Length; i++)
			{
				oldPoints[i] = Points[i];
				oldRotations[i] = Rotations[i];
				oldSpeeds[i] = Speeds[i];
			}
			
			currentNum++;
			Points = new Vector3[currentNum];
			Rotations = new Quaternion[currentNum];
			Speeds = new float[currentNum];
			for(int i=0; i<oldPoints.Length; i++)
			{
				Points[i] = oldPoints[i];
				Rotations[i] = oldRotations[i];
				Speeds[i] = oldSpeeds[i];
			}
			Points[currentNum-1] = curPos;
			Rotations[currentNum-1] = curRot;
			Speeds[currentNum-1] = Speed;
		}	
	}

	/// <summary>
	/// Inserts the object's transform at the point last returned by getCurrentTransform (index 0 if
	/// none), shifting that point and all later ones up by one. The new point copies the speed of
	/// the point it displaces.
	/// </summary>
	public void insertSpline(GameObject go)
	{
		Vector3 curPos = go.transform.position;
		Quaternion curRot = go.transform.rotation;
		if(useLocalSpace)
		{
			curPos = go.transform.localPosition;
			curRot = go.transform.localRotation;
		}
		int currentNum = Points.Length;
		int insertPos = this.curPos-1;
		if(insertPos < 0)
		{
			insertPos = 0;
		}
		if(currentNum == 0)
		{
			currentNum++;
			Points = new Vector3[currentNum];
			Rotations = new Quaternion[currentNum];
			Speeds = new float[currentNum];
			Points[0] = curPos;
			Rotations[0] = curRot;
			Speeds[0] = Speed;
		}
		else
		{
			Vector3 []oldPoints = new Vector3[Points.Length];
			Quaternion []oldRotations = new Quaternion[Rotations.Length];
			float []oldSpeeds = new float[Speeds.Length];
			int i;
			for(i=0; i<Points.Length; i++)
			{
				oldPoints[i] = Points[i];
				oldRotations[i] = Rotations[i];
				oldSpeeds[i] = Speeds[i];
			}

			currentNum++;
			Points = new Vector3[currentNum];
			Rotations = new Quaternion[currentNum];
			Speeds = new float[currentNum];
			int tempPos = 0;
			for(int j=0; j<Points.Length; j++)
			{
				if(j == insertPos)
				{
					Points[j] = curPos;
					Rotations[j] = curRot;
					Speeds[j] = oldSpeeds[tempPos];
				}
				else
				{
					Points[j] = oldPoints[tempPos];
					Rotations[j] = oldRotations[tempPos];
					Speeds[j] = oldSpeeds[tempPos];
					tempPos++;
				}
			}
		}	
	}

	/// <summary>
	/// Overwrites the position and rotation of the point last returned by getCurrentTransform and
	/// leaves its speed unchanged.
	/// </summary>
	public void replaceSpline(GameObject go)
	{
		Vector3 curPos = go.transform.position;
		Quaternion curRot = go.transform.rotation;
		if(useLocalSpace)
		{
			curPos = go.transform.localPosition;
			curRot = go.transform.localRotation;
		}

		int replacePos = this.curPos-1;
		if(replacePos < 0)
		{
			replacePos = 0;
		}
		
		Points[replacePos] = curPos;
		Rotations[replacePos] = curRot;
		Debug.Log("replaced["+replacePos+"]");
	}

	/// <summary>
	/// Hands out one point per call in order, wrapping to the first after the last, and returns
	/// whether the points are in local space. On an empty spline it returns zero and identity and
	/// leaves the cursor alone.
	/// </summary>
	public bool getCurrentTransform(out Vector3 pos,out Quaternion rot)
	{
		pos = Vector3.zero;
		rot = Quaternion.identity;
		
		if(Points.Length > 0)
		{
			if(curPos > (Points.Length-1))
			{
				curPos = 0;
			}
			pos = Points[curPos];
			rot = Rotations[curPos];
			Debug.Log("curPos["+curPos+"]");
			curPos++;
		}
		return useLocalSpace;
	}

	public int getCurPos()
	{
		return curPos;
	}
	
	public void OnDrawGizmosSelected()
	{
		if(Points != null && Points.Length > 0)
		{
			for(int i=0; i<Points.Length; i++)
			{
				Vector3 curPos = Points[i];
				Vector3 nextPos = Points[0];
				// Local points are relative to the parent, so they are passed through the parent's
				// transform to be drawn in world space.
				if(useLocalSpace && gameObject.transform.parent)
				{
					curPos = gameObject.transform.parent.TransformPoint(Points[i]);
				}

				if(i+1 < Points.Length)
				{
					nextPos = Points[i+1];
				}
				else
				{
					nextPos = Points[0];
				}
				if(useLocalSpace && gameObject.transform.parent)
				{
					nextPos = gameObject.transform.parent.TransformPoint(nextPos);
				}

				Gizmos.color = Color.white;
				Gizmos.DrawSphere(curPos, 0.1f);

				Gizmos.color = Color.gray;
				Gizmos.DrawLine(curPos, nextPos);
			}
		}
	}

	/// <summary>
	/// Wraps idx into range by one step, then moves it past any run of indices listed in skipIDXs,
	/// by +1 going forward or -1 in reverse. Each recursion restarts the search at the matched
	/// entry n, so going forward with skipIDXs {2,3}, 2 becomes 3 and then 4. In reverse, only
	/// entries above n are scanned.
	/// </summary>
	public int checkForSkipIDX(int idx, int n)
	{
		int _idx = idx;
		if(_idx < 0)
		{
			_idx = (Points.Length-1);
		}
		else if(_idx > (Points.Length-1))
		{
			_idx = 0;
		}
		
		if(skipIDXs != null)
		{
			if(!playerInReverse)
			{
				for(int i=n; i<skipIDXs.Length; i++)
				{
					if(_idx == skipIDXs[i])
					{
						_idx += 1;
						_idx = checkForSkipIDX(_idx, i);
						break;
					}
				}
			}
			else
			{
				for(int i=(skipIDXs.Length-1); i>n; i--)
				{
					if(_idx == skipIDXs[i])
					{
						_idx -= 1;
						_idx = checkForSkipIDX(_idx, i);
						break;
					}
				}
			}
		}
		
		return _idx;
	}

	/// <summary>
	/// Compares the current position with Points[stopIDX] in the same space as the points; an
	/// out-of-range stopIDX never counts as a stop.
	/// </summary>
	public bool isAtStop()
	{
		if(stopIDX < Points.Length)
		{
			Vector3 myPos = transform.position - Points[stopIDX];
			if(useLocalSpace)
			{
				myPos = transform.localPosition - Points[stopIDX];
			}
			if(myPos.magnitude < 0.01f)
			{
				return true;
			}
		}
		return false;
	}
}
