/*
 * Removes the item's contract timer and leaves its finished flag and bubble as they are.
 */
using Alsanor.MinMVC;

namespace PearlsPeril.Island.IsoItems
{
  public class StopContract
  {
    [Inject]
    public IIsoItemContractTimerService contractTimerService;
    public void Execute (IsoItem isoItem)
    {
      contractTimerService.Remove(isoItem);
    }
  }
}
