/*
 * Popup scene root that lists how many units of each resource in a price the player lacks, and
 * closes itself through CloseView from either button. Show wires the button listeners and
 * OnDestroy removes them.
 */
using PearlsPeril.GameState;
using PearlsPeril.Shared;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Alsanor.MinMVC;

public class PaymentErrorRoot : ABaseSceneRoot
{
	[SerializeField] Button buttonOk;
	[SerializeField] Button buttonShop;
	[SerializeField] TextMeshProUGUI labelMessage;
	
	public void Show(Price price)
	{
		buttonOk.onClick.AddListener(HandleButtonOk);
		buttonShop.onClick.AddListener(HandleButtonShop);
		SetMessage(price);
	}

	void SetMessage(Price price)
	{
		var resourceManager = ((IContextFactory)ContextBehaviour.Context).Get<IResourceManager>(null);

		string message = string.Empty;
		foreach (var resource in price.Resources)
		{
			// A resource that is fully covered, with a missing amount of zero or less, adds no
			// line, so a price the player can pay leaves the label empty.
			var missingAmount = resource.Amount - resourceManager.GetNumAvailableResources(resource);
			if (missingAmount > 0)
			{
				// For example, needing 5 and holding 2 gives "Missing 3 " followed by the resource
				// name and "s".
				message += string.Format("Missing {0} {1}s\n",missingAmount,resource.Name);
			}
		}
		labelMessage.text = message;
	}

	void HandleButtonOk ()
	{
		ClosePopup();
	}
	
	void HandleButtonShop()
	{
		ClosePopup();
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();
		buttonOk.onClick.RemoveListener(HandleButtonOk);
		buttonShop.onClick.RemoveListener(HandleButtonShop);
	}
		
	void ClosePopup()
	{
		CloseView();
	}
}
