/*
 * Adds IsPreview to IsoItem as a shorthand for its IsInPreviewMode flag.
 */
namespace PearlsPeril.Island
{
	public static class PanelSelectionBuildingIsoItemExtensions
	{
		public static bool IsPreview(this IsoItem item)
		{
			return item.IsInPreviewMode;
		}
	}
}
