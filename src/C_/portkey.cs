/*
 * When picked up or used, this spawns the key image above the current player, takes away their
 * controls and hands the level, spawner name and loading image to the player selector.
 */
using UnityEngine;


public class portkey : MonoBehaviour {
  public Texture2D loadingScreenImage = null;
  public string levelName = "";
  public string spawnerName = "";
  public GameObject leftFoot;
  public GameObject rightFoot;
  public GameObject keyImage;

  void doPortKey() {
    IxleniaSelect ks = (IxleniaSelect)GameObject.Find("_PlayerSelect").GetComponent(typeof(IxleniaSelect));
    GameObject go = ks.getCurrentIxlenia(0);
    // Nothing happens unless there is a current player and a key image.
    if (go && keyImage) {
      Vector3 position = go.transform.position;
      MeshFilter gomf = (MeshFilter)go.GetComponent(typeof(MeshFilter));
      // Raises the image by 2.5 times the mesh bounds' centre height; a centre at y 0.8 puts it 2
      // units up.
      position.y += gomf.mesh.bounds.center.y * 2.5f;
      Instantiate(keyImage, position, go.transform.rotation);
      IxleniaControls kc = (IxleniaControls)go.GetComponent(typeof(IxleniaControls));
      kc.setNoControl(true);
      ks.portKey(levelName, spawnerName, loadingScreenImage);
    }
  }

  public void useKey() {
    doPortKey();
  }

  void doPickup() { useKey(); }	// the action key and the click on a "portkey" (MouseOver3D)
}
