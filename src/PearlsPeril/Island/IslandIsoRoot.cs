using PearlsPeril.GameState;
using PearlsPeril.Island.IsoItems;
using UnityEngine;
using UnityEngine.EventSystems;
using Alsanor.MinMVC;
using Alsanor.Signals;

namespace PearlsPeril.Island
{
	/// <summary>
	/// The iso scene of the home and the friend island: it sets up the grid services with the
	/// scene's holders and prefabs, hands the island's game data to InitGridBehaviour, passes
	/// pointer events on to the interaction delegator and tears the island down when it goes.
	/// </summary>
	public class IslandIsoRoot : ABaseSceneRoot, IPointerClickHandler, IBeginDragHandler, IDragHandler, IEndDragHandler
	{
		[Inject] public IGridMapService gridMapService;
		[Inject] public IIsoItemViewFactory isoItemViewFactory;
		[Inject] public IIsoItemSpriteRegistry isoItemSpriteRegistry;
		[Inject] public ISelectionMarkerViewController selectionMarkerViewController;
		[Inject] public IIsoItemUpgradeTimerService upgradeTimerService;
		[Inject] public IIsoItemContractTimerService contractTimerService;
		[Inject] public IIslandInteractionDelegator islandInteractionDelegator;
		[Inject] public IIsoLoaderService isoLoaderService;

		public InitGridBehaviour initGridBehaviour;
		public IsoItemEffectsController isoItemEffectsController;
		public CloudCameraController cloudCameraController;
		public WaterController waterController;

		[SerializeField] private Transform isoItemsHolder;
		[SerializeField] private IsoItems.IsoItemView isoItemPrefab;
		[SerializeField] private IsoItemCloudView isoItemCloudPrefab;
		[SerializeField] private IsoItemMonumentView isoItemMonumentPrefab;
		[SerializeField] private ConstructionOverlayLibrary constructionOverlayLibrary;
		[SerializeField] private SelectionMarkerView selectionMarkerView;

		/// <summary>
		/// Carries the island's data to InitGridBehaviour, which builds the grid from it.
		/// </summary>
		public readonly AwaitSignal<IsoGameData> isoGameDataSignal = new AwaitSignal<IsoGameData>();

		protected override void Awake()
		{
			base.Awake();
			gridMapService.Init(GridService.GRID_LOGICAL_SIZE, GridService.GRID_LOGICAL_SIZE);
			isoItemViewFactory.Init(isoItemsHolder, isoItemPrefab, isoItemCloudPrefab, isoItemMonumentPrefab);
			isoItemSpriteRegistry.Init(constructionOverlayLibrary);
			selectionMarkerViewController.Init(selectionMarkerView);
			// Timers run on this scene, so they end with the island.
			upgradeTimerService.Init(gameObject);
			contractTimerService.Init(gameObject);
		}

		public void SetupIsoGameData(IsoGameData isoGameData)
		{
			isoGameDataSignal.Dispatch(isoGameData);
		}

		public void OnPointerClick(PointerEventData eventData)
		{
			islandInteractionDelegator.OnPointerClick(eventData);
		}

		public void OnBeginDrag(PointerEventData eventData)
		{
			islandInteractionDelegator.OnBeginDrag(eventData);
		}

		public void OnDrag(PointerEventData eventData)
		{
			islandInteractionDelegator.OnDrag(eventData);
		}

		public void OnEndDrag(PointerEventData eventData)
		{
			islandInteractionDelegator.OnEndDrag(eventData);
		}

		protected override void OnDestroy()
		{
			Context.Get<IslandTearDown>().Execute();
			// Unloads this island's bundles, so the next island loads its own and IsReady waits
			// for it.
			isoLoaderService.Reset();
			base.OnDestroy();
		}
	}
}
