using System.Linq;
using Assets.Scripts.Scenes.Shop;
using CardGame.SharedClientServer;
using UnityEngine;

namespace Player
{
	internal static partial class Scenes
	{
		private static void Shop()
		{
			Drawer(7);
			At("Canvas/Tabs").AddComponent<TabController>();
			Products("Canvas/SPProducts", false).AddComponent<SPProductsController>();
			Products("Canvas/MPProducts", true).AddComponent<MPProductsController>();
			At("Canvas/ChestInfoPopUp/EnabledContainer").SetActive(false);
			for(int i = 0; i < 5; i++)
			{
				At("ChestCanvas/EnabledContainer/Choices/" + i);
			}
			At("ChestCanvas").AddComponent<ChestCanvasController>();
			At("Shop").AddComponent<ShopController>();
		}

		/// <summary>
		/// A product list: one object per product of the mode, named by its id, in the coin or the
		/// real-money list; the store's other products have none.
		/// </summary>
		private static GameObject Products(string path, bool multiplayer)
		{
			foreach(var product in PurchaseType.GetAll().Where(p => p.IsMultiplayer == multiplayer))
			{
				At(path + (product.IsRealMoney ? "/StoreContentReal" : "/StoreContentVirtual") + "/EnabledContainer/ScrollArea/" + product.Id);
			}
			EngineHost.Seal(At(path + "/StoreContentReal/EnabledContainer/ScrollArea"));
			return At(path);
		}
	}
}
