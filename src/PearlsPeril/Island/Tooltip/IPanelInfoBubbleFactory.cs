/*
 * Init takes a PanelInfoBubble; CanCreate offers a bool test for an IsoItem alongside Create.
 */
namespace PearlsPeril.Island.Tooltip
{
	public interface IPanelInfoBubbleFactory
	{
		void Init(PanelInfoBubble prefab);

		bool CanCreate(IsoItem isoItem);

		PanelInfoBubble Create(IsoItem isoItem);
	}
}
