// The menu scenes beside the start screen: character creation, the tutorial and the demo's menus.
using UnityEngine;

namespace Example
{
	public static partial class Scenes
	{
		/// <summary>Lays out the menu scene of that name; false for any other level.</summary>
		static bool Menus(string level)
		{
			switch (level)
			{
				default:
					return false;
			}
		}
	}
}
