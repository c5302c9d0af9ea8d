/*
 * Describes one adventure scene from an asset bundle: its size, its complete items and its
 * objects.
 */
using System.Collections.Generic;
using UnityEngine;

namespace PearlsPeril.AdvScene 
{	
	public class AssetBundleAdvScene : MonoBehaviour 
	{
		public const string ADV_SCENE_ROOT_NAME = "ADV_SCENE_ROOT";

		public float width;
		public float height;
		public List<AssetBundleAdvSceneCompleteItem> completeItems;
		public List<AssetBundleAdvObject> objects;
	}
}
