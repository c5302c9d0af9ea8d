/*
 * Inspector-configured tab that exposes its type and content prefab. Its visibility is its
 * GameObject's active state, its selection is its toggle's state, and its notification marker can
 * be switched on or off.
 */
using UnityEngine;
using UnityEngine.UI;

namespace PearlsPeril.AdventureClubs.Components
{
	public class AdventureClubsTab : MonoBehaviour
	{
		[SerializeField] private AdventureClubTabType tabType;
		[SerializeField] private GameObject contentPrefab;
		[SerializeField] private Toggle toggle;
		[SerializeField] private GameObject notification;

		public AdventureClubTabType TabType
		{
			get { return tabType; }
		}

		public GameObject ContentPrefab
		{
			get { return contentPrefab; }
		}

		public bool IsVisible
		{
			get { return gameObject.activeSelf; }
			set { gameObject.SetActive(value); }
		}

		public bool IsSelected
		{
			get { return toggle.isOn; }
			set { toggle.isOn = value; }
		}

		public void EnableNotification(bool isEnabled)
		{
			notification.SetActive(isEnabled);
		}
	}
}
