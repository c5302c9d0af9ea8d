/*
 * Chooses which island vehicles are visible from chapter progress: all three start hidden in
 * Awake, and UpdateVehicles activates them by chapter number.
 */
using UnityEngine;

namespace PearlsPeril.Island
{
	public class IslandVehiclesController : MonoBehaviour
	{
		public GameObject plane;
		public GameObject submarine;
		public GameObject planeNew;

		private void Awake()
		{
			plane.SetActive(false);
			planeNew.SetActive(false);
			submarine.SetActive(false);
		}

		/// <summary>
		/// Chapter 11 or below shows the plane only; 12 to 20 shows the submarine only; 21 and
		/// above shows the submarine and planeNew. Only the submarine is switched both ways here,
		/// while plane and planeNew are only ever switched on.
		/// </summary>
		public void UpdateVehicles(int lastUnlockedSceneChapterNumber)
		{
			if (lastUnlockedSceneChapterNumber < 12)
			{
				plane.SetActive(true);
			}
			else if (lastUnlockedSceneChapterNumber > 20)
			{
				planeNew.SetActive(true);
			}
			var hasUnlockedSubmarine = lastUnlockedSceneChapterNumber >= 12;
			submarine.SetActive(hasUnlockedSubmarine);
		}
	}
}
