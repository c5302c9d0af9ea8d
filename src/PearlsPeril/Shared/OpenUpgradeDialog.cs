/*
 * Finds the first grid item whose config id matches and replays a simulated touch selection on it;
 * First throws when no item matches, so the item must be on the grid.
 */
namespace PearlsPeril.Shared
{
	using System.Linq;
	using Alsanor.MinMVC;
	using Alsanor.UnityFramework;
	using Alsanor.Coroutines;
	using PearlsPeril.Island;
    using PearlsPeril.Island.IsoItems;

    public class OpenUpgradeDialog : MissionTaskCommand
	{
		private readonly string isoItemId;

		[Inject]
		public IGridMapService gridMapService;

		public OpenUpgradeDialog(string isoItemId)
		{
			this.isoItemId = isoItemId;
		}

		public override void Execute()
		{
			IsoItem isoItem = gridMapService.GetAllItems(it => it.Config.id == isoItemId).First();
            context.Get<SimulateSelectIsoItemOnTouch>().Execute(isoItem);
        }
	}
}
