using UnityEngine;

/// <summary>
/// Receives pose and input states from the owner and replays them interpolationBackTime behind
/// Network.time. The sending side writes the local pose and input.
/// </summary>
public class NetworkInterpolatedTransform : MonoBehaviour {
	struct State
	{
		internal double timestamp;
		internal Vector3 pos;
		internal Quaternion rot;
		internal float vertKey;
		internal float horzKey;
		internal bool jump;
		internal bool   didLand;
	}
	
	// We store twenty states with "playback" information
	State[] m_BufferedState = new State[20];
	// Keep track of what slots are used
	int m_TimestampCount;
	IxleniaControls kc;
	public double interpolationBackTime = 0.1;
	
	void Start()
	{
		kc = (IxleniaControls)GetComponent(typeof(IxleniaControls));	
	}

	void OnSerializeNetworkView(BitStream stream, NetworkMessageInfo info)
	{
		if ( kc == null ){
			kc = (IxleniaControls)GetComponent(typeof(IxleniaControls));	
		}
			// Send data to server
		if (stream.isWriting) {
			Vector3 pos = transform.localPosition;
			Quaternion rot = transform.localRotation;
			float vertKey = kc.getVertMove();	
			float horzKey = kc.getHorzMove();	
			bool jump = kc.getJumpMove();	
			bool didLand = kc.getDidLand();
				// The read branch must deserialize these fields in the same order: pos, rot,
				// vertKey, horzKey, jump, didLand.
				stream.Serialize(ref pos);
				stream.Serialize(ref rot);
				stream.Serialize(ref vertKey);	
				stream.Serialize(ref horzKey);	
				stream.Serialize(ref jump);
				stream.Serialize(ref didLand);

		}
		// Read data from remote client
		else 
		{
			Vector3 pos = Vector3.zero;
			Quaternion rot = Quaternion.identity;
			float vertKey = 0.0f;	
			float horzKey = 0.0f;	
			bool jump = false;	
			bool didLand = false;	
				stream.Serialize(ref pos);
				stream.Serialize(ref rot);
				stream.Serialize(ref vertKey);
				stream.Serialize(ref horzKey);
				stream.Serialize(ref jump);
				stream.Serialize(ref didLand);

			
			// Each slot moves one older and the oldest slot's state is dropped, so slot 0 can take
			// the newest state.
			for (int i=m_BufferedState.Length-1;i>=1;i--)
			{
		    	m_BufferedState[i] = m_BufferedState[i-1];
		    }

			// Save currect received state as 0 in the buffer, safe to overwrite after shifting
			State state;
			state.timestamp = info.timestamp;

			state.pos = pos;
			state.rot = rot;
			state.vertKey = vertKey;
			state.horzKey = horzKey;
			state.jump	  = jump;
			state.didLand	= didLand;
			m_BufferedState[0] = state;
		
			// Increment state count but never exceed buffer size
			m_TimestampCount = Mathf.Min(m_TimestampCount + 1, m_BufferedState.Length);
		
		   // Check integrity, lowest numbered state in the buffer is newest and so on
			for (int i=0;i<m_TimestampCount-1;i++)
			{
			    if (m_BufferedState[i].timestamp < m_BufferedState[i+1].timestamp)
			      Debug.Log("State inconsistent");
			}
		}
	}
	
	// This only runs where the component is enabled, which is only on remote peers (server/clients)
	void Update ()
	{
  		double currentTime = Network.time;
		// With the default 0.1 and Network.time at 10.0, playback aims at 9.9.
		double interpolationTime = currentTime - interpolationBackTime;
		

		// We have a window of interpolationBackTime where we basically play 
		// By having interpolationBackTime the average ping, you will usually use interpolation.
		// And only if no more data arrives we will use extrapolation
		if (m_BufferedState[0].timestamp > interpolationTime)
		{
			for (int i=0;i<m_TimestampCount;i++)
			{
				// Find state older than interpolation time
				// Rotation is quaternion so LERP does not give nice result. 
				//http://answers.unity3d.com/questions/262322/how-to-smoothly-slerp-from-one-rotation-to-another.html
				if (m_BufferedState[i].timestamp <= interpolationTime || i == m_TimestampCount-1)
			    {
			    	// The state one slot newer (<100ms) than the best playback state
			    	State rhs = m_BufferedState[Mathf.Max(i-1, 0)];
			    	// The best playback state (closest to 100 ms old (default time))
			        State lhs = m_BufferedState[i];
			    		
			        // Use the time between the two slots to determine if interpolation is necessary
			    	double length = rhs.timestamp-lhs.timestamp;
			    	// Vector3.Lerp and Quaternion.Slerp clamp t to 0..1. A negative t, from an
			    	// oldest slot still newer than playback time, therefore yields lhs.
			    	float t = 0.0f;
				    // As the time difference gets closer to 100 ms t gets closer to 1 in 
				    // which case rhs is only used
				    // Example:
				    // Time is 10.000, so sampleTime is 9.900 
				    // lhs.time is 9.910 rhs.time is 9.980 length is 0.070
				    // t is 9.900 - 9.910 / 0.070 = 0.14. So it uses 14% of rhs, 86% of lhs
				    if (length > 0.0001)
				     t = (float)((interpolationTime - lhs.timestamp) / length);
				     
				    // if t=0 => lhs is used directly
			    	transform.localPosition = Vector3.Lerp(lhs.pos, rhs.pos, t);
			    	transform.localRotation = Quaternion.Slerp(lhs.rot, rhs.rot, t);
			    	// Input values are taken from the newer state as they are, not blended.
			    	kc.setVertMove(rhs.vertKey);	
			    	kc.setHorzMove(rhs.horzKey);
			    	kc.setJumpMove(rhs.jump);
			    	if ( rhs.didLand )
			    		kc.DidLand ();
				    return;
				}
			}
		}
		else
		{
			// No received state is newer than playback time, so the newest state is applied
			// directly.
			State latest = m_BufferedState[0];
			transform.localPosition = latest.pos;
			transform.localRotation = latest.rot;
			kc.setVertMove(latest.vertKey);	
			kc.setHorzMove(latest.horzKey);
			kc.setJumpMove(latest.jump);
			if ( latest.didLand )
				kc.DidLand ();
		}
	}

}
