/*
 * Monument items never lift or sort to front, and use cutoff only once unlocked. Init keeps the
 * typed view before base init, and Unlock reruns the base outline-renderer setup and reset.
 */
namespace PearlsPeril.Island.IsoItems
{
	public class IsoItemMonumentViewController : IsoItemViewController
	{
		IsoItemMonumentView View { get; set;}
		protected override bool CanRunLiftAnimation { get { return false;}}
		protected override bool ShouldSortToFront { get { return false;}}
		protected override bool ShouldHaveCutoffEnabled { get { return !IsoItem.IsLocked; }}

		public override void Init(IsoItem isoItem, IsoItemView isoItemView)
		{
			View = (IsoItemMonumentView)isoItemView;
			base.Init(isoItem, isoItemView);
		}

		protected override void OnDeselected() { }

		public void Unlock()
		{
			InitSpriteOutlineRenderer();
			ResetSpriteOutlineRenderers();
		}
	}
}
