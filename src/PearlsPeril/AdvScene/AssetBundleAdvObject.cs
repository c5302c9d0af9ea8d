/*
 * Holds the authored data for one adventure-scene object: its collider, name, sprites grouped by
 * role, the complete item it requires, links to related objects and a bounds value. Other code
 * reads these fields.
 */
using System.Collections.Generic;
using UnityEngine;

namespace PearlsPeril.AdvScene 
{
	public class AssetBundleAdvObject : MonoBehaviour 
	{
		public PolygonCollider2D hitCollider;
		public string itemName;
		public Sprite partSprite;
		public AssetBundleAdvSceneCompleteItem requirement;
		public AssetBundleAdvObject blockerReference;
		public AssetBundleAdvObject partReference;
		public AssetBundleAdvObject interactiveReference;
		public Bounds miniSceneBounds;

		public List<SpriteRenderer> itemSprites = new List<SpriteRenderer>();
		public List<SpriteRenderer> coverSprites = new List<SpriteRenderer>();
		public List<SpriteRenderer> castSprites = new List<SpriteRenderer>();
		public List<SpriteRenderer> blockerSprites = new List<SpriteRenderer>();
		/// <summary>
		/// Stays none unless set on the asset.
		/// </summary>
		public AdvObjectType type = AdvObjectType.none;
	}
}
