/*
 * Init takes a holder Transform and three view objects; CreateViewAndController works per IsoItem,
 * and Dispose is declared directly.
 */
using UnityEngine;

namespace PearlsPeril.Island.IsoItems
{
	public interface IIsoItemViewFactory
	{
		void Init(Transform isoItemsHolder, IsoItemView isoItemPrefab, IsoItemCloudView isoItemCloudPrefab, IsoItemMonumentView isoItemMonumentPrefab);
		void CreateViewAndController(IsoItem isoItem);
		void Dispose();
	}
}
