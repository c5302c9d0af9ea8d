using UnityEngine;

namespace PearlsPeril.HOScene
{
	public class AssetBundleHOItem : MonoBehaviour
	{
		public string itemName;
		public bool clue;
		public int clueOrder;
		public int difficulty = -1;

		public SpriteRenderer itemSprite;
		public SpriteRenderer castSprite;
		public SpriteRenderer coverSprite;
	}
}
