/*
 * Wraps a button that passes its NotificationOption to a callback when clicked, and shows a
 * checkmark for its toggled state.
 */
using System;
using PearlsPeril.Shared;
using UnityEngine;
using UnityEngine.UI;

namespace PearlsPeril.Island
{
	[RequireComponent(typeof(Button))]
	public class NotificationOptionToggleButton : MonoBehaviour
	{
		[SerializeField]
		private GameObject checkmark;

		public NotificationOption option;

		public Action<NotificationOption> onClick;

		public void SetToggled(bool isEnabled)
		{
			checkmark.SetActive(isEnabled);
		}

		private void Awake()
		{
			// A click does nothing when no callback has been assigned.
			GetComponent<Button>().onClick.AddListener(() => {
				onClick?.Invoke(option);
			});
		}
	}
}
