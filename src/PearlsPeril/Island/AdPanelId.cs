/*
 * Names the ad panel states; None comes first, so it is the default value.
 */
using DG.Tweening;
using UnityEngine;
using PearlsPeril.Shared;
using PearlsPeril.Localization;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace PearlsPeril.Island
{
	public enum AdPanelId
	{
		None,
		Watch,
		WatchNext,
		OutOfAds,
		HandleError
	}
}
