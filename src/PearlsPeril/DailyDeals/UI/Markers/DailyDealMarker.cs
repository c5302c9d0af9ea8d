/*
 * Toggles a marker image to reflect daily-deal availability. After injection in Awake, OnEnable
 * subscribes to the controller's update event and refreshes at once, so the marker is right even
 * before any update fires. OnDisable unsubscribes, and subclasses narrow IsAvailable or extend the
 * refresh.
 */
using PearlsPeril.Localization;
using PearlsPeril.Shared;
using UnityEngine;
using UnityEngine.UI;
using Alsanor.MinMVC;

namespace PearlsPeril.DailyDeals.UI.Markers
{
	public abstract class DailyDealMarker: ContextBehaviour
	{
		[Inject]
		public IDailyDealController dailyDealController;
		[Inject]
		public IDailyDealModel dailyDealModel;

		[SerializeField] protected Image marker;

		protected virtual void Awake()
		{
			Context.Inject(this);
		}

		void OnEnable()
		{
			dailyDealController.OnUpdate.AddListener(OnDailyDealUpdate);
			OnDailyDealUpdate();
		}

		protected virtual void OnDailyDealUpdate()
		{
			marker.gameObject.SetActive(IsAvailable());
		}

		protected virtual bool IsAvailable()
		{
			return dailyDealModel.DailyDeal.Status == DailyDealStatus.Available || dailyDealModel.IsOutdated;
		}

		void OnDisable()
		{
			dailyDealController.OnUpdate.RemoveListener(OnDailyDealUpdate);
		}
	}
}
