/*
 * Runs one adventure scene: SetupWithScene wires the camera, collider, optional zoom and skip
 * signal to a scene model, after which taps and dragged complete items are resolved against the
 * model's triggerable objects at a world point. Tapping picks up parts, opens mini scenes or, with
 * ObjectIdToClick set, triggers only the named object; dropping a finished complete item on the
 * object requiring it triggers that object. Triggering records found parts and used items in two
 * lists that GetFindableCompleteItems reads to publish at most three items. Blockers fade out
 * together with every object that references them as a blocker, and opening or closing mini scenes
 * also locks or releases zoom.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using PearlsPeril.Shared;
using UnityEngine;
using Alsanor.Signals;

namespace PearlsPeril.AdvScene
{
    public class AdvSceneController : AGameSceneController
    {
        public readonly PPSignal sceneTappedSignal = new PPSignal();
        /// <summary>
        /// The flag is true when the scene is skipped through TriggerFinal and false when a final
        /// object is triggered.
        /// </summary>
        public readonly PPSignal<bool> sceneCompleteSignal = new PPSignal<bool>();
        public readonly PPSignal objectTriggeredSignal = new PPSignal();
        [Alsanor.MinMVC.Inject] public ISceneService sceneService;

        /// <summary>
        /// Raised with the findable items and the found parts on setup and after every successful
        /// trigger.
        /// </summary>
        public event Action<List<AssetBundleAdvSceneCompleteItem>, List<AssetBundleAdvObject>> OnFindableItemsChanged = (a, b) =>
        {
        };
        public event Action<AssetBundleAdvObject, Camera> OnPartPickup = (a, b) =>
        {
        };

        public event Action<AssetBundleAdvSceneCompleteItem> OnCompleteItemDragFailed = (a) =>
        {
        };

        /// <summary>
        /// Parts picked up so far; complete items test themselves against this list.
        /// </summary>
        private readonly List<AssetBundleAdvObject> foundParts = new List<AssetBundleAdvObject>();
        /// <summary>
        /// Requirements of triggered objects; an item that is both complete and listed here drops
        /// out of the findable list.
        /// </summary>
        private readonly List<AssetBundleAdvSceneCompleteItem> usedCompleteItems = new List<AssetBundleAdvSceneCompleteItem>();

        public string ObjectIdToClick
        {
            get { return objectIdToClick; }
            // The subscription changes only on empty/non-empty transitions, so repeated non-empty
            // values never remove or add HideMiniScenes twice; while an id is set, hiding the
            // zoomed area leaves mini scenes open, and once the id is cleared it closes them.
            set
            {
                if (objectIdToClick.IsNullOrEmpty() && !value.IsNullOrEmpty())
                {
                    UiController.OnHideZoomedArea -= HideMiniScenes;
                }
                else if (!objectIdToClick.IsNullOrEmpty() && value.IsNullOrEmpty())
                {
                    UiController.OnHideZoomedArea += HideMiniScenes;
                }

                objectIdToClick = value;
            }
        }

        public bool IsDragInteractionDisabled { private get; set; }

        private AdvMiniSceneController MiniSceneController
        {
            get
            {
                // Unity's object null check also refetches the component if it was destroyed.
                if (!miniSceneController)
                {
                    miniSceneController = GetComponent<AdvMiniSceneController>();
                }

                return miniSceneController;
            }
        }

        public AdvSceneHintController HintController
        {
            get
            {
                if (!hintController)
                {
                    hintController = GetComponent<AdvSceneHintController>();
                }

                return hintController;
            }
        }

        private AdvSceneUIRoot UiController => sceneManager.Get<AdvSceneUIRoot>();

        private string objectIdToClick;

        private AdvMiniSceneController miniSceneController;
        private AdvSceneHintController hintController;

        private AdvSceneHelper model;

        private AssetBundleAdvObject miniSceneForThisObject;
        private Coroutine openMiniSceneForThisObjectCoroutine;

        public void SetupWithScene(string sceneId, AdvSceneHelper model)
        {
            this.sceneId = sceneId;
            this.model = model;

            sceneCamera = CreateCamera(model.scene.width, model.scene.height, gameObject.layer, "HO_SCENE_CAMERA");
            colliderPlane = CreateCollider(gameObject, model.scene.width, model.scene.height);

            // Zoom is built only on devices that are not large, so zoomBehaviour can be null and
            // every use of it is guarded.
            var islargetDevice = PPAdapters.Device.IsLargeDevice();
            if (!islargetDevice)
            {
                zoomBehaviour = SetupZoom(gameObject, sceneCamera, colliderPlane);
            }

            foreach (var advObject in model.scene.objects)
            {
                var hitCollider = advObject.hitCollider;
                if (hitCollider != null)
                {
                    hitCollider.enabled = false;
                }

                // Clearing a part's requirement lets a tap pick it up, since taps only trigger
                // objects with no requirement and no blocker.
                if (advObject.type == AdvObjectType.part)
                {
                    advObject.requirement = null;
                }
            }

            // Skipping completes the scene through TriggerFinal.
            sceneManager.Get<AdvSceneGameRoot>().doSkipSceneSignal.AddListener(TriggerFinal);
            // Publishes the starting findable items before any tap happens.
            OnFindableItemsChanged(GetFindableCompleteItems(), foundParts);

            if (DebugScenesView.ShowHitAreas)
            {
                CreateGizmos();
            }

            if (DebugScenesView.ShowActiveArea)
            {
                CreateActiveAreaOutline(gameObject.transform);
            }
        }

        public List<AssetBundleAdvObject> GetObjects()
        {
            return model.scene.objects;
        }

        public List<AssetBundleAdvSceneCompleteItem> GetCompleteItems()
        {
            return model.scene.completeItems;
        }

        private void CreateGizmos()
        {
            foreach (var advObject in model.scene.objects)
            {
                if (advObject.hitCollider != null)
                {
                    CreateLineRendererForPoints(advObject.hitCollider.transform, advObject.hitCollider.points, Color.white);
                }
            }
        }

        public override Camera CameraForRaycasts()
        {
            // Raycasts and screen-to-world conversions use the mini scene camera while a mini
            // scene is open.
            if (MiniSceneController.activeMiniScene != null)
            {
                return MiniSceneController.miniSceneCamera;
            }

            return sceneCamera;
        }

        private void UpdateFindableItems()
        {
            var items = GetFindableCompleteItems();
            OnFindableItemsChanged(items, foundParts);

            if (MiniSceneController.activeMiniScene != null)
            {
                var activeMiniScene = MiniSceneController.activeMiniScene;
                // Once nothing in the open mini scene is still needed, it is closed and the object
                // that opened it is deactivated.
                var canBeClosed = !MiniSceneController.IsMiniSceneStillNeeded(activeMiniScene);

                if (canBeClosed)
                {
                    activeMiniScene.interactiveReference.gameObject.SetActive(false);
                    HideMiniScenes();
                }
            }
        }

        protected override void OnSceneTapped(float x, float y)
        {
            sceneTappedSignal.Dispatch();

            // x and y are world coordinates here, as the drag handlers pass world points to the
            // same model query along with the active mini scene.
            var advObjects = model.TriggerableObjectsAt(x, y, MiniSceneController.activeMiniScene);
            AssetBundleAdvObject firstObject = null;

            var triggerStartedHint = false;

            var findableCompleteItems = GetFindableCompleteItems();
            for (int i = 0, scount = advObjects.Count; i < scount; i++)
            {
                var advObject = advObjects[i];

                // With ObjectIdToClick set, only the object with that item name can trigger; any
                // other free object is ignored.
                var isTriggerable = advObject.requirement == null && advObject.blockerReference == null;
                var shouldTriggerID = !ObjectIdToClick.IsNullOrEmpty();
                if (shouldTriggerID)
                {
                    isTriggerable = isTriggerable && advObject.itemName == ObjectIdToClick;
                }

                // Once the first adventure scene has been completed, the first object with a
                // requirement shows its hint; objects before it hide the hint, and after a hint
                // starts the rest leave it alone.
                if (!triggerStartedHint)
                {
                    var hasPlayedFirstAdvScene = sceneService.HasCompletedFirstAdvScene;
                    if (hasPlayedFirstAdvScene && advObject.requirement != null)
                    {
                        triggerStartedHint = true;
                        HintController.ShowHintDialogue(advObject);
                    }
                    else
                    {
                        HintController.HideHintDialogue();
                    }
                }

                // Parts belonging to items outside the findable list are skipped, but only after
                // the hint check has already run for them.
                if (advObject.type == AdvObjectType.part && !findableCompleteItems.Contains(model.GetCompleteItemForPart(advObject)))
                {
                    continue; // discard hidden parts
                }

                if (isTriggerable)
                {
                    firstObject = advObject;
                    break;
                }
            }

            // Covers an empty hit list as well as one where no object started a hint.
            if (!triggerStartedHint)
            {
                HintController.HideHintDialogue();
            }

            if (firstObject != null)
            {
                TriggerAdvObject(firstObject);
                UpdateFindableItems();
            }
            else if (MiniSceneController.activeMiniScene != null)
            {
                var camera = MiniSceneController.miniSceneCamera;
                var rawTapPos = new Vector2(x, y);

                // With nothing triggered, a tap at the exact origin or at a point outside the mini
                // scene camera's viewport closes the mini scene, unless a specific object must be
                // clicked.
                if (rawTapPos == Vector2.zero || !camera.pixelRect.Contains(camera.WorldToScreenPoint(rawTapPos)))
                {
                    if (ObjectIdToClick.IsNullOrEmpty())
                    {
                        HideMiniScenes();
                    }
                }
            }
        }

        public void HandleCompleteItemWasDragged(AssetBundleAdvSceneCompleteItem completeItem, Vector2 screenPosition)
        {
            if (IsDragInteractionDisabled)
            {
                return;
            }

            var worldPos = CameraForRaycasts().ScreenToWorldPoint(new Vector3(screenPosition.x, screenPosition.y, 0));
            var advObjects = model.TriggerableObjectsAt(worldPos.x, worldPos.y, MiniSceneController.activeMiniScene);
            var firstObject = advObjects.FirstOrDefault();

            // Each drag update clears the pending target first, so moving off the object makes a
            // waiting open routine skip ShowMiniScene.
            miniSceneForThisObject = null;

            if (firstObject != null && firstObject.type == AdvObjectType.interactive)
            {
                // Finds the object that needs the dragged item; its mini scene opens only when the
                // hovered object is that mini scene's interactive reference and no mini scene is
                // open yet, which is what crrShownMiniScene being true means.
                var advObjectForCompleteItem = model.scene.objects.First(advObject => advObject.requirement == completeItem);
                if (advObjectForCompleteItem != null)
                {
                    var miniScene = model.MiniSceneForObject(advObjectForCompleteItem);
                    var crrShownMiniScene = MiniSceneController.activeMiniScene == null;
                    if (crrShownMiniScene && miniScene != null && miniScene.interactiveReference == firstObject)
                    {
                        miniSceneForThisObject = miniScene;
                        //Show mini scene
                        if (openMiniSceneForThisObjectCoroutine == null)
                        {
                            // Only one open routine runs at a time; later hovers just refresh
                            // miniSceneForThisObject, which the running routine checks.
                            openMiniSceneForThisObjectCoroutine = StartCoroutine(OpenMiniSceneForThisObjectRoutine(miniScene));
                        }
                    }
                }
            }
        }

        public void HandleCompleteItemDragEnd(AssetBundleAdvSceneCompleteItem completeItem, Vector2 screenPosition)
        {
            if (IsDragInteractionDisabled)
            {
                OnCompleteItemDragFailed(completeItem);
                return;
            }

            var worldPos = CameraForRaycasts().ScreenToWorldPoint(new Vector3(screenPosition.x, screenPosition.y, 0));
            var advObjects = model.TriggerableObjectsAt(worldPos.x, worldPos.y, MiniSceneController.activeMiniScene);

            AssetBundleAdvObject firstObject = null;
            for (int i = 0, scount = advObjects.Count; i < scount; i++)
            {
                var advObject = advObjects[i];
                // The drop target must require exactly this item and all its parts must be found;
                // the first such object under the point wins.
                if (advObject.requirement == completeItem && HasCompleteItem(advObject.requirement))
                {
                    firstObject = advObject;
                    break;
                }
            }

            if (firstObject != null)
            {
                TriggerAdvObject(firstObject);
                UpdateFindableItems();
            }
            else
            {
                // Any drop that hits no such object, like any drop while drag interaction is
                // disabled, raises OnCompleteItemDragFailed.
                OnCompleteItemDragFailed(completeItem);
            }
        }

        private IEnumerator OpenMiniSceneForThisObjectRoutine(AssetBundleAdvObject sceneForThisObject)
        {
            HintController.TrySpawnHintForMiniScene(miniSceneForThisObject, true);

            // After one second of hovering the mini scene opens only if the latest drag update
            // still pointed at it; clearing the handle afterwards lets a later hover start a new
            // routine.
            yield return new WaitForSeconds(1f);

            if (miniSceneForThisObject == sceneForThisObject)
            {
                ShowMiniScene(miniSceneForThisObject);
            }

            openMiniSceneForThisObjectCoroutine = null;
        }

        public void HideMiniScenes()
        {
            MiniSceneController.HideMiniScenes();
            // Closing zooms out and unlocks zoom, the reverse of ShowMiniScene locking it.
            if (zoomBehaviour != null)
            {
                zoomBehaviour.ZoomOut();
                zoomBehaviour.isLocked = false;
            }
        }

        private void ShowMiniScene(AssetBundleAdvObject scene)
        {
            MiniSceneController.ShowMiniScene(scene);

            if (zoomBehaviour != null)
            {
                zoomBehaviour.isLocked = true;
            }
        }

        private void TriggerAdvObject(AssetBundleAdvObject advObject)
        {
            if (advObject.requirement != null)
            {
                // Recording the requirement removes the item from the findable list, since only
                // complete items can be dropped onto an object.
                usedCompleteItems.Add(advObject.requirement);
            }

            switch (advObject.type)
            {
                case AdvObjectType.part:
                    TriggerPartPickup(advObject);
                    break;
                case AdvObjectType.interactive:
                    TriggerInteractive(advObject);
                    break;
                case AdvObjectType.blocker:
                    TriggerRemovable(advObject, MiniSceneController, model);
                    break;
                case AdvObjectType.final:
                    // A triggered final object completes the scene with false; the skip path
                    // passes true.
                    sceneCompleteSignal.Dispatch(false);
                    break;
            }

            // Dispatched for every triggered object, including types the switch does not handle.
            objectTriggeredSignal.Dispatch();
        }

        private void TriggerPartPickup(AssetBundleAdvObject part)
        {
            audioController.PlaySFX("ho_click_chain12.mp3", false, 1f, 1f);

            foundParts.Add(part);
            OnPartPickup(part, CameraForRaycasts());

            part.gameObject.SetActive(false);
            // The part's hide item, when the model has one, is deactivated together with the part.
            var item = model.GetHideItemForPart(part);
            if (item != null)
            {
                item.gameObject.SetActive(false);
            }
        }

        private void TriggerInteractive(AssetBundleAdvObject interactiveObject)
        {
            // When the mini scene is still needed, any open mini scene is closed before this one
            // opens.
            var miniScene = model.miniScenes.Find(miniScene => (miniScene.interactiveReference == interactiveObject));
            var shouldShow = MiniSceneController.IsMiniSceneStillNeeded(miniScene);
            if (shouldShow)
            {
                HideMiniScenes();
                ShowMiniScene(miniScene);
            }
        }

        public static void TriggerRemovable(AssetBundleAdvObject advObject, AdvMiniSceneController miniSceneController, AdvSceneHelper model)
        {
            // An object already deactivated has been removed, which also stops the recursion below
            // for objects reached more than once.
            if (!advObject.gameObject.activeSelf)
            {
                return;
            }

            // The hit collider is destroyed at once, even though the object may keep fading for
            // another second.
            Destroy(advObject.hitCollider);

            // An object under an inactive parent cannot show a fade, so it is simply deactivated.
            if (!advObject.gameObject.activeInHierarchy)
            {
                advObject.gameObject.SetActive(false);
            }
            else
            {
                //In ordered to play the hide animation we need the object active but outside the mini scene
                //Once it ends we deactivate it completely
                if (miniSceneController.activeMiniScene != null)
                {
                    advObject.gameObject.SetActive(false);
                    // With a mini scene open, the object stays active only while that mini scene
                    // is still needed; otherwise it stays inactive and no fade runs.
                    advObject.gameObject.SetActive(miniSceneController.IsMiniSceneStillNeeded(miniSceneController.activeMiniScene));
                }

                if (advObject.gameObject.activeSelf)
                {
                    var spritesRenderer = advObject.gameObject.GetComponentsInChildren<SpriteRenderer>();
                    foreach (var spriteRenderer in spritesRenderer)
                    {
                        void OnFadeOutComplete()
                        {
                            advObject.gameObject.SetActive(false);
                        }

                        // Each sprite fades to zero over one second and each completion
                        // deactivates the whole object, so the first fade to finish hides it.
                        spriteRenderer.DOFade(0, 1).OnComplete(OnFadeOutComplete);
                    }
                }
            }

            foreach (var sceneObject in model.scene.objects)
            {
                // Only blockers cascade: every scene object whose blockerReference is this blocker
                // is removed the same way, recursively.
                if (advObject.type == AdvObjectType.blocker && sceneObject.blockerReference == advObject)
                {
                    TriggerRemovable(sceneObject, miniSceneController, model);
                }
            }
        }

        private void TriggerFinal()
        {
            sceneCompleteSignal.Dispatch(true);
        }

        public bool HasCompleteItem(AssetBundleAdvSceneCompleteItem completeItem)
        {
            // Completeness is decided by the item itself against the parts found so far.
            return completeItem.IsComplete(foundParts);
        }

        public List<AssetBundleAdvSceneCompleteItem> GetFindableCompleteItems()
        {
            var list = new List<AssetBundleAdvSceneCompleteItem>();
            // Items are taken in scene order and capped at three, and an item is dropped only when
            // it is both complete and used; for items A to E with A complete and used, the result
            // is B, C, D.
            foreach (var completeItem in model.scene.completeItems)
            {
                if (list.Count >= 3)
                {
                    break;
                }

                if (HasCompleteItem(completeItem) && usedCompleteItems.Contains(completeItem))
                {
                    continue;
                }

                list.Add(completeItem);
            }

            return list;
        }
    }
}
