/*
 * Normalizes three weights by their sum, which is recomputed on each access. For example, weights
 * 2, 1, 1 give ratios 0.5, 0.25 and 0.25.
 */
namespace PearlsPeril.MultiFriendSelector
{
	public class Ratios
	{
		private float active;
		private float inactive;
		private float invitable;

		public Ratios(float active, float inactive, float invitable)
		{
			this.active = active;
			this.inactive = inactive;
			this.invitable = invitable;
		}

		public float ActiveRatio => active / Sum;

		public float InactiveRatio => inactive / Sum;

		public float InvitableRatio => invitable / Sum;
		
		float Sum => active + inactive + invitable;
	}
}
