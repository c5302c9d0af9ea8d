/*
 * Two-button dialog: Show sets the title and button labels and adds the caller's optional actions,
 * while both buttons also close the view through listeners added in Start.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using PearlsPeril.Localization;
using UnityEngine.Events;
using Alsanor.Coroutines;

namespace PearlsPeril.Shared
{
	public class GenericConfirmDialogRoot : ABaseSceneRoot
	{
		public struct Parameters
		{
			public string textButtonConfirm;
			public string textButtonCancel;
			public string textTitle;
			public UnityAction actionConfirm;
			public UnityAction actionCancel;
		}

		[SerializeField] Button buttonConfirm;
		[SerializeField] Button buttonCancel;
		[SerializeField] TMP_Text labelTitle;

		void Start()
		{
			// Close goes on both buttons regardless of Show, so either button closes the dialog
			// even when its action is null.
			buttonConfirm.onClick.AddListener(Close);
			buttonCancel.onClick.AddListener(Close);
		}

		void Close()
		{
			CloseView();
		}

		/// <summary>
		/// Each call adds listeners without removing earlier ones, so calling Show twice on one
		/// instance runs both sets of actions.
		/// </summary>
		public void Show(Parameters parameters)
		{
			// The labels are reached through ATextMeshProLocalizer.GetLabel, and the text is
			// written to the label it returns.
			ATextMeshProLocalizer.GetLabel(buttonConfirm).text = parameters.textButtonConfirm;
			ATextMeshProLocalizer.GetLabel(buttonCancel).text = parameters.textButtonCancel;
			labelTitle.text = parameters.textTitle;
			if (parameters.actionConfirm != null)
			{
				buttonConfirm.onClick.AddListener(parameters.actionConfirm);
			}
			if (parameters.actionCancel != null)
			{
				buttonCancel.onClick.AddListener(parameters.actionCancel);
			}
		}
	}
}
