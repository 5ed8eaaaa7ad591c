// The colour engine: a character's colours through its masks, the dye vendor, items that keep their colours, the
// light maps of the day. The art is missing: where a test shows colouring through a mask it writes a tiny PNG where
// the code reads it (textures/<mtype>/masks/…) in its own working folder.
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Program.Tests
{
	public class ColourTests : GameTest
	{
		// a grey PNG, w x h, top row first
		static void Png(string path, int w, int h, Func<int, int, byte> grey)
		{
			var tex = new Texture2D(w, h);
			var px = new Color[w * h];
			for (int y = 0; y < h; y++) for (int x = 0; x < w; x++) { float g = grey(x, y) / 255f; px[(h - 1 - y) * w + x] = new Color(g, g, g, 1); }	// the texture's rows from the bottom
			tex.SetPixels(px);
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			File.WriteAllBytes(path, tex.EncodeToPNG());
		}

		[Fact]
		public void TheTerrainsLightMapFollowsTheHour()
		{
			foreach (string lm in new[] { "180", "night" }) Png("textures/forest/lm" + lm + ".png", 2, 2, (x, y) => (byte)(lm == "night" ? 64 : 128));
			IntoStory();
			ThroughTheDoor();	// out of the house to the forest, whose terrain the hour lights
			Terrain terrain = (Terrain)GameObject.Find("Terrain").GetComponent(typeof(Terrain));
			Assert.True(Until(() => Ks.timeOfDay >= 181, 20));	// dusk; a degree a second
			Do("wait 0.5");
			Assert.Equal("lm180_RemoveMe", terrain.terrainData.lightmap.name);
			Assert.Equal(128 / 255f, terrain.terrainData.lightmap.GetPixel(0, 0).r, 2);
			Do("wait 4");
			Assert.Equal("lmnight_RemoveMe", terrain.terrainData.lightmap.name);
			Assert.Equal(64 / 255f, terrain.terrainData.lightmap.GetPixel(0, 0).r, 2);
		}

		static readonly Color Red = new Color(1, 0, 0, 1), Green = new Color(0, 1, 0, 1);

		// the colour of each quarter of a texture, across: X the given colour, . the blank texture (white)
		static void Columns(GameObject model, Color clr, string cols) { Columns((Texture2D)model.renderer.material.mainTexture, clr, cols); }
		static void Columns(Texture2D tex, Color clr, string cols)
		{
			for (int x = 0; x < 4; x++)
			{
				Color c = tex.GetPixel(x * tex.width / 4, 0), e = cols[x] == 'X' ? clr : Color.white;
				Assert.True(Mathf.Abs(c.r - e.r) < 0.01f && Mathf.Abs(c.g - e.g) < 0.01f && Mathf.Abs(c.b - e.b) < 0.01f, tex.name + " column " + x + ": " + c);
			}
		}

		// the clothes (dorbera_a0) lying within 2 m of the place, of that colour
		static GameObject Clothes(Vector3 at, Color clr)
		{
			return UnityEngine.Object.FindObjectsOfType(typeof(CE_SkinRemove)).Cast<CE_SkinRemove>().Single(c => c.clrs[0] == clr && (c.transform.position - at).magnitude < 2).gameObject;
		}

		// the clothes in the inventory's cell dropped where the player stands, onto the pad there
		GameObject DropOn(string cell)
		{
			Do("press I", "frames 2", "move " + cell, "hold Mouse0", "frames 1", "move 850 400", "frames 1", "release Mouse0", "frames 1");
			if (Drawn("Yes")) Do("move 800 400", "click Yes", "frames 1");
			Do("press I", "frames 2");
			return UnityEngine.Object.FindObjectsOfType(typeof(CE_SkinRemove)).Cast<CE_SkinRemove>().Single(c => (c.transform.position - Player.transform.position).magnitude < 2).gameObject;
		}

		[Fact]
		public void DyePadsColourClothesAndTheSharedStashKeepsTheirColours()
		{
			Png("textures/inventory/masks/dorbera_a0Mask.png", 4, 4, (x, y) => (byte)(x < 2 ? 255 : 0));	// the clothes' mask marks the left half
			IntoStory();
			GameObject sender = GameObject.Find("dyeSender"), receiver = GameObject.Find("dyeReciever");
			Do("wait 1.2");
			Columns(Clothes(sender.transform.position, Red), Red, "XX..");	// laid out with their colours: coloured through the mask
			Columns(Clothes(receiver.transform.position, Green), Green, "XX..");
			Assert.Equal("dorbera_a0", Clothes(new Vector3(4, 1, -9), new Color()).renderer.material.mainTexture.name);	// the pile's, with none: its own texture
			Visit("dyeSender");
			Do("press Tab", "frames 2");	// both picked up: the red in the first cell, the green in the second
			WalkTo(sender.transform.position, 0.3f);
			DropOn("416 224");
			WalkTo(receiver.transform.position, 0.3f);
			GameObject dyed = DropOn("480 224");
			Do("wait 0.2");
			Columns(dyed, Red, "XX..");

			// both went into the stash: laid out again, it holds them with the colours they came in with
			RunAgain();
			IntoStory();
			Do("wait 1.2");
			Vector3 stash = GameObject.Find("sharedChest").transform.position;
			Columns(Clothes(stash, Red), Red, "XX..");
			Columns(Clothes(stash, Green), Green, "XX..");
		}

		// the masks of the models' art as test data (example/Shops.cs names them): Dorbera's skin (the first quarter of its texture),
		// make-up (the second) and body part (inventory/dorbera_body, the right half)
		static void DorberaMasks()
		{
			Png("textures/dorbera/masks/skinMask.png", 4, 4, (x, y) => (byte)(x == 0 ? 255 : 0));
			Png("textures/dorbera/masks/eyeMask.png", 4, 4, (x, y) => (byte)(x == 1 ? 255 : 0));
			Png("textures/dorbera/masks/dorbera_bodyMask.png", 4, 4, (x, y) => (byte)(x >= 2 ? 255 : 0));
		}

		static readonly Color Skin = new Color(0.6f, 0.4f, 0.3f, 1);	// the first colour of the first realm's palette

		[Fact]
		public void ColoursChosenForANewIxleniaColourItsSkinMakeUpAndBodyPartThroughTheirMasks()
		{
			DorberaMasks();
			ToTitle();
			NewIxlenia();
			Do("move 192 730", "click 192 730", "click start", "wait 1.5");
			GameObject model = Ks.getCurrentIxlenia(0);
			Do("click 725 180", "wait 0.2");	// the skin (selected first): the palette's first colour
			Columns(model, Skin, "X...");
			Do("click eyes", "click 725 180", "wait 0.2");	// make-up
			Columns(model, Skin, "XX..");
			Do("click dorbera_body", "click 725 180", "wait 0.2");
			Columns(model, Skin, "XXXX");
		}

		[Fact]
		public void TheDyeVendorRecoloursThePlayerAndAWornPartAndSavesIt()
		{
			DorberaMasks();
			GameObject player = IntoStory();
			Vector3 vendor = GameObject.Find("dyeVender").transform.position;	// behind the spawn (example/Shops.cs)
			WalkTo(vendor, 0.5f);	// into the vendor's booth
			Do("wait 1.5", "click 725 180", "wait 0.2");	// the skin: the palette's first colour
			GameObject doll = GameObject.Find("Dorbera(Clone)");	// the paper doll beside the player ("Dorbera")
			Columns(doll, Skin, "X...");
			Do("move 98 227", "click 98 227", "click 725 180", "wait 0.2");	// the body part, the same colour
			Columns(doll, Skin, "X.XX");
			Do("click save", "frames 2");
			Columns(player, Skin, "X.XX");
			string[] cached = File.ReadAllText("textureCache.kdf").TrimEnd().Split('\t');	// the finished texture cached: surface, key, PNG
			Assert.Equal(new[] { "0", "Dorbera_" + Ks.getDBID(0) }, new[] { cached[0], cached[1] });
			var saved = new Texture2D(1, 1);
			Assert.True(saved.LoadImage(Convert.FromHexString(cached[2])));
			Columns(saved, Skin, "X.XX");

			// saved: the next visit's doll has the colours
			WalkTo(vendor + new Vector3(0, 0, 5), 0.5f);
			WalkTo(vendor, 0.5f);
			Do("wait 0.2");
			Columns(GameObject.Find("Dorbera(Clone)"), Skin, "X.XX");
		}
	}
}
