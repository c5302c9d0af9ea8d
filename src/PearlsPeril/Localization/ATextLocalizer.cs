using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace PearlsPeril.Localization
{
	/// <summary>
	/// Shows the text of its key on the same object, and shows it again when the language changes
	/// while enabled.
	/// </summary>
	public abstract class ATextLocalizer : MonoBehaviour
	{
		[SerializeField]
		protected string key;

		[SerializeField]
		protected bool upperCase;

		public abstract CultureInfo CultureInfo { get; }

		public abstract List<string> GetAvailableKeys();

		protected abstract string GetText(string key);

		protected abstract void SetLocalizedText(string text);

		protected abstract void AddLanguageChangedListener();

		protected abstract void RemoveLanguageChangedListener();

		public void SetKey(string newKey)
		{
			key = newKey;
			Refresh();
		}

		public void Refresh()
		{
			if (!string.IsNullOrEmpty(key))
			{
				SetLocalizedText(GetText(key));
			}
		}

		protected virtual void OnEnable()
		{
			AddLanguageChangedListener();
			Refresh();
		}

		protected virtual void OnDisable()
		{
			RemoveLanguageChangedListener();
		}
	}
}
