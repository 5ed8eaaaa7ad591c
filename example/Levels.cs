// The game's levels: no scene files exist, so each level gets the standard objects that every level's code finds by name.
using UnityEngine;

namespace Example
{
	public static partial class Scenes
	{
		/// <summary>A level: the standard objects, the player's camera and the spawn point.</summary>
		static void Level(string level)
		{
		}

		/// <summary>The prefab that Resources.Load asks for, as the project's assets would hold it; null for a blank placeholder.</summary>
		public static GameObject Prefab(string path)
		{
			return null;
		}
	}
}
