using PearlsPeril.Island.IsoItems;
using Alsanor.MinMVC;

namespace PearlsPeril.Island.Interaction
{
	/// <summary>
	/// A tap on the home island collects a finished construction or upgrade.
	/// </summary>
	public class UpgradeIsoItemOnTouch : IIsoItemOnTouchHandler
	{
		[Inject]
		public IIslandModel islandModel;

		[Inject]
		public IContext context;

		public bool ShouldRespond(IsoItem isoItem)
		{
			return islandModel.Mode == IslandModus.Normal && isoItem != null && isoItem.CanAdvanceLevel;
		}

		public void Respond(IsoItem isoItem)
		{
			context.Get<DeselectCurrentSelectedIsoItem>().Execute();
			context.Get<UpgradeIsoItem>().Execute(isoItem);
		}
	}
}
