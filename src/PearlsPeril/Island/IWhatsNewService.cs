/*
 * Contract for a popup service: an active config entry, a presence flag, a bool refresh, a
 * shown-count update, and ShowPopup as an IEnumerator for coroutine use.
 */
using System.Collections;
using PearlsPeril.Config;
using UnityEngine;

namespace PearlsPeril.Island
{
	public interface IWhatsNewService
	{
		WhatsNewPopupConfigEntry ActiveConfigEntry { get; }

		bool HasConfigEntry { get; }

		bool RefreshPopupConfig();

		void UpdateConfigShownCount();

		IEnumerator ShowPopup();
	}
}
