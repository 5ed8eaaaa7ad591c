// The things of the story's first level that a player picks up, buys, sells, keeps and dyes: pick-ups, chests, the stand,
// the sell bin, the shopkeeper and the shop he opens, the dye vendor, the closet (the loot tables are InventoryCam's).
// They stand behind the spawn point (the player starts facing +z), each in its own lane, 8 m apart (the action key picks up
// every item within 6.5 m): a player who walks sideways along the spawn's line (z = -4) to its x and then back (-z) meets
// that one only; the second row stands between the first's lanes.
using UnityEngine;

namespace Example
{
	public static partial class Scenes
	{
		/// <summary>The shop scene the shopkeeper loads (the code does not name it: this one is the example's).</summary>
		public const string ShopLevel = "potionShop";

		/// <summary>The shop's own scene, loaded into the level by the shopkeeper: its root, the spawn point, the door out and two
		/// stands 8 m to either side of the spawn (out of each other's reach): potions for the bar's potion keys, cheap and dear.</summary>
		static void Shop()
		{
			GameObject root = new GameObject("_" + ShopLevel);
			root.transform.position = new Vector3(500, 0, 500);
			Obj(ShopLevel + "_spawnPoint", 500, 500, true).transform.parent = root.transform;
			Trig<shopTrig>("shopDoor", 500, 504, art: true).transform.parent = root.transform;	// walked into, it takes the player back out
			Stand("carrotStand", 492, 500, "Carrot", 20, 2).transform.parent = root.transform;
			Stand("fizzStand", 508, 500, "Ixlenia_Fizz", 200, 1).transform.parent = root.transform;
		}

		/// <summary>A stand (displaySetupShop with its one displayShop) showing its ware a second after it starts: that many of it a
		/// level and one, for that many krajules a level.</summary>
		static GameObject Stand(string name, float x, float z, string ware, int price, int qty)
		{
			GameObject shop = Obj("shop", x, z, true, typeof(displaySetupShop));
			Obj(name, x, z, true, typeof(displayShop)).transform.parent = shop.transform;
			var set = (displaySetupShop)shop.GetComponent(typeof(displaySetupShop));
			set.stock = new[] { Prefab("worldinventory/" + ware) }; set.krajulesPerLevel = new[] { price }; set.qtyPerLevel = new[] { qty };
			set.zrot = new[] { 0f }; set.offSet = new[] { Vector3.up };
			return shop;
		}

		/// <summary>The first level's things (laid out after its standard objects, so that they start after the player is in).</summary>
		static void Shops()
		{
			// first row (z = -9): the pile of things to pick up, the gold, the sell bin, the stand, the dye pads
			Lying("hpotion", 4, -9, 3); Lying("hpotion", 4.5f, -9.5f, 2); Lying("apple", 3.5f, -9.5f, 2); Lying("earCuffL1", 4, -10, 1); Lying("Angry", 4.5f, -10, 3); Lying("dorbera_a0", 3.5f, -10, 1);
			Lying("armBracerL", 4, -10.5f, 1); Lying("Fizz", 3.5f, -10.5f, 6);	// a bracer beside the ear cuff; potions named as the bar's potion keys (their icons less the "F")
			Lying("krajules", 12, -9, 150);
			var bin = Trig<sellTrigger>("sellBin", 20, -9, art: true);
			bin.stock = new[] { Prefab("worldinventory/apple"), Prefab("worldinventory/hpotion") };
			bin.sellPricePerLevel = new[] { 5, 2 };
			bin.numberFont = new Font();
			Stand("stand", 28, -9, "mpotion", 30, 2);
			// the dye pads (x = 36): clothes dropped on the receiver take the colours of those on the sender, and both go into the
			// level's shared stash (World.cs's sharedChest); red and green clothes lie between them
			var send = Trig<dyeSenderTrigger>("dyeSender", 34.4f, -9, art: true);
			var take = Trig<dyeRecieverTrigger>("dyeReciever", 37.6f, -9, art: true);
			send.dyeReciever = take.gameObject; take.dyeSender = send.gameObject;
			send.shareTriggerObj = take.shareTriggerObj = GameObject.Find("sharedChest");
			((CE_SkinRemove)Lying("dorbera_a0", 36, -9.5f, 1).GetComponent(typeof(CE_SkinRemove))).clrs[0] = Color.red;
			((CE_SkinRemove)Lying("dorbera_a0", 36, -10, 1).GetComponent(typeof(CE_SkinRemove))).clrs[0] = Color.green;

			// second row (z = -18): the dye vendor, a chest, a paid chest, the shopkeeper; the closet on the other side (x = -8)
			Trig<dyeVenderTrig>("dyeVender", 0, -18, art: true).paperDollSpawner = Obj("paperDollSpawner", 0, -20, true);
			Chest("chest", 8, -18, new[] { "hpotion", "apple" }, new[] { 2, 1 });
			((ayasChests)Chest("paidChest", 16, -18, null, null).AddComponent(typeof(ayasChests))).items = new[] { Prefab("worldinventory/mpotion"), Prefab("worldinventory/spotion") };
			var keeper = (NPC)Obj("shopkeeper", 24, -18, true, typeof(BoxCollider), typeof(NPC)).GetComponent(typeof(NPC));
			keeper.tag = "NPC"; keeper.isShopKeeper = true;
			keeper.shopLevelName = ShopLevel;
			Obj("closet", -8, -18, true, typeof(MeshFilter), typeof(MeshRenderer), typeof(BoxCollider)).tag = "coh";
		}

		/// <summary>An item lying in the world (worldinventory/…), that many of it.</summary>
		static GameObject Lying(string item, float x, float z, int qty)
		{
			var go = (GameObject)Object.Instantiate(Prefab("worldinventory/" + item));
			go.transform.position = new Vector3(x, 1, z);
			((pickup)go.GetComponent(typeof(pickup))).qty = qty;
			return go;
		}

		/// <summary>A chest (tag chest) with its lid, and what it spills once opened.</summary>
		static GameObject Chest(string name, float x, float z, string[] items, int[] qty)
		{
			GameObject go = Obj(name, x, z, true, typeof(BoxCollider), typeof(chestObject));
			go.tag = "chest";
			var c = (chestObject)go.GetComponent(typeof(chestObject));
			(c.lid = Obj("lid", x, z, true)).transform.parent = go.transform;
			c.prefabName = items;
			c.qty = qty;
			return go;
		}

		/// <summary>An item dyed through its mask (the clothes dorbera_a0, in the world and in the inventory; a model's body part, its
		/// "inventory/MODEL_body"): its own texture and the mask (textures/inventory/masks/dorbera_a0Mask, textures/MODEL/masks/MODEL_bodyMask).</summary>
		static void Dyeable(GameObject go)
		{
			if (go.name != "dorbera_a0" && !go.name.EndsWith("_body")) return;
			go.renderer.sharedMaterial = new Material(Shader.Find("Diffuse")) { mainTexture = Tex(go.name, 4, 4) };
			((CE_SkinRemove)go.AddComponent(typeof(CE_SkinRemove))).masks[0] = Tex(go.name + "Mask", 4, 4);
		}

		/// <summary>A model's colour masks (textures/MODEL/masks/…): its skin's and its make-up's (the eyes).</summary>
		static void Masks(GameObject model)
		{
			var ce = (ColourEngine)model.GetComponent(typeof(ColourEngine));
			ce.skinMasks = new[] { Tex("skinMask", 4, 4) };
			ce.faceMasks[0] = Tex("eyeMask", 4, 4);
		}
	}
}
