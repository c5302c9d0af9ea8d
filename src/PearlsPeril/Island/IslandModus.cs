/*
 * Two enums, each starting with Undefined, so the default value zero is Undefined.
 */
using PearlsPeril.Leaderboard;
using PearlsPeril.Shared;
using UnityEngine;
using UnityEngine.UI;

namespace PearlsPeril.Island
{
	public enum IslandModus
	{
		Undefined,
		Normal,
		Friend
	}

	public enum PreviewType
	{
		Undefined,
		Shop,
		Inventory,
		Rewardable
	}
}
