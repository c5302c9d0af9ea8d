using System.Collections.Generic;
using UnityEngine;

namespace PearlsPeril.HOScene
{
	/// <summary>
	/// Scene data of a hidden-object scene: its size and every item in it.
	/// </summary>
	public class AssetBundleHOScene : MonoBehaviour
	{
		public float width;
		public float height;
		public List<AssetBundleHOItem> items = new List<AssetBundleHOItem>();
	}
}
