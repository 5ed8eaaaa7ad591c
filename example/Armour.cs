// The armour a character wears: the pieces (ear cuffs, bracers) as the inventory holds them and as they mount on a model
// (armour/<piece>, under armour/ogre/ and armour/krei/ for those models), and the paper doll that shows them worn.
using UnityEngine;

namespace Example
{
	public static partial class Scenes
	{
		static bool IsPiece(string name) { return name.StartsWith("earCuff") || name.Contains("Bracer"); }

		/// <summary>An armour piece's looks (armour.textures): the item's texture position picks one, and only a piece that has
		/// one is worn (armour.Start).</summary>
		static void Looks(GameObject piece) { ((armour)piece.AddComponent(typeof(armour))).textures = new Texture[] { Tex(piece.name, 8, 8) }; }

		/// <summary>A piece as it mounts on a model: the armour naming the model's node it goes on; its mesh beside the node, where
		/// the ear or the arm is (the placeholder skeleton's nodes lie at the model's middle).</summary>
		static GameObject Armour(string piece)
		{
			return EngineHost.Prefab(piece, go =>
			{
				Looks(go);
				((armour)go.GetComponent(typeof(armour))).mountName = piece + "_mount";
				var mesh = new GameObject("mesh", typeof(MeshFilter), typeof(MeshRenderer));
				mesh.transform.parent = go.transform;
				mesh.transform.localPosition = new Vector3(0.6f, piece.StartsWith("earCuff") ? 1.6f : 1.1f, 0);
			});
		}

		/// <summary>A character as the select screen and the paper doll show it: its model, its colours, and KWASAni, which
		/// animates it once the key has come and wears its pieces (setArmour takes them off there).</summary>
		static void Doll(GameObject go)
		{
			foreach (System.Type t in new[] { typeof(MeshFilter), typeof(MeshRenderer), typeof(ColourEngine), typeof(KWASAni) }) Art(go.AddComponent(t));
			go.renderer.sharedMaterial = Body();
			Masks(go);
			go.transform.position = DollStage;
		}
	}
}
