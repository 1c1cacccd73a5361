using UnityEngine;

namespace Player
{
	internal static partial class Scenes
	{
		private static void CardCollection()
		{
			Drawer();
		}
	}
}
