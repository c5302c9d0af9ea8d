/*
 * A ScriptableObject asset holding construction overlay entries, each the shared sprite data plus
 * a size and an id. GetOverlay scans them in list order and returns the first entry whose size and
 * id both match.
 */
using System.Collections.Generic;
using PearlsPeril.Island.IsoItems;
using UnityEngine;

namespace PearlsPeril.Island
{
	[System.Serializable]
	public class ConstructionOverlayData : IsoItemSpriteData
	{
		public int id;
		public int size;
	}

	[CreateAssetMenu]
	public class ConstructionOverlayLibrary : ScriptableObject, IConstructionOverlayLibrary
	{
		[SerializeField]
		List<ConstructionOverlayData> constructionOverlays;

		/// <summary>
		/// Returns null when nothing matches; null sprite data passed to
		/// ConstructionOverlay.SetSprite hides that overlay.
		/// </summary>
		public IsoItemSpriteData GetOverlay(int size, int id = 0)
		{
			foreach (var co in constructionOverlays)
			{
				if (co.size == size && co.id == id) return co;
			}

			return null;
		}

		void OnEnable()
		{
			// Makes sure the list exists before Add or Clear run, so a freshly created asset does
			// not throw.
			if (constructionOverlays == null)
			{
				constructionOverlays = new List<ConstructionOverlayData>();
			}
		}

		public void Add(ConstructionOverlayData data)
		{
			constructionOverlays.Add(data);
		}

		public void Clear()
		{
			constructionOverlays.Clear();
		}
	}
}
