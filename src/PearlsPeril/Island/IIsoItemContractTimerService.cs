using System;
using PearlsPeril.Shared;

namespace PearlsPeril.Island
{
	/// <summary>
	/// Contract timers of buildings; callers name the finish callback onComplete.
	/// </summary>
	public interface IIsoItemContractTimerService : ITimerService<IsoItem>
	{
		new void Register(IsoItem key, TimeSpan duration, Action<TimeSpan> onTick = null, Action onComplete = null);
	}
}
