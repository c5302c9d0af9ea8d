/*
 * Pairs a shop sprite with a first-frame sprite; as a struct, it is copied on assignment.
 */
using UnityEngine;

namespace PearlsPeril.Island {
	public struct ShopSpriteCollection {

		public Sprite shopSprite;
		public Sprite firstFrame;
	}
}
