/*
 * Debug overlay, kept across scene loads, that every 2 seconds records managed heap size and
 * counts of loaded objects by type, then draws them as labels below a 250 px gap.
 */
using UnityEngine;

public class DetectLeaks : MonoBehaviour
{
	private string [] msg;
	private float lastTime;
	
	void Start()
	{
		msg = new string[8];
		DontDestroyOnLoad(this);
	}
	
	void FixedUpdate()
	{
		if(lastTime < Time.time)
		{
			// lastTime starts at 0, so the first FixedUpdate fills the messages at once.
			lastTime = Time.time + 2;
			
			// Bytes times 0.000001 gives decimal megabytes; 25,000,000 bytes shows as 25.
			msg[0] = "Mem " + (System.GC.GetTotalMemory(false)*.000001f) + " M";
			msg[1] = "All " + ((Object[])FindObjectsOfType(typeof(Object))).Length;
			msg[2] = "Textures " + ((Texture[])FindObjectsOfType(typeof(Texture))).Length;
			msg[3] = "AudioClips " + ((AudioClip[])FindObjectsOfType(typeof(AudioClip))).Length;
			msg[4] = "Meshes " + ((Mesh[])FindObjectsOfType(typeof(Mesh))).Length;
			msg[5] = "Materials " + ((Material[])FindObjectsOfType(typeof(Material))).Length;
			msg[6] = "GameObjects " + ((GameObject[])FindObjectsOfType(typeof(GameObject))).Length;
			msg[7] = "Components " + ((Component[])FindObjectsOfType(typeof(Component))).Length;
		}
	}
	
	void OnGUI()
	{
		GUILayout.Space(250);
		for(int i = 0; i < msg.Length; i++)
		{
			GUILayout.Label(msg[i]);
			if(i==0)
				GUILayout.Space(25);
		}
	}
}
