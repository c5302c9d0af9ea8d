/*
 * Turns stored collection state into items marked as new when InitializeItems runs. Requested
 * items that have since reached the inventory are marked, and a timed delivery whose time has
 * passed is marked and added. Requested ids stay in player prefs until they are seen to arrive. A
 * delivery is scheduled only when none is pending: it is recorded in the model, sent to the
 * backend and announced with a notification.
 */
using System;
using System.Collections.Generic;
using Alsanor.Core.Utilities;
using PearlsPeril.Backend;
using PearlsPeril.GameState;
using PearlsPeril.Shared;
using UnityEngine;
using Alsanor.MinMVC;
using Alsanor.Signals;

namespace PearlsPeril.Collections
{
	public class CollectionsItemController
	{
		[Inject]
		public CollectionsModel collectionsModel;
		
		[Inject]
		public IPlayerPrefsService playerPrefsService;
		
		[Inject]
		public ICollectionsBackendService backendService;
		
		[Inject]
		public INotificationService notificationService;
		
		[Inject]
		public CollectionsController collectionsController;
		
		[Inject]
		public IPPTime ppTime;

		public void InitializeItems()
		{
			CheckForNewItemsFromFriends();
			CheckForNewItemByDelivery();
		}
		
		void CheckForNewItemsFromFriends()
		{
			var requestedItems = playerPrefsService.Data.collectionsInfo.requestedItems;
			var newItems = new List<string>();
			
			if (requestedItems.IsNullOrEmptyCollection())
			{
				return;
			}

			// A requested id counts as arrived once the inventory holds at least one of it; it is
			// marked new but not added again.
			foreach (var id in requestedItems)
			{
				if (collectionsModel.GetItemAmount(id) > 0)
				{
					collectionsModel.AddNewItem(id);
					newItems.Add(id);
				}
			}

			// Arrived ids are removed from the saved list only after the scan ends, with one Save
			// per id.
			foreach (var item in newItems)
			{
				playerPrefsService.Save(data =>
				{
					data.collectionsInfo.requestedItems.Remove(item);
				});
			}
		}
		
		void CheckForNewItemByDelivery()
		{
			
			if (!collectionsModel.HasPendingDelivery)
			{
				return;
			}
			
			var pendingDelivery = collectionsModel.GetPendingDelivery();

			// Delivers only when delivery_at is strictly earlier than now in Unix seconds:
			// delivery_at 1000 with now 1001 delivers, while now 1000 waits. Unlike items from
			// friends, this one is also added to the inventory.
			if (pendingDelivery.delivery_at < ppTime.UtcNow.ToUnixTimeStamp())
			{
				backendService.DeliverCollectionItem();
				collectionsModel.AddNewItem(pendingDelivery.item_id, true);
				collectionsModel.ResetPendingDelivery();

				// Listeners on the controller's refreshSignal are told the collection state
				// changed.
				collectionsController.refreshSignal.Dispatch();
			}
		}
		
		public void StoreRequestedItem(string id)
		{
			collectionsModel.StoreRequestedItem(id);
			
			// The model stores a fresh request time on every call, but the prefs list gains the id
			// only once.
			if (!playerPrefsService.Data.collectionsInfo.requestedItems.Contains(id))
			{
				playerPrefsService.Save(data =>
				{
					data.collectionsInfo.requestedItems.Add(id);
				});
			}
		}
		
		public void ScheduleCollectionItemDelivery(string itemId, string collectionId)
		{
			// A schedule call made while a delivery is pending is ignored; the notification
			// receives the timer in whole hours.
			if (!collectionsModel.HasPendingDelivery)
			{
				collectionsModel.SetPendingDelivery(itemId);
				backendService.ScheduleDelivery(itemId);
				notificationService.AddCollectionItemDeliveryNotification(collectionId, collectionsModel.ItemDeliveryTimeInHours());
			}
		}
	}
}
