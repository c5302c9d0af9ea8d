using UnityEngine;
using UnityEngine.UI;

namespace PearlsPeril.Island
{
	/// <summary>
	/// One tab of the inventory: its toggle, and the content prefab the navigation shows for it.
	/// </summary>
	[RequireComponent(typeof(Toggle))]
	public class InventoryTab : MonoBehaviour
	{
		[SerializeField] private InventoryTabType tabType;
		[SerializeField] private GameObject contentPrefab;

		public InventoryTabType TabType
		{
			get { return tabType; }
		}

		public GameObject ContentPrefab
		{
			get { return contentPrefab; }
		}

		public bool IsSelected
		{
			get { return GetComponent<Toggle>().isOn; }
			set { GetComponent<Toggle>().isOn = value; }
		}

		public bool IsVisible
		{
			get { return gameObject.activeSelf; }
			set { gameObject.SetActive(value); }
		}
	}
}
