/*
 * Only exposes a Shader array set in the inspector; it has no behaviour.
 */
using UnityEngine;

public class ShadersHolder : MonoBehaviour {

    public Shader[] shaders;
}
