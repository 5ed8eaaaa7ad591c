/*
 * Holds an editable array of twelve text strings on an object.
 */
using UnityEngine;

[AddComponentMenu("Mouse Over Obj")]
public class MouseOverObj : MonoBehaviour
{
	public string[] mouseOverText = new string[12];	
}
