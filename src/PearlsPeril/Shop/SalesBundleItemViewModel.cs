using UnityEngine;

namespace PearlsPeril.Shop
{
	/// <summary>
	/// One entry of a sale bundle as shown: its localized name, formatted amount and image.
	/// </summary>
	public class SalesBundleItemViewModel
	{
		public string title;
		public string amount;
		public Sprite sprite;
	}
}
