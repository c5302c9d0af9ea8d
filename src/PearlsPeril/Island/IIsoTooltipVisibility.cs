/*
 * Exposes three Signals, for hiding, showing and fading tooltips.
 */
using Alsanor.Signals;

namespace PearlsPeril.Island {
	public interface IIsoTooltipVisibility {

		Signal HideTooltipsSignal { get; }
		Signal ShowTooltipsSignal { get; }
		Signal FadeTooltipsSignal { get; }
	}
}
