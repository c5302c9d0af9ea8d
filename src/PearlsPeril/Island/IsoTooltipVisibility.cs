/*
 * Holds the hide, show and fade tooltip signals, each created once in the constructor; private
 * setters keep those instances for the object's lifetime.
 */
using Alsanor.Signals;

namespace PearlsPeril.Island
{
    public class IsoTooltipVisibility : IIsoTooltipVisibility
    {
        public IsoTooltipVisibility()
        {
            HideTooltipsSignal = new Signal();
            ShowTooltipsSignal = new Signal();
            FadeTooltipsSignal = new Signal();
        }
        
        public Signal HideTooltipsSignal { get; private set; }
        public Signal ShowTooltipsSignal { get; private set; }
        public Signal FadeTooltipsSignal { get; private set; }
    }
}
