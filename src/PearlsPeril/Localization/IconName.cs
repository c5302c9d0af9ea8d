/*
 * Lowercase icon names; badge, listed first, is the default value zero.
 */
using UnityEngine;

namespace PearlsPeril.Localization
{
	public enum IconName
	{
		badge,
		achievement,
		building,
		energy,
		events,
		cash,
		puzzle,
		settings,
		prestige,
		ac_points,
		coin
	}
}
