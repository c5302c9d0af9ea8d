/*
 * Chooses and shows hints in an adventure scene, both when the hint button is pressed and after
 * the player has been idle. The hint target is the first triggerable object in the active
 * mini-scene that has an anchor. When nothing is triggerable and no mini-scene is open, the target
 * is the button of a mini-scene that still holds triggerable objects. Failing both, it signals the
 * UI to show a close-mini-scene hint. Triggerability combines the helper's visibility and blocker
 * tests with the object's requirement and blocker reference, temporarily activating a mini-scene
 * to test objects inside it. Init has to run before tracking starts, since it supplies the helper,
 * the idle limit and the sibling controllers.
 */
using System.Collections;
using System.Collections.Generic;
using PearlsPeril.Config;
using PearlsPeril.GameScenes;
using PearlsPeril.HOScene;
using PearlsPeril.Shared;
using UnityEngine;
using Alsanor.Core.Utilities;
using Alsanor.MinMVC;
using Alsanor.Signals;

namespace PearlsPeril.AdvScene
{
    public class AdvSceneHintController : AGameSceneHintController
    {
        [Inject]
        public ISceneService sceneService;

        /// <summary>
        /// Dispatched when no hint target can be found.
        /// </summary>
        public readonly PPSignal showCloseMiniSceneHintSignal = new PPSignal();
        /// <summary>
        /// Carries localized dialogue text, or null to hide the dialogue.
        /// </summary>
        public readonly PPSignal<string> updateHintDialogueSignal = new PPSignal<string>();
        
        /// <summary>
        /// A single wait instance, reused before each mini-scene hint.
        /// </summary>
        private readonly YieldInstruction waitForSlotOpening = new WaitForSeconds(0.5f);

        public GameSceneLocalization Localization { get; private set; }

        public override HOSceneType GameType
        {
            get { return HOSceneType.Adventure; }
        }

        private AdvSceneHelper model;
        private AdvSceneController sceneController;
        private AdvMiniSceneController miniSceneController;

        /// <summary>
        /// Set true only in StartTracking; while false, the idle timer does not advance.
        /// </summary>
        private bool trackInactivity;
        /// <summary>
        /// Reset to 0 by every hint shown and every part pickup.
        /// </summary>
        private float automatedHintInactivityTimer;
        private float automatedHintMaxInactivityTime;

        private AssetBundleAdvObject hintItem;

        /// <summary>
        /// Strictly greater: with a limit of 30 seconds, the player counts as idle once the timer
        /// passes 30.
        /// </summary>
        private bool IsPlayerInactive { get { return automatedHintInactivityTimer > automatedHintMaxInactivityTime; } }

        public void Init(AdvSceneHelper sceneModel, GameSceneLocalization localization)
        {
            // The idle limit is the automated-hint cooldown for adventure scenes.
            automatedHintMaxInactivityTime = hintsService.GetCooldown(HOSceneType.Adventure, HintType.Automated);
            model = sceneModel;
            Localization = localization;
            // Both controllers are sibling components on the same GameObject.
            sceneController = GetComponent<AdvSceneController>();
            miniSceneController = GetComponent<AdvMiniSceneController>();
        }

        public void StartTracking()
        {
            // Until the first adventure scene is completed, neither the idle hints nor the opening
            // mini-scene hints run.
            if(sceneService.HasCompletedFirstAdvScene)
            {
                trackInactivity = true;
                StartCoroutine(ShowAccessibleMiniScenesRoutine());
            }
        }

        private IEnumerator ShowAccessibleMiniScenesRoutine()
        {
            foreach (var miniScene in model.miniScenes)
            {
                // Hints are staggered; with three mini-scenes they appear after 0.5, 1.0 and 1.5
                // seconds.
                yield return waitForSlotOpening;
                // With the content check off, every mini-scene whose button is triggerable gets a
                // hint.
                TrySpawnHintForMiniScene(miniScene, false);
            }
        }

        private bool IsObjectTriggerable(AssetBundleAdvObject advObject, AssetBundleAdvObject miniScene, bool setMiniSceneActiveToTest = false)
        {
            if (advObject.hitCollider == null)
            {
                return false;
            }

            if (setMiniSceneActiveToTest && miniScene != null)
            {
                // The helper's tests require activeInHierarchy, so an inactive mini-scene is
                // switched on for the test and off again afterwards.
                miniScene.gameObject.SetActive(true);
            }

            Vector3 position = advObject.hitCollider.transform.position;
            bool isObjectVisible = model.IsTriggerableObjectAt(advObject, position.x, position.y, miniScene);
            // An object with a requirement counts only once the scene controller holds that
            // complete item.
            bool hasTriggerRequirement = advObject.requirement == null || sceneController.HasCompleteItem(advObject.requirement);
            bool hasNoBlockerReference = advObject.blockerReference == null;

            if (setMiniSceneActiveToTest && miniScene != null)
            {
                miniScene.gameObject.SetActive(false);
            }

            return isObjectVisible && hasTriggerRequirement && hasNoBlockerReference;
        }

        private List<AssetBundleAdvObject> TriggerableItemsInScene(AssetBundleAdvObject miniScene, bool setMiniSceneActiveToTest = false)
        {
            // This activation covers the IsObjectTriggerable calls below, which pass no activation
            // flag.
            if (setMiniSceneActiveToTest && miniScene != null)
            {
                miniScene.gameObject.SetActive(true);
            }

            var completeItems = sceneController.GetFindableCompleteItems();

            var triggerableItems = new List<AssetBundleAdvObject>();
            foreach (var advObject in model.scene.objects)
            {
                // Interactive objects are never returned here; the mini-scene filter happens
                // inside IsObjectTriggerable through the helper.
                if (advObject.type == AdvObjectType.interactive || !IsObjectTriggerable(advObject, miniScene))
                {
                    continue;
                }

                if (advObject.type == AdvObjectType.part)
                {
                    // A part counts only while its complete item is findable;
                    // GetCompleteItemForPart throws if the part has no complete item.
                    if (completeItems.Contains(model.GetCompleteItemForPart(advObject)))
                    {
                        triggerableItems.Add(advObject);
                    }
                }
                else
                {
                    triggerableItems.Add(advObject);
                }
            }

            if (setMiniSceneActiveToTest && miniScene != null)
            {
                miniScene.gameObject.SetActive(false);
            }

            return triggerableItems;
        }

        private AssetBundleAdvObject TryGetTriggerableItem()
        {            
            // activeMiniScene is passed as is; a null value means objects outside every
            // mini-scene.
            var triggerableItemsArray = TriggerableItemsInScene(miniSceneController.activeMiniScene, false);

            foreach (var advObject in triggerableItemsArray)
            {
                var anchor = GetHintAnchorTransform(advObject);

                // The Transform's implicit bool is false for null, so only objects with an anchor
                // are chosen.
                if (anchor)
                {
                    return advObject;
                }
            }
            
            // The mini-scene fallback applies only when nothing here is triggerable and no
            // mini-scene is open.
            if (triggerableItemsArray.IsNullOrEmptyCollection() && !miniSceneController.HasActiveMiniScene)
            {
                foreach (var miniScene in model.miniScenes)
                {
                    if (IsMiniSceneNeeded(miniScene))
                    {
                        // The hint goes to the mini-scene's button object, so the player is led to
                        // open it.
                        return miniScene.interactiveReference;
                    }
                }
            }

            return null;
        }

        public override void ShowHint()
        {
            ShowHint(HOHintEffect.Circle);
        }

        private void ShowHint(HOHintEffect hintEffect)
        {
            // Any hint, manual or automatic, restarts the idle period.
            automatedHintInactivityTimer = 0.0f;
            AssetBundleAdvObject advObject = TryGetTriggerableItem();
            if (advObject != null)
            {
                SpawnHintEffect(advObject, hintEffect);
            }
            else
            {
                showCloseMiniSceneHintSignal.Dispatch();
            }
        }

        private void SpawnHintEffect(AssetBundleAdvObject target, HOHintEffect hintEffect)
        {
            var anchor = GetHintAnchorTransform(target);
            SpawnHintEffectAtTransform(anchor, hintEffect);
        }

        public bool TrySpawnHintForMiniScene(AssetBundleAdvObject miniScene, bool checkIfItContainsTriggerableObjects = true)
        {
            bool spawnHint = IsMiniSceneNeeded(miniScene, checkIfItContainsTriggerableObjects);
            if (!spawnHint)
            {
                return false;
            }

            SpawnHintEffect(miniScene.interactiveReference, HOHintEffect.Circle);
            return true;
        }

        private bool IsMiniSceneNeeded(AssetBundleAdvObject miniScene, bool checkIfItContainsTriggerableObjects = true)
        {
            var miniSceneButton = miniScene.interactiveReference;

            // The button is tested with a null mini-scene, so it must lie outside every mini-scene
            // to count.
            return IsObjectTriggerable(miniSceneButton, null) &&
                   (!checkIfItContainsTriggerableObjects || !TriggerableItemsInScene(miniScene, true).IsNullOrEmptyCollection());
        }
        
        void Update()
        {
            // The timers advance every frame by the frame's duration.
            UpdateHintTimers(Time.deltaTime);
        }

        public override void UpdateHintTimers(float deltaTime)
        {
            base.UpdateHintTimers(deltaTime);

            if (!trackInactivity)
            {
                return;
            }

            automatedHintInactivityTimer += deltaTime;
            // Because ShowHint resets the timer, with a 30-second limit sparkles appear at just
            // over 30 seconds and then again only after another full idle period.
            if (IsPlayerInactive && sceneService.HasCompletedFirstAdvScene)
            {
                ShowHint(HOHintEffect.Sparkles);
            }
        }

        /// <summary>
        /// The parameters are ignored; they match the OnPartPickup event this method subscribes to.
        /// </summary>
        public void ResetInactivity(AssetBundleAdvObject part, Camera cameraToUse)
        {
            automatedHintInactivityTimer = 0.0f;
        }

        public void ShowHintDialogue(AssetBundleAdvObject item)
        {
            updateHintDialogueSignal.Dispatch(LocalizationTextForitem(item));
        }

        public void HideHintDialogue()
        {
            updateHintDialogueSignal.Dispatch(null);
        }

        private string LocalizationTextForitem(AssetBundleAdvObject item)
        {
            string key;
            switch (item.type)
            {
                case AdvObjectType.blocker:
                    // Blocker objects whose name starts with "_" use the switcher table, so
                    // blocker item "door" named "_door" gives "switcher.door.missingRequirement".
                    string typeInLocalizationTable = item.name.StartsWith("_") ? "switcher" : "blocker";
                    key = $"{typeInLocalizationTable}.{item.itemName}.missingRequirement";
                    break;
                case AdvObjectType.part:
                    key = $"part.{item.itemName}.notRequested";
                    break;
                case AdvObjectType.final:
                    key = $"final.{item.itemName}.missingRequirement";
                    break;
                default:
                    // Other types pass this literal text to Localize as the key.
                    key = $"no key for type {item.type}";
                    break;
            }
            return Localization.items.Localize(key);
        }

        public static Transform GetHintAnchorTransform(AssetBundleAdvObject advObject)
        {
            if (advObject == null)
            {
                return null;
            }

            foreach (Transform item in advObject.transform)
            {
                // Iterating a Transform visits only its direct children, and the first one whose
                // name starts with hint_anchor wins.
                if (item.name.StartsWithIgnoreCase("hint_anchor"))
                {
                    return item;
                }
            }

            // Without an anchor child, the hint uses the collider's transform, or null when there
            // is no collider.
            return advObject.hitCollider ? advObject.hitCollider.transform : null;
        }
    }
}
