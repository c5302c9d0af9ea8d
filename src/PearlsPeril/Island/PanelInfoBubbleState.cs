/*
 * Bubble states, None first as default zero, then reward, construction, upgrade, region unlock and
 * contract stages.
 */
namespace PearlsPeril.Island
{
	public enum PanelInfoBubbleState
	{
		None,
		FriendReward,
		EligibleForConstruction,
		ConstructionInProgress,
		ConstructionFinished,
		EligibleForUpgrade,
		UpgradingInProgress,
		UpgradingFinished,
		EligibleForRegionUnlock,
		ContractFinished
	}
}
