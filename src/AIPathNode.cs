/*
 * Graph node whose nodes array lists its linked nodes; when selected in the editor it draws itself
 * red and its links blue.
 */
using UnityEngine;

public class AIPathNode : MonoBehaviour
{
	public GameObject[] nodes;
		
	public void OnDrawGizmosSelected()
	{
		Gizmos.color = Color.red;
		Gizmos.DrawSphere( this.transform.position, 1f );
		
		Gizmos.color = Color.blue;
		if( nodes != null )
		{
			for( int i = 0; i < nodes.Length; i++ )
			{			
				Gizmos.DrawLine( nodes[i].transform.position, this.transform.position );
			}
		}
	}
}
