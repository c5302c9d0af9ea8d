/*
 * Data for one complete item: its name, its part objects and its finished sprite.
 */
using System.Collections.Generic;
using UnityEngine;

namespace PearlsPeril.AdvScene 
{
	public class AssetBundleAdvSceneCompleteItem : MonoBehaviour 
	{
		public string itemName;
		public List<AssetBundleAdvObject> parts;
		public Sprite completeSprite;
	}
}
