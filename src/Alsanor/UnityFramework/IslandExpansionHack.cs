/*
 * Holds one mutable static flag, displayOldIsland, that all code reads and writes through the
 * class.
 */
namespace Alsanor.UnityFramework {

	public static class IslandExpansionHack {

		public static bool displayOldIsland;
	}
}
