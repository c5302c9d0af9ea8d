/*
 * A preview config for an item taken from the inventory; it carries the inventory index it was
 * created with.
 */
namespace PearlsPeril.Island
{
	public class PreviewIndexedIsoItem : IPreviewIsoItemConfig
	{
		public PreviewIndexedIsoItem(int inventoryIndex)
		{
			PreviewType = PreviewType.Inventory;
			InventoryIndex = inventoryIndex;
		}

		public PreviewType PreviewType { get; private set; }

		public int InventoryIndex { get; private set; }
	}
}
