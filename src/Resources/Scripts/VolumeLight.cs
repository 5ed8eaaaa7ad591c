/*
 * Draws a volumetric light shape every render with immediate-mode GL quads, working in the
 * object's local space and converting each vertex with TransformPoint so the shape follows the
 * object. An optional opaque base quad is drawn first, then SubdivideU+1 quads across x and
 * SubdivideV+1 quads across z. Each quad joins a foot edge on the base plane, coloured FootColour,
 * to a tail edge pushed outward and coloured TailColour. Texture coordinates run from 0 to 1
 * across each set of slices, and all quads sit in one GL.Begin/End pair inside Push/PopMatrix.
 */
using UnityEngine;
 
 [AddComponentMenu ("Image Effects/Volumetric Light")]
 
 public class VolumeLight : MonoBehaviour {
 	public float LPDistance;
	public int SubdivideU;
	public int SubdivideV;
	public Color FootColour;
	public Color TailColour;
	public bool drawBase;
	public Vector3 LightDimensions;
	public Material mat;
	
	[RenderBeforeQueues(4000)]
	void OnRenderObject (int queueIndex) {		
		// Tail points fan out along the direction from this virtual point, LPDistance below the
		// local origin, to each base point, so a larger LPDistance gives straighter rays.
		Vector3 pointDown = new Vector3(0, -LPDistance, 0);
		float width = LightDimensions.x * 0.5f;
		float depth = LightDimensions.z * 0.5f;
		
		GL.PushMatrix ();
		if (mat)
			mat.SetPass(0);
		
		GL.Begin (GL.QUADS);
	
		Vector3 tmp;
		Color tmpcolor;
		if(drawBase){
			tmpcolor = FootColour;
			// The base is forced fully opaque whatever alpha FootColour has.
			tmpcolor.a = 1;
			GL.Color(tmpcolor);
			GL.TexCoord2 (0.0f, 1.0f);
			tmp = new Vector3(-width, 0, depth);
			GL.Vertex (transform.TransformPoint (tmp));
			
			GL.TexCoord2 (1.0f, 1.0f);
			tmp = new Vector3(width, 0, depth);
			GL.Vertex (transform.TransformPoint (tmp));
			
			GL.TexCoord2 (1.0f, 0.0f);
			tmp = new Vector3(width, 0, -depth);
			GL.Vertex (transform.TransformPoint (tmp));
			
			GL.TexCoord2 (0.0f, 0.0f);
			tmp = new Vector3(-width, 0, -depth);
			GL.Vertex (transform.TransformPoint (tmp));
		}
		//draw u coords
		float percent = 0.0f;
		float increment = 1.0f / (float)SubdivideU;
		float x = -width;
		// Example: LightDimensions.x 2 and SubdivideU 2 give increment 0.5 and adder 1, so slices
		// sit at x -1, 0 and 1 with u values 0, 0.5 and 1.
		float adder = LightDimensions.x * increment;
	
		for (int i =0; i <= SubdivideU; i++) {
			Vector3 U1 = new Vector3 (x, 0, -depth);
			Vector3 U2 = new Vector3 (x, 0, depth);
			
			// Tail point equals base point plus LightDimensions.y times the unit direction from
			// pointDown, so LightDimensions.y is the ray length.
			U1 = U1 - pointDown;
			U1 = U1.normalized;
			U1 *= LightDimensions.y;
			U1.x += x;
			U1.z -= depth;
	
			U2 = U2 - pointDown; 
			U2 = U2.normalized;
			U2 *= LightDimensions.y;
			U2.x += x;
			U2.z += depth;
			
			// Corners are emitted tail, tail, foot, foot so the four vertices go around the quad
			// rather than crossing it.
			GL.Color (TailColour);
			GL.TexCoord2 (percent, 0.0f);
			GL.Vertex (transform.TransformPoint (U1));
			GL.TexCoord2 (percent, 1.0f);
			GL.Vertex (transform.TransformPoint (U2));
	
			GL.Color (FootColour);
			GL.TexCoord2 (percent, 1.0f);
			tmp = new Vector3(x, 0, depth);
			GL.Vertex (transform.TransformPoint (tmp));
			GL.TexCoord2 (percent, 0.0f);
			tmp = new Vector3(x, 0, -depth);
			GL.Vertex (transform.TransformPoint (tmp));
			
			percent += increment;
			x += adder;
		}
		
		
		//draw v coords
		percent = 0.0f;
		increment = 1.0f / (float)SubdivideV;
		float z = -depth;
		adder = LightDimensions.z * increment;
	
		for (int j =0; j <= SubdivideV; j++) {
			Vector3 V1 = new Vector3 (-width, 0, z);
			Vector3 V2 = new Vector3 (width, 0, z);
			
			V1 = V1 - pointDown;
			V1 = V1.normalized;
			V1 *= LightDimensions.y;
			V1.x -= width;
			V1.z += z;
	
			V2 = V2 - pointDown; 
			V2 = V2.normalized;
			V2 *= LightDimensions.y;
			V2.x += width;
			V2.z += z;
			
			GL.Color (FootColour);
			GL.TexCoord2 (0.0f, percent);
			tmp = new Vector3(-width, 0, z);
			GL.Vertex (transform.TransformPoint (tmp));
			GL.TexCoord2 (1.0f, percent);
			tmp = new Vector3(width, 0, z);
			GL.Vertex (transform.TransformPoint (tmp));
	
			GL.Color (TailColour);
			GL.TexCoord2 (1.0f, percent);
			GL.Vertex (transform.TransformPoint (V2));
			GL.TexCoord2 (0.0f, percent);
			GL.Vertex (transform.TransformPoint (V1));
			
			percent += increment;
			z += adder;
		}
		
		GL.End ();
		GL.PopMatrix ();
	}	
}
