/*
 * Returns the mastery modifier settings by fetching a MasteryModifierConfig from the injected
 * config service on each call.
 */
using PearlsPeril.Config;
using PearlsPeril.GameStateServices;
using Alsanor.MinMVC;

namespace PearlsPeril.HOScene
{
	public class MasteryModifierConfigProvider : IMasteryModifierConfigProvider
	{		
		[Inject] public IGameStateService gameStateService;

		[Inject]
		public IConfigService configService;

		public MasteryModifierConfig GetConfig()
		{
			return configService.Get<MasteryModifierConfig>();
		}
	}
}
