/*
 * Creates the view object and view controller for an island item, picking the cloud, monument or
 * plain prefab by the item's kind. It then registers the controller with the controller service.
 * Init must supply the holder and the prefabs first. Blockers get no view and share one cached
 * null controller, so no sprite is ever assigned to them.
 */
using PearlsPeril.Shared;
using UnityEngine;
using Alsanor.MinMVC;

namespace PearlsPeril.Island.IsoItems
{
	public class IsoItemViewFactory : IIsoItemViewFactory
	{
		[Inject] public IContext context;
		[Inject] public IIsoItemSpriteRegistry isoItemSpriteRegistry;
		[Inject] public IIsoItemViewControllerService isoItemViewControllerService;
		private Transform isoItemsHolder;
		private IsoItemCloudView isoItemCloudPrefab;
		private IsoItemView isoItemPrefab;
		private IsoItemMonumentView isoItemMonumentPrefab;
		private IsoItemNullViewController cachedIsoItemNullViewController;

		public void Dispose()
		{
			isoItemsHolder = null;
			isoItemCloudPrefab = null;
			isoItemPrefab = null;
			isoItemMonumentPrefab = null;
			cachedIsoItemNullViewController = null;
		}

		public void Init(
			Transform isoItemsHolder,
			IsoItemView isoItemPrefab,
			IsoItemCloudView isoItemCloudPrefab,
			IsoItemMonumentView isoItemMonumentPrefab
		)
		{
			this.isoItemsHolder = isoItemsHolder;
			this.isoItemCloudPrefab = isoItemCloudPrefab;
			this.isoItemPrefab = isoItemPrefab;
			this.isoItemMonumentPrefab = isoItemMonumentPrefab;
		}

		public void CreateViewAndController(IsoItem isoItem)
		{
			bool didCreateView;
			var viewController = CreateAndInitViewController(isoItem, out didCreateView);
			// Registration has to come first, because SwapIsoItemSprite looks the controller up
			// through the service; swapping before it would find no controller.
			isoItemViewControllerService.AddViewController(isoItem, viewController);
			if (didCreateView)
			{
				isoItemSpriteRegistry.SwapIsoItemSprite(isoItem);
			}
		}

		private IsoItemViewController CreateAndInitViewController(IsoItem isoItem, out bool didCreateView)
		{
			IsoItemViewController isoItemViewController;
			IsoItemView concreteView;
			if (isoItem.IsCloud)
			{
				concreteView = Object.Instantiate(isoItemCloudPrefab);
				isoItemViewController = context.Create<IsoItemCloudViewController>();
			}
			else if (isoItem.IsMonument)
			{
				concreteView = Object.Instantiate(isoItemMonumentPrefab);
				isoItemViewController = context.Create<IsoItemMonumentViewController>();
			}
			else if (isoItem.IsBlocker)
			{
				// One shared null controller serves every blocker. It is created on first use and
				// dropped by Dispose.
				if (cachedIsoItemNullViewController == null)
				{
					cachedIsoItemNullViewController = new IsoItemNullViewController();
				}
				concreteView = null;
				isoItemViewController = cachedIsoItemNullViewController;
			}
			else
			{
				concreteView = Object.Instantiate(isoItemPrefab);
				isoItemViewController = context.Create<IsoItemViewController>();
			}
			didCreateView = concreteView != null;
			if (didCreateView)
			{
				// Views are parented under the holder. Blocker controllers are initialised with a
				// null view.
				concreteView.transform.SetParent(isoItemsHolder);
			}
			isoItemViewController.Init(isoItem, concreteView);
			return isoItemViewController;
		}
	}
}
