/*
 * Declares a provider that returns the MasteryModifierConfig.
 */
namespace PearlsPeril.HOScene
{
	using Config;

	public interface IMasteryModifierConfigProvider
	{
		MasteryModifierConfig GetConfig();
	}
}
