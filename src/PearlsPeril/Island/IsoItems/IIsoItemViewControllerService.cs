/*
 * Associates IsoItemViewControllers with IsoItems through add, get and remove, with Init taking a
 * GameObject, and plays a store animation at a world position.
 */
using UnityEngine;

namespace PearlsPeril.Island.IsoItems
{
	public interface IIsoItemViewControllerService
	{
		void Init(GameObject animationInventoryStoreItem);
		IsoItemViewController GetViewController(IsoItem isoItem);
		void AddViewController(IsoItem isoItem, IsoItemViewController viewController);
		void RemoveViewController(IsoItem isoItem);
		void PlayIsoItemStoreAnimation(Vector3 worldPosition);
		void Dispose();
	}
}
