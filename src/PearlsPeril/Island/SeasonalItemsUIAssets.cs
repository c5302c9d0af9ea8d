/*
 * Plain holder that pairs an icon sprite with a teaser sprite.
 */
using UnityEngine;

namespace PearlsPeril.Island
{
	public class SeasonalItemsUIAssets
	{
		public Sprite icon;
		public Sprite teaser;
	}
}
