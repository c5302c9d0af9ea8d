/*
 * Contract pairing a bool ShouldRespond test with a Respond action on an IsoItem.
 */
namespace PearlsPeril.Island.Interaction
{
	public interface IIsoItemOnTouchHandler
	{
		bool ShouldRespond(IsoItem isoItem);

		void Respond(IsoItem isoItem);
	}
}
