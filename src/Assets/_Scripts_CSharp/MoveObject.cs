/*
 * Moves this object back and forth by moveSpeed each physics step between startPosition and
 * endPosition, both taken as offsets from its starting position. On passing a target it keeps
 * going while slowing by 10% per step. It reverses at full speed once its speed has fallen below
 * about a third of the original.
 */
using UnityEngine;

public class MoveObject : MonoBehaviour 
{
	public Vector3 startPosition;
	public Vector3 endPosition;	
	public Vector3 moveSpeed;
	public bool goUp;
	private Vector3 originalPos;
	private Vector3 iMoveSpeed;
	public bool useLocalSpace = false;
	private float sqrDist;

	void Start () 
	{
		if(useLocalSpace)
		{
			originalPos = transform.localPosition;
		}
		else
		{
			originalPos = transform.position;
		}
		iMoveSpeed = moveSpeed;
		// Squared threshold of 0.1 times the squared speed, reached after 11 slowdowns since
		// 0.81^11 is about 0.098.
		sqrDist = moveSpeed.sqrMagnitude * 0.1f;;
	}
	
	void FixedUpdate () 
	{
		Vector3 curPos = transform.position;
		if(useLocalSpace)
		{
			curPos = transform.localPosition;
		}

		if(goUp)
		{
			curPos+=iMoveSpeed;
			Vector3 dotSp = curPos-(originalPos+endPosition);
			// A positive dot product means the object has moved past the end target in its
			// direction of travel.
			if(Vector3.Dot(iMoveSpeed, dotSp) > 0)
			{
				iMoveSpeed *= 0.9f;
				if(iMoveSpeed.sqrMagnitude < sqrDist)
				{
					iMoveSpeed = moveSpeed;
					goUp = false;
				}
			}
		}
		else
		{
			curPos-=iMoveSpeed;
			Vector3 dotSp = curPos-(originalPos+startPosition);
			if(Vector3.Dot(iMoveSpeed, dotSp) < 0)
			{
				iMoveSpeed *= 0.9f;
				if(iMoveSpeed.sqrMagnitude < sqrDist)
				{
					iMoveSpeed = moveSpeed;
					goUp = true;
				}
			}
		}

		if(useLocalSpace)
		{
			transform.localPosition = curPos;
		}
		else
		{
			transform.position = curPos;
		}
	}
}
