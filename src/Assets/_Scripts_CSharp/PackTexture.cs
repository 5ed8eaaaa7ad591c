/*
 * Merges a renderer's materials that share a shader into one material per shader, packing their
 * textures into atlases through a TextureTracker found on the "_PlayerSelect" object. paperDollTex
 * builds atlases sized from the source textures. optimizeTex packs into fixed-size atlases and
 * also remaps the mesh UVs and merges submeshes to match. Both pass the merged materials to
 * checkPrefs, which may swap their shaders for toon versions according to the shader settings,
 * before putting them on the renderer.
 */
using UnityEngine;
using System.Collections;

public class PackTexture : MonoBehaviour 
{
	public bool use1024Texture = false;

	/// <summary>
	/// Player-tagged objects follow the shaders setting and all others follow othershaders. HIGH
	/// turns on the toon swap and checks every replaceShaders entry, MEDIUM turns on the swap
	/// alone, and any other value leaves the materials unchanged.
	/// </summary>
	void checkPrefs(ref Material []newMats)
	{
		TextureTracker tt = (TextureTracker)(GameObject.Find("_PlayerSelect").GetComponent(typeof(TextureTracker)));
		PerformanceTweak.Settings_s mySettings = tt.getPrefs();
		bool toonTexture = false;
		bool normalShader = false;
		if(gameObject.tag.ToLower().Equals("player"))
		{
			if(mySettings.shaders == PerformanceTweak.ShaderSettings.HIGH)
			{
				normalShader = true;
				toonTexture = true;
			}
			else if(mySettings.shaders == PerformanceTweak.ShaderSettings.MEDIUM)
			{
				toonTexture = true;
			}
		}
		else
		{
			if(mySettings.othershaders == PerformanceTweak.ShaderSettings.HIGH)
			{
				normalShader = true;
				toonTexture = true;
			}
			else if(mySettings.othershaders == PerformanceTweak.ShaderSettings.MEDIUM)
			{
				toonTexture = true;
			}
		}

		IxleniaColour kc = (IxleniaColour)(gameObject.GetComponent(typeof(IxleniaColour)));
		if(toonTexture && tt.replaceShaders != null)
		{
			for(int j=0; j<newMats.Length; j++)
			{
				for(int i=0; i<tt.replaceShaders.Length; i++)
				{
					if(newMats[j].shader.name.Equals(tt.replaceShaders[i]))
					{
						// The colour comes from IxleniaColour when present and is mid gray
						// otherwise; cutout variants get full alpha and see-through ones get 0.6.
						Color cFactor = (Color.white*0.5f);
						if(kc != null)
						{
							cFactor = kc.baseMainColor;
						}

						if(newMats[j].shader.name.Equals("Clothing/Cutout/Diffuse"))
						{
							newMats[j].shader = tt.toonTransparentCutOutShader;
							cFactor.a = 1.0f;
						}
						else if(newMats[j].shader.name.Equals("Clothing/SeeThough/Diffuse"))
						{
							newMats[j].shader = tt.toonTransparentShader;
							cFactor.a = 0.6f;
						}
						else
						{
							newMats[j].shader = tt.toonShader;
						}
						newMats[j].SetTexture("_ToonShade", tt.toonCube);
						newMats[j].color = cFactor;
					}

					// Without normalShader the inner loop stops after the first entry, so only
					// replaceShaders[0] is tested.
					if(!normalShader)
					{
						break;
					}
				}
			}
		}
	}

	/// <summary>
	/// Returns a new one-dimensional array of the same element type, keeping the first occurrence
	/// of each item in its original order; the Hashtable compares items by their Equals and
	/// GetHashCode.
	/// </summary>
	public static System.Array DeleteDuplicates(System.Array arr) 
	{
		if(arr.Rank != 1)
			throw new System.ArgumentException("Multiple-dimension arrays are not supported");
		System.Collections.Hashtable keys = new System.Collections.Hashtable(arr.Length*2);
		System.Collections.ArrayList outList = new System.Collections.ArrayList();
		foreach(object item in arr)
		{
			if(!keys.Contains(item)){
				outList.Add(item);
				keys.Add(item,null);
			}
		}
		return outList.ToArray(arr.GetType().GetElementType());
	}

	public void paperDollTex(Material [] mat)
	{
		TextureTracker tt = (TextureTracker)(GameObject.Find("_PlayerSelect").GetComponent(typeof(TextureTracker)));
		MeshRenderer mr = (MeshRenderer)GetComponent(typeof(MeshRenderer));
		System.Collections.ArrayList matList = new System.Collections.ArrayList();
		int []matNum = new int[mat.Length];
		int []matMaxWidth = new int[mat.Length];
		int []matCount = new int[mat.Length];

		// Groups materials by shader name. matNum maps each material to its group, matCount counts
		// the members, and matMaxWidth keeps the largest side of any main texture in the group, so
		// every material needs a main texture.
		for(int i=0; i<mat.Length; i++)
		{
			string cName = mat[i].shader.name;
			int index = matList.IndexOf(cName);
			if(index < 0)
			{
				index = matList.Count;
				matList.Add(cName);
			}
			matNum[i] = index;
			matCount[index]++;

			if(matMaxWidth[index] < mat[i].mainTexture.width)
			{
				matMaxWidth[index] = mat[i].mainTexture.width;
			}
			if(matMaxWidth[index] < mat[i].mainTexture.height)
			{
				matMaxWidth[index] = mat[i].mainTexture.height;
			}
		}
		
		Material []newMats = new Material[matList.Count];//tha max
		for(int i=0; i<matList.Count; i++)
		{
			Texture2D tex = null;
			Texture2D texNormal = null;
			Texture2D texDetail = null;
			// Atlas size depends on group size: two members get max by max/2, more than four get
			// 2max square, and the rest get max square; two 256 textures therefore start at 256 by
			// 128. PackTextures resizes the atlas as needed, up to the limit passed below.
			if(matCount[i] == 2)// helmets
			{
				tex = tt.newTexture2D(gameObject, matMaxWidth[i], (int)(matMaxWidth[i]*0.5f), true);
			}
			else if(matCount[i] > 4)// body
			{
				tex = tt.newTexture2D(gameObject, matMaxWidth[i]*2, matMaxWidth[i]*2, true);
			}
			else
			{
				tex = tt.newTexture2D(gameObject, matMaxWidth[i], matMaxWidth[i], true);
			}

			Texture2D []textures = new Texture2D[matCount[i]];
			Texture2D []textureNormals = null;
			Texture2D []textureDetails = null;
			int matIndex = 0;

			bool copiedProps = false;
			for(int j=0; j<mat.Length; j++)
			{
				if(matNum[j] == i)
				{
					// The group's first member gives the merged material its shader and
					// properties.
					if(!copiedProps)
					{
						newMats[i] = new Material(mat[j].shader);
						newMats[i].CopyPropertiesFromMaterial(mat[j]);
						if(mat[j].HasProperty("_BumpMap"))
						{
							newMats[i].SetTexture("_BumpMap", mat[j].GetTexture("_BumpMap"));
						}
						if(mat[j].HasProperty("_Detail"))
						{
							newMats[i].SetTexture("_Detail", mat[j].GetTexture("_Detail"));
						}
						if(mat[j].HasProperty("_Cube"))
						{
							newMats[i].SetTexture("_Cube", mat[j].GetTexture("_Cube"));
						}
						copiedProps = true;
					}

					// Members share a shader, so either all or none carry _BumpMap and _Detail,
					// and the normal and detail arrays line up with textures by matIndex.
					if(mat[j].HasProperty("_BumpMap") && textureNormals == null)
					{
						texNormal = tt.newTexture2D(gameObject, tex.width, tex.height, true);
						textureNormals = new Texture2D[matCount[i]];
						textureNormals[matIndex] = (Texture2D)mat[j].GetTexture("_BumpMap");
					}
					else if(textureNormals != null)
					{
						textureNormals[matIndex] = (Texture2D)mat[j].GetTexture("_BumpMap");
					}
					if(mat[j].HasProperty("_Detail") && textureDetails == null)
					{
						texDetail = tt.newTexture2D(gameObject, tex.width, tex.height, true);
						textureDetails = new Texture2D[matCount[i]];
						textureDetails[matIndex] = (Texture2D)mat[j].GetTexture("_Detail");
					}
					else if(textureDetails != null)
					{
						textureDetails[matIndex] = (Texture2D)mat[j].GetTexture("_Detail");
					}

					textures[matIndex] = (Texture2D)mat[j].mainTexture;
					matIndex++;
				}
			}

			Rect []texs = null;
			if(matCount[i] == 2)// helmets
			{
				texs = tex.PackTextures(textures, 0, matMaxWidth[i]*2);
				if(texNormal != null)
				{
					texNormal.PackTextures(textureNormals, 0, matMaxWidth[i]*2);
				}
				if(texDetail != null)
				{
					texDetail.PackTextures(textureDetails, 0, matMaxWidth[i]*2);
				}
			}
			else if(matCount[i] > 4)// body
			{
				texs = tex.PackTextures(textures, 0, matMaxWidth[i]*2);
				if(texNormal != null)
				{
					texNormal.PackTextures(textureNormals, 0, matMaxWidth[i]*2);
				}
				if(texDetail != null)
				{
					texDetail.PackTextures(textureDetails, 0, matMaxWidth[i]*2);
				}
			}
			else
			{
				texs = tex.PackTextures(textures, 0, matMaxWidth[i]);
				if(texNormal != null)
				{
					texNormal.PackTextures(textureNormals, 0, matMaxWidth[i]);
				}
				if(texDetail != null)
				{
					texDetail.PackTextures(textureDetails, 0, matMaxWidth[i]);
				}
			}

			// PackTextures returns null when packing fails; the group then keeps the copied
			// material with its original textures.
			if(texs != null)
			{
				tex.Apply();
				tex.Compress(true);
				newMats[i].mainTexture = tex;
				// Generated atlases get a "_RemoveMe" suffix; the main atlas name is checked first
				// so the suffix is not doubled.
				if(newMats[i].mainTexture.name.IndexOf("_RemoveMe") == -1)
				{
					newMats[i].mainTexture.name += "_RemoveMe";
				}
				if(texNormal != null)
				{
					texNormal.name += "_RemoveMe";
					texNormal.Apply();
					texNormal.Compress(true);
					newMats[i].SetTexture("_BumpMap", texNormal);
				}
				if(texDetail != null)
				{
					texDetail.name += "_RemoveMe";
					texDetail.Apply();
					texDetail.Compress(true);
					newMats[i].SetTexture("_Detail", texDetail);
				}
			}
			else
			{
				Debug.LogWarning("packTexture failed");
			}
		}

		checkPrefs(ref newMats);

		// newMats[0] becomes the primary material, then the full array replaces the renderer's
		// materials.
		mr.material = newMats[0];
		mr.materials = newMats;
	}

	// one material (and submesh) a shader: their textures packed in one of texSize (NONE: 1024 or 512), the uvs moved into it; popTex[i]: remove material i's texture
	public void optimizeTex(ColourEngine.TEXSIZE texSize, bool []popTex)
	{
		TextureTracker tt = (TextureTracker)(GameObject.Find("_PlayerSelect").GetComponent(typeof(TextureTracker)));
		MeshRenderer mr = (MeshRenderer)GetComponent(typeof(MeshRenderer));
		Mesh mesh = ((MeshFilter)GetComponent(typeof(MeshFilter))).mesh;
		Material []mat = mr.materials;
		Vector2 []uvs = mesh.uv;
		bool []moved = new bool[uvs.Length];
		// An explicit size uses the enum's value as the pixel size; NONE falls back to 1024 or 512
		// depending on use1024Texture.
		int maxSize = texSize != ColourEngine.TEXSIZE.NONE ? (int)texSize : (use1024Texture ? 1024 : 512);
		System.Collections.ArrayList matList = new System.Collections.ArrayList();
		for(int i=0; i<mat.Length; i++)
		{
			if(matList.IndexOf(mat[i].shader.name) < 0)
				matList.Add(mat[i].shader.name);
		}

		Material []newMats = new Material[matList.Count];
		int [][]tris = new int[matList.Count][];
		// For group g, members holds the indices of the materials using that shader, and the first
		// member's material is cloned as the group's material.
		for(int g=0; g<matList.Count; g++)
		{
			System.Collections.ArrayList members = new System.Collections.ArrayList();
			for(int i=0; i<mat.Length; i++)
			{
				if(mat[i].shader.name.Equals(matList[g]))
					members.Add(i);
			}
			newMats[g] = new Material(mat[(int)members[0]]);
			// Each texture slot the shader has is packed into its own maxSize square atlas in
			// member order; only the _MainTex pass remaps UVs and builds the group's triangles.
			foreach(string prop in new string[] {"_MainTex", "_BumpMap", "_Detail"})
			{
				if(!newMats[g].HasProperty(prop))
					continue;
				Texture2D []textures = new Texture2D[members.Count];
				for(int j=0; j<members.Count; j++)
					textures[j] = (Texture2D)mat[(int)members[j]].GetTexture(prop);
				Texture2D tex = tt.newTexture2D(gameObject, maxSize, maxSize, true);
				Rect []texs = tex.PackTextures(textures, 0, maxSize);
				tex.Apply();
				tex.Compress(true);
				newMats[g].SetTexture(prop, tex);
				if(prop != "_MainTex")
					continue;
				System.Collections.ArrayList groupTris = new System.Collections.ArrayList();
				// The submesh index equals the material index here; the loop stops at the first
				// member that has no matching submesh.
				for(int j=0; j<members.Count && (int)members[j] < mesh.subMeshCount; j++)
				{
					int []t = mesh.GetTriangles((int)members[j]);
					foreach(int v in t)
					{
						if(!moved[v])
							uvs[v] = new Vector2(texs[j].x + uvs[v].x*texs[j].width, texs[j].y + uvs[v].y*texs[j].height);
						moved[v] = true;
					}
					groupTris.AddRange(t);
				}
				tris[g] = (int[])groupTris.ToArray(typeof(int));
			}
		}

		// Submeshes are rebuilt one per group from the concatenated triangles of its members, so
		// they match newMats by index.
		mesh.uv = uvs;
		mesh.subMeshCount = tris.Length;
		for(int g=0; g<tris.Length; g++)
			mesh.SetTriangles(tris[g], g);
		// popTex needs an entry for each original material; the main texture of each flagged
		// material is passed to removeTexture2D.
		for(int i=0; i<mat.Length; i++)
		{
			if(popTex[i])
				tt.removeTexture2D((Texture2D)mat[i].mainTexture);
		}

		checkPrefs(ref newMats);

		mr.material = newMats[0];
		mr.materials = newMats;
	}
}
