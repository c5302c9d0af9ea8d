/*
 * Item view for monuments: it always outlines when selected, never lifts, and starts with alpha
 * cutoff disabled.
 */
namespace PearlsPeril.Island
{
	public class IsoMonumentView : IsoItemView
	{
		protected override void Start()
		{
			spriteRenderer.SetPropertyBlock(mpbCutoffDisabled);
            base.Start();
		}

		protected override bool NeedsOutline(IsoItem item)
		{
			return true;
		}

		protected override bool CanLiftUp(IsoItem item)
		{
			return false;
		}
	}
}
