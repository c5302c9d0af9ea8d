/*
 * Keeps one view controller per island item so other services can find, add and dispose them, and
 * plays a store animation on a shared animator at a given world position. Init must run before
 * PlayIsoItemStoreAnimation. Dispose forgets the mapping and the animator without disposing the
 * stored controllers.
 */
using System.Collections.Generic;
using PearlsPeril.Shared;
using UnityEngine;
using Alsanor.MinMVC;

namespace PearlsPeril.Island.IsoItems
{
	public class IsoItemViewControllerService : IIsoItemViewControllerService
	{
		private static readonly int PlayHash = Animator.StringToHash("Play");
		private readonly Dictionary<IsoItem, IsoItemViewController> isoItemViewControllerMapping = new Dictionary<IsoItem, IsoItemViewController>();
		private Animator storeIsoItemAnimator;

		[Cleanup]
		public void Dispose()
		{
			isoItemViewControllerMapping.Clear();
			storeIsoItemAnimator = null;
		}

		public void Init(GameObject animationInventoryStoreItem)
		{
			storeIsoItemAnimator = animationInventoryStoreItem.GetComponent<Animator>();
		}

		public IsoItemViewController GetViewController(IsoItem isoItem)
		{
			// Returns null instead of throwing for an item that has no controller.
			return !isoItemViewControllerMapping.TryGetValue(isoItem, out var c) ? null : c;
		}

		public void AddViewController(IsoItem isoItem, IsoItemViewController viewController)
		{
			// Dictionary.Add throws ArgumentException if the item already has a controller.
			isoItemViewControllerMapping.Add(isoItem, viewController);
		}

		public void RemoveViewController(IsoItem isoItem)
		{
			if (HasViewControllerFor(isoItem))
			{
				// The controller is disposed before its entry is removed from the mapping.
				GetViewController(isoItem).Dispose();
				isoItemViewControllerMapping.Remove(isoItem);
			}
		}

		public void PlayIsoItemStoreAnimation(Vector3 worldPosition)
		{
			storeIsoItemAnimator.gameObject.SetActive(true);
			storeIsoItemAnimator.transform.position = worldPosition;
			storeIsoItemAnimator.GetComponent<Animator>().Play(PlayHash);
		}

		private bool HasViewControllerFor(IsoItem isoItem)
		{
			return isoItemViewControllerMapping.ContainsKey(isoItem);
		}
	}
}
