/*
 * Stores a per-object base main colour, white by default, editable in the inspector.
 */
using UnityEngine;
[AddComponentMenu("Ixlenia/Add Ixlenia Colour Base")]
public class IxleniaColour : MonoBehaviour {
	public Color baseMainColor = Color.white;
}
