/*
 * Runs the active event inside a hidden-object scene. Init records the scene controller. Only if
 * an event is running for this scene's chapter does it subscribe to found-item notifications, load
 * the four item sprites and the event icon, and then assign rewards. Rewards are rolled up front:
 * scene items are picked at random, and each is tied to a weighted-random event item type. When
 * the player finds one of those items, a pickup effect flies to the event chest, and RewardData
 * reports how many items of each type were collected.
 */
using System.Collections.Generic;
using PearlsPeril.Backend;
using PearlsPeril.Config;
using PearlsPeril.HOScene;
using PearlsPeril.Logging;
using PearlsPeril.Shared;
using UnityEngine;
using System.Linq;
using Alsanor.MinMVC;
using Alsanor.UnityFramework;
using Alsanor.Services.ErrorAnalytics;

namespace PearlsPeril.Events
{
    public class EventController : ContextBehaviour
    {
        [Inject]
        public EventService eventService;

        [Inject]
        public ISceneManager sceneManager;

        [SerializeField]
        HOEffectsPrefabs effectsPrefabs;

        EventConfigEntry activeEvent;
        RandomWeightPicker randomPicker;
        HOSceneController hoController;
        Dictionary<string, Sprite> itemSprites;
        Dictionary<string, EventConfigItem> itemsWithRewards;
        /// <summary>
        /// Keyed by scene item name, so each scene item gives a reward at most once per round;
        /// ResetEvent clears it.
        /// </summary>
        readonly Dictionary<string, EventConfigItem> foundEventItems = new Dictionary<string, EventConfigItem>();

        void Awake()
        {
            Context.Inject(this);
        }

        /// <summary>
        /// Counts found items per event type, e.g. two finds of type "item1" and one of "item3"
        /// give {item1: 2, item3: 1}. Returns null when no event applies to this scene.
        /// </summary>
        public HOSceneEventData RewardData
        {
            get
            {
                HOSceneEventData data = null;
                if (IsActive())
                {
                    Dictionary<string, int> itemResults = new Dictionary<string, int>();
                    foreach (var e in foundEventItems.Values)
                    {
                        if (!itemResults.ContainsKey(e.type))
                        {
                            itemResults[e.type] = 0;
                        }
                        ++itemResults[e.type];
                    }

                    data = new HOSceneEventData(activeEvent.id, itemResults);
                }
                return data;
            }
        }

        /// <summary>
        /// Reads hoController, so Init must run before RewardData or ResetEvent is used.
        /// </summary>
        bool IsActive()
        {
            return eventService.HasActiveEvent 
                && eventService.HasEventForChapter(
                    SceneService.GetChapterNumber(hoController.SceneId)
                );
        }

        /// <summary>
        /// When no event applies, an empty map keeps HandleItemFound from rewarding anything.
        /// </summary>
        public void ResetEvent()
        {
            foundEventItems.Clear();
            if(IsActive())
            {
				PrecalculateItems();
            }
            else
            {
                itemsWithRewards = new Dictionary<string, EventConfigItem>();
            }
        }

        public void Init(HOSceneController hoController)
        {
            this.hoController = hoController;
            if(IsActive())
            {
                activeEvent = eventService.ActiveEventConfig;
                hoController.foundItemSignal.AddListener(HandleItemFound);
				LoadBundle();
            }
        }

        void SetupEventIcon()
        {
            HOSceneUIView uiView = sceneManager.Get<HOSceneUIRoot>().uiView;
            Sprite sprite = eventService.ActiveEventBundle.GetSprite(EventBundle.MAIN_ICON_SMALL);
            uiView.eventsIcon.SetSprite(sprite);
        }

        /// <summary>
        /// Only scene items chosen in PrecalculateItems give rewards; all others are ignored.
        /// </summary>
        void HandleItemFound(AssetBundleHOItem item)
        {
            if(itemsWithRewards.ContainsKey(item.itemName))
            {
                AddReward(itemsWithRewards[item.itemName], item);
            }
        }

        /// <summary>
        /// A second find of the same scene item is reported as a warning and skipped. The chest
        /// position is converted from screen to world space with the scene camera so the pickup can
        /// fly there. The sprite is looked up by the event item's type, which must be one of item1
        /// to item4.
        /// </summary>
        void AddReward(EventConfigItem eventItem, AssetBundleHOItem item)
        {
            if (foundEventItems.ContainsKey(item.itemName))
            {
                Dictionary<string, object> trackingData = new Dictionary<string, object>();
                trackingData["item_name"] = item.itemName;
                trackingData["event_item"] = eventItem.type;
                Log.Warning("[Event] Trying to add reward twice", "Add reward was called twice for ho item.", trackingData);
                return;
            }

            foundEventItems[item.itemName] = eventItem;
            HOEventPickup itemGO = Object.Instantiate(effectsPrefabs.eventPickup).GetComponent<HOEventPickup>();

            HOSceneUIView uiView = sceneManager.Get<HOSceneUIRoot>().uiView;
            Vector3 chestScreenPos = uiView.EventsChestScreenPosition;
            chestScreenPos = hoController.sceneCamera.ScreenToWorldPoint(chestScreenPos);
            uiView.FlashEventChest();
            itemGO.Run(itemSprites[eventItem.type], item, chestScreenPos, hoController.sceneCamera);
        }

        /// <summary>
        /// Fills keys item1 to item4 from ev-item-icon-1.png to ev-item-icon-4.png; the item types
        /// in the event config must use these keys.
        /// </summary>
        void LoadBundle()
        {
            itemSprites = new Dictionary<string, Sprite>();
            for (int i = 1; i <= 4; i++)
            {
                string spriteName = string.Format(EventBundle.ITEM_ICON_PATTERN, i);
                itemSprites["item" + i] = eventService.ActiveEventBundle.GetSprite(spriteName);
            }

            SetupEventIcon();
            ResetEvent();
        }

        /// <summary>
        /// Makes max_rewards weighted draws over the items' probabilities. For example, max_rewards
        /// 3 with probabilities [50, 30, 20] makes three draws, and each successful draw ties a
        /// random scene item not yet chosen to the drawn event item. A draw returning -1 adds
        /// nothing, so fewer rewards may be placed.
        /// </summary>
        void PrecalculateItems()
        {
            itemsWithRewards = new Dictionary<string, EventConfigItem>();
            for (int i = 0; i < activeEvent.max_rewards; i++)
            {
                int[] rewardProbabilities = (from item in activeEvent.items select item.probability).ToArray();
                int index = RandomWeightPicker.RandomIndex(rewardProbabilities);
                if (index != -1)
                {
                    string[] itemsAlreadyTaken = itemsWithRewards.Keys.ToArray();
                    string foundItemName = hoController.FindRewardItems(itemsAlreadyTaken).RandomElementAt().itemName;
					itemsWithRewards.Add(foundItemName, activeEvent.items[index]);
                }
            }
        }
    }
}
