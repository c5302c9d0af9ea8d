/*
 * One item slot of a collection: Setup shows the icon, the held amount over the needed quantity,
 * and the new and complete markers. A click on an unfinished item opens the request popup. Setup
 * must run before any click, because the handler reads the stored item and collection id.
 */
using PearlsPeril.Shared;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Alsanor.Coroutines;
using Alsanor.MinMVC;
using Alsanor.UnityFramework;

namespace PearlsPeril.Collections
{
	public class CollectionItemView : ContextBehaviour
	{
		[Inject] public CollectionsController collectionsController;
		[Inject] public CollectionsModel collectionsModel;
		[Inject] public ISceneManager sceneManager;

		[SerializeField] private Image icon;
		[SerializeField] private TMP_Text amountLabel;
		[SerializeField] private GameObject newMarker;
		[SerializeField] private GameObject completeMarker;
		[SerializeField] private Button button;

		private CollectionItem item;
		private string collectionId;

		private void Awake()
		{
			Context.Inject(this);
			button.onClick.AddListener(HandleClicked);
		}

		public void Setup(CollectionItem item, string collectionId)
		{
			this.item = item;
			this.collectionId = collectionId;

			// The capped amount drives both the label and the complete marker; for example, 2 held
			// of 3 needed reads "2/3" with the complete marker off.
			int amount = collectionsModel.CapItemAmount(item);
			icon.SetSprite(collectionsController.GetSprite(item.id));
			amountLabel.text = $"{amount}/{item.quantity}";
			newMarker.SetActive(collectionsModel.IsNewItem(item.id));
			completeMarker.SetActive(amount >= item.quantity);
		}

		// A missing item opens the popup to get it delivered or asked for.
		private void HandleClicked()
		{
			if (collectionsModel.CapItemAmount(item) >= item.quantity)
			{
				return;
			}

			// Init runs only once the popup scene has loaded and initialized, through the
			// completion handler.
			sceneManager.LoadSceneAndAwaitInitialization<CollectionsRequestItemPopupRoot>(true, true).OnComplete +=
				(Wooroutine<CollectionsRequestItemPopupRoot> rootWoo) => rootWoo.ReturnValue.Init(item, collectionId);
		}
	}
}
