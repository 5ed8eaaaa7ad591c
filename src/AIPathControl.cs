/*
 * Queues path requests from game objects and answers them about once a second with a list of
 * Vector3 waypoints through a graph of AIPathNode children. Start caches each child node's
 * position and the positions of its linked nodes. findPathTo queues a request, and the
 * watchAIPaths coroutine takes each one, maps the object and the destination to their nearest
 * nodes, walks greedily between them and hands the waypoints to the request's callback. removePath
 * drops a pending request. The static instance is set in Awake, so net works only after that.
 */
using UnityEngine;
using System.Collections;

public class AIPathControl : MonoBehaviour
{
	public delegate void AIPathCompleteCallBack(ArrayList ToPath);

	/// <summary>
	/// Cached copy of one graph node; positions[i] is the position of apn.nodes[i], and positions
	/// stays null when apn.nodes is null.
	/// </summary>
	struct node_s
	{
		public GameObject go;
		public Vector3 myPos;	
		public AIPathNode apn;
		public Vector3[] positions;
	}
	/// <summary>
	/// One queued request; callback receives the waypoint list, or null when neither search ran.
	/// </summary>
	struct aipath_s
	{
		public GameObject go;
		public Vector3 dest;
		public AIPathCompleteCallBack callback;
	}
	
	/// <summary>
	/// Assigned in Awake, so the last AIPathControl to wake is the one returned by net.
	/// </summary>
	static AIPathControl theNetwork;	
	node_s[] nodes;
	System.Collections.ArrayList AIPaths = new System.Collections.ArrayList();
	
	void Awake()
	{
		AIPathControl.theNetwork = this as AIPathControl;
	}
	
	public static AIPathControl net
	{
		get
		{			
			if( AIPathControl.theNetwork == null ) 
			{
				Debug.LogError( "Attempt to access MonoBehaviour singleton before Start or without singleton being attached.");			
				Debug.LogError("Attach to PathControl Object");
			}
			return AIPathControl.theNetwork as AIPathControl;
		}
	}
	
	// Use this for initialization
	void Start()
	{
		// The order of this array fixes the node indices that every search method uses.
		Component[] paths = gameObject.GetComponentsInChildren(typeof(AIPathNode));
			
		if( paths != null )
		{
			nodes = new node_s[paths.Length];
			for( int i = 0; i < paths.Length; i++ )
			{
				AIPathNode apn = paths[i] as AIPathNode;
				
				nodes[i].go = apn.gameObject;
				nodes[i].apn = apn;	
				nodes[i].myPos = apn.gameObject.transform.position;
								
				if( apn.nodes != null )
				{
					nodes[i].positions = new Vector3[apn.nodes.Length];
					for( int j = 0; j < nodes[i].positions.Length; j++ )
					{			
						// Positions are read once here, so later movement of node objects is not
						// seen by the search.
						nodes[i].positions[j] = nodes[i].apn.nodes[j].transform.position;
					}
				}
			}
		}
				
		// Started only after nodes is filled, because the coroutine's searches index into it.
		StartCoroutine(watchAIPaths());
	}
	
	public void findPathTo( GameObject go, AIPathCompleteCallBack callBack, Vector3 dest )
	{
		aipath_s doPath;
		doPath.go = go;
		doPath.dest = dest;
		doPath.callback = callBack;
		
		AIPaths.Add( doPath );
	}
	
	/// <summary>
	/// Distances are compared squared, so the 2.5e7 starting bound equals 5000 units; when no node
	/// is nearer than that, including when nodes is empty, index 0 is returned.
	/// </summary>
	int findClosestNode( Vector3 pos )
	{		
		int closest = 0;
		float closestdist = 25000f * 1000f;
		
		for( int i = 0; i < nodes.Length; i++ )
		{
			Vector3 diff = pos - nodes[i].myPos;
			
			if( diff.sqrMagnitude < closestdist )
			{
				closest = i;
				closestdist = diff.sqrMagnitude;
			}
		}	
		return closest;
	}

	/// <summary>
	/// Same scan as findClosestNode, but it returns the node's position, or pos unchanged when no
	/// node lies within 5000 units.
	/// </summary>
	public Vector3 GetNearestPoint( Vector3 pos )
	{        
        Vector3 pt = pos;

        float closestdist = 25000f * 1000f;

        for (int i = 0; i < nodes.Length; i++)
        {
            Vector3 diff = pos - nodes[i].myPos;

            if (diff.sqrMagnitude < closestdist)
            {
                pt = nodes[i].myPos;
                closestdist = diff.sqrMagnitude;
            }
        }
        return pt;
    }
	
	/// <summary>
	/// Maps a slot in parentNode's link list to that node's index in nodes by matching GameObjects;
	/// an index of -1, or a link not found in nodes, gives back parentNode, which followPath treats
	/// as a dead end.
	/// </summary>
	int getNodeIndex( int parentNode, int index )
	{
		int returnVal = parentNode;
		
		if( index > -1 )
		{
			for( int i = 0; i < nodes.Length; i++ )
			{
				if( nodes[i].go == nodes[parentNode].apn.nodes[index] )
				{
					returnVal = i;
					break;
				}				
			}
		}	
		
		return returnVal;
	}
	
	/// <summary>
	/// Among parentNode's links, picks the one nearest dest that is neither on the current trail
	/// nor failed; when none qualifies, closest stays -1 and parentNode itself comes back.
	/// </summary>
	int getNextNode( int parentNode, ArrayList nodeList, ArrayList failedList, Vector3 dest ) 
	{
		int closest = -1;
		float closestdist = 25000f * 1000f;
		for( int i = 0; i < nodes[parentNode].positions.Length; i++ )
		{			
			Vector3 diff = dest - nodes[parentNode].positions[i];
			if( diff.sqrMagnitude < closestdist && nodeList.IndexOf( getNodeIndex( parentNode, i ) ) == -1 && failedList.IndexOf( getNodeIndex( parentNode, i ) ) == -1 )
			{
				closest = i;
				closestdist = diff.sqrMagnitude;
			}
		}

		return getNodeIndex( parentNode, closest );
	}
	
	/// <summary>
	/// Greedy depth-first walk toward dest: each step moves to the best link, and a dead end pops
	/// that node, marks it failed and backs up to the previous trail entry. It stops on reaching
	/// endNode or after 2 × nodes.Length steps (20 for 10 nodes), so a partial trail can come back.
	/// </summary>
	ArrayList followPath( int startNode, int endNode, Vector3 dest )
	{
		ArrayList retList = null;
		
		ArrayList nodePos = new ArrayList();
		ArrayList failedNodes = new ArrayList();
		int parentNode = startNode;
		nodePos.Add( parentNode );
		for( int i = 0; i < nodes.Length * 2; i++ )
		{
			int nextNode = getNextNode( parentNode, nodePos, failedNodes, dest );
			if( nextNode == endNode )
			{
				break;
			}
			else if( nextNode == parentNode )
			{
				// Nodes are only added when absent, so at most one copy exists to remove.
				int removeIndex = nodePos.IndexOf( nextNode );
				if( removeIndex > -1 )
				{
					nodePos.RemoveAt( removeIndex );
				}
				failedNodes.Add( nextNode );
				if( nodePos.Count > 0 )
				{
					parentNode = (int)nodePos[nodePos.Count-1];
				}
			}
			else
			{
				if( nodePos.IndexOf( nextNode ) == -1  && failedNodes.IndexOf( nextNode ) == -1  )
				{
					nodePos.Add( nextNode );
				}
				parentNode = nextNode;
			}
		}
		
		retList = new ArrayList();
		for( int i = 0; i < nodePos.Count; i++ )
		{
			int nodeIndex = (int)nodePos[i];
			
			retList.Add( nodes[nodeIndex].myPos );
		}
		
		// endNode is appended only when it is nearer the last trail point than dest is; with
		// endNode 10 units away and dest 4 units away, it is skipped.
		if( nodePos.Count > 0 )
		{
			Vector3 lastPath = (Vector3)retList[retList.Count-1];
			Vector3 diff2 = lastPath - dest;
			if( (lastPath - nodes[endNode].myPos).sqrMagnitude < diff2.sqrMagnitude )
			{
				retList.Add( nodes[endNode].myPos );
			}
		}
		else
		{		
			retList.Add( nodes[endNode].myPos );
		}
		
		// The exact target position always ends the list.
		retList.Add( dest );
						
		nodePos.Clear();
		failedNodes.Clear();

		return retList;
	}
	
	ArrayList searchPaths( aipath_s doAIPath )
	{
		ArrayList retList = null;

		if( nodes != null && doAIPath.go != null )
		{
			int startNode = findClosestNode( doAIPath.go.transform.position );
			int endNode = findClosestNode( doAIPath.dest );
						
			Vector3 endpos = doAIPath.dest;
			
			retList = followPath( startNode, endNode, endpos );			
		}
		
		return retList;
	}
	
	/// <summary>
	/// Walks from the destination's node toward the object's node with the object's position as
	/// target, then reverses, so the list begins at the object's position and ends at the node
	/// nearest dest.
	/// </summary>
	ArrayList searchReversePaths( aipath_s doAIPath )
	{
		ArrayList retList = null;

		if( nodes != null && doAIPath.go != null)
		{
			int endNode = findClosestNode( doAIPath.dest );
			int startNode = findClosestNode( doAIPath.go.transform.position );
						
			Vector3 endpos = doAIPath.go.transform.position;
			
			retList = followPath( endNode, startNode, endpos );	
			retList.Reverse();
		}
		
		return retList;
	}
	
	/// <summary>
	/// Yields between requests, so findPathTo and removePath can change AIPaths mid-pass; each
	/// request is removed after its callback runs, and i-- keeps the loop at index 0.
	/// </summary>
	IEnumerator watchAIPaths()
	{
		while( Application.isPlaying && this.enabled )
		{
			yield return new WaitForSeconds(1);
			if( AIPaths != null && AIPaths.Count > 0 )
			{
				for( int i = 0; i < AIPaths.Count; i++ )
				{
					aipath_s doAIPath = (aipath_s)AIPaths[i];
					
					ArrayList doPath = searchPaths( doAIPath );
					if( doPath == null )
					{
						doPath = searchReversePaths( doAIPath );
					}
					doAIPath.callback( doPath );
					
					AIPaths.RemoveAt( i );
					i--;					

					yield return new WaitForSeconds(.01f);
				}
			}
		}
		yield break;
	}
	
	/// <summary>
	/// Removes only the first pending request for go; a request already passed to its callback is
	/// unaffected.
	/// </summary>
	public void removePath( GameObject go )
	{
		if( AIPaths != null && AIPaths.Count > 0 )
		{
			for( int i = 0; i < AIPaths.Count; i++ )
			{
				aipath_s doAIPath = (aipath_s)AIPaths[i];
				
				if( doAIPath.go == go ) 
				{
					AIPaths.RemoveAt( i );
					break;
				}
			}
		}
	}
}
