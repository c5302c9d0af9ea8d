using System.Collections.Generic;

namespace PearlsPeril.Island.Interaction
{
	/// <summary>
	/// Chain of responsibility for taps: the first handler, in the order added, that responds to
	/// the item gets it.
	/// </summary>
	public class IslandTouchInputChain
	{
		private readonly List<IIsoItemOnTouchHandler> handlers = new List<IIsoItemOnTouchHandler>();

		public void Add(IIsoItemOnTouchHandler handler)
		{
			handlers.Add(handler);
		}

		public void Execute(IsoItem isoItem)
		{
			foreach (var handler in handlers)
			{
				if (handler.ShouldRespond(isoItem))
				{
					handler.Respond(isoItem);
					return;
				}
			}
		}
	}
}
