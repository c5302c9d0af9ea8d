/*
 * Drives the tooltip above the club building on the island. Setup picks the full or the locked
 * tooltip prefab depending on whether the feature is accessible. When it is accessible, the
 * tooltip follows notification and request updates, turns them into one icon, and a click on the
 * tooltip counts as a click on the building. When it is locked, the tooltip is hidden and a
 * building click may show a short description. spriteName is shared between UpdateTooltipIcon and
 * IsVisible.
 */
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using PearlsPeril.GameState;
using PearlsPeril.Shared;
using PearlsPeril.Shared.Iso;
using UnityEngine;
using UnityEngine.UI;
using PearlsPeril.Localization;
using Shared.Scripts.DataStructures;
using Alsanor.Core.ThreadSafe;
using Alsanor.MinMVC;
using Alsanor.UguiExtensions.SpriteLibrary;

namespace PearlsPeril.AdventureClubs.Iso {
    [RequireComponent(typeof(FeatureIsoButton))]
    public class AdventureClubsIsoTooltipConfig : FeatureIsoTooltipConfig {
        [Inject]
        public AdventureClubsService adventureClubsService;

        [Inject]
        public AdventureClubsRequestService adventureClubsRequestService;

        [Header("Feature Iso")]
        [SerializeField]
        private FeatureIsoTooltip featureIsoTooltip;

        [SerializeField]
        private FeatureIsoButton featureIsoButton;

        [Header("Tooltip Prefabs")]
        [SerializeField]
        private GameObject lockedTooltipPrefab;

        [Header("Tooltip SpriteLibrary")]
        [SerializeField]
        private NamedSpriteLibrary buildingNotficationSpriteLibrary;

        private GameObject tooltipContent;
        private FeatureIsoTooltipIcon featureIsoTooltipIcon;
        private string spriteName;
        /// <summary>
        /// Holds the signal subscriptions, released in OnDestroy.
        /// </summary>
        private readonly DisposableList subscribers = new DisposableList();

        public override void Setup ()
        {
            // Injection must come first, because every check below reads adventureClubsService.
            Context.Inject(this);

            // Accessible means unlocked, available and unlock tutorial seen. Otherwise the locked
            // prefab is used and no update handlers are added.
            if (IsAdventureClubsAccessible()) {
                SetupUpdateHandlers();
                featureIsoTooltip.SetupTooltip(TooltipPrefab);
            }
            else {
                featureIsoTooltip.SetupTooltip(lockedTooltipPrefab);
            }

            featureIsoTooltip.SetTooltipOffsetY(OffsetY);

            // Must be read before SetupClickHandlers, which takes the icon component from this
            // content.
            tooltipContent = featureIsoTooltip.GetCurrentContent();
            SetupClickHandlers();
        }

        private void SetupUpdateHandlers ()
        {
            subscribers.Add(adventureClubsRequestService.OnNotifcationsUpdated
                                                        .AddDisposableListener(UpdateTooltipIcon));

            // The payload of a request update is ignored. The icon is rebuilt from the current
            // notification list, and UpdateTooltipIcon reads the request count itself.
            subscribers.Add(adventureClubsRequestService.OnRequestsUpdated
                                                        .AddDisposableListener(_ => {
                                                            UpdateTooltipIcon(adventureClubsRequestService
                                                                                  .AdventureClubNotifications);
                                                        }));
        }

        private void SetupClickHandlers ()
        {
            if (IsAdventureClubsAccessible()) {
                featureIsoTooltipIcon = tooltipContent.GetComponent<FeatureIsoTooltipIcon>();
                featureIsoTooltipIcon.TooltipButton.onClick.AddListener(HandleTooltipClick);

                featureIsoTooltipIcon.Hovered.AddListener(HandleHoverStateChange);
                // Sets the first icon right away instead of waiting for the first update signal.
                UpdateTooltipIcon(adventureClubsRequestService.AdventureClubNotifications);
            }
            else {
                featureIsoTooltip.SetVisible(false);

                // Here the feature is either not unlocked or not available. When it is unlocked
                // and available but the tutorial is unseen, no click handler is added.
                if (!IsAdventureClubsUnlockTutorialAccessible()) {
                    featureIsoButton.onButtonClick.AddListener(HandleFeatureButtonClick);
                }
            }
        }

        private void OnDestroy ()
        {
            subscribers.Dispose();
        }

        /// <summary>
        /// Chooses one icon by fixed priority: new challenge, final reward, progression reward,
        /// task completed, pending club requests, unread chat, then "unlocked" when the player has
        /// no club, otherwise empty. For example, [UNREAD_CHAT_MESSAGE, TASK_COMPLETED] gives
        /// "task_completed". Unread chat with two pending requests gives "inbox_notification".
        /// </summary>
        private void UpdateTooltipIcon (List<AdventureClubNotification> adventureClubNotifications)
        {
            List<AdventureClubNotificationType> adventureClubNotificationTypes =
                adventureClubNotifications.Select(notification => notification.notificationType).ToList();

            // Reset first, so when no case matches the name stays empty. That hides the content
            // and makes IsVisible false.
            spriteName = string.Empty;

            if (adventureClubNotificationTypes.Contains(AdventureClubNotificationType.NEW_CHALLENGE)) {
                spriteName = "new_challenge";
            }
            else if (adventureClubNotificationTypes.Contains(AdventureClubNotificationType.REWARD_AVAILABLE)) {
                spriteName = "final_reward_available";
            }
            else if (adventureClubNotificationTypes
                        .Contains(AdventureClubNotificationType.PROGRESSION_REWARD_AVAILABLE)) {
                spriteName = "progression_reward_available";
            }
            else if (adventureClubNotificationTypes.Contains(AdventureClubNotificationType.TASK_COMPLETED)) {
                spriteName = "task_completed";
            }
            else if (adventureClubsRequestService.AdventureClubRequests.Count > 0) {
                spriteName = "inbox_notification";
            }
            else if (adventureClubNotificationTypes.Contains(AdventureClubNotificationType.UNREAD_CHAT_MESSAGE)) {
                spriteName = "unread_chat_messages";
            }
            else if (!adventureClubsService.HasClub) {
                spriteName = "unlocked";
            }

            // Unity objects may only be touched on the main thread. The lambda reads the
            // spriteName field when it runs, so it uses the latest value.
            Scheduler.ExecuteOnMainThread(() => {
                // Unity's bool conversion is false once the content object has been destroyed, and
                // the update is then skipped.
                if (!tooltipContent) return;

                if (spriteName.IsNullOrEmpty()) {
                    tooltipContent.SetActive(false);
                    return;
                }

                tooltipContent.SetActive(true);
                featureIsoTooltipIcon.SetIcon(buildingNotficationSpriteLibrary.FindSprite(spriteName));
                featureIsoTooltipIcon.StartBounceAnimation();
            });
        }

        // Hovering Feature Tooltip
        private void HandleHoverStateChange (bool hover)
        {
            featureIsoButton.ToggleOutline(hover);
        }

        private void HandleTooltipClick ()
        {
            // Re-dispatches the building's click signal, so clicking the tooltip behaves like
            // clicking the building.
            featureIsoButton.onButtonClick.Dispatch();
        }

        // AdventureClubs: Not unlocked
        private void HandleFeatureButtonClick ()
        {
            // This handler is added only in the locked branch, where the current content comes
            // from the locked prefab.
            tooltipContent.GetComponent<AdventureClubsIsoTooltipLockedContent>()
                .ShowDescription(featureIsoTooltip);
        }

        private bool IsAdventureClubsAccessible ()
        {
            return adventureClubsService.IsFeatureUnlocked &&
                adventureClubsService.IsFeatureAvailable &&
                adventureClubsService.HasSeenUnlockTutorial;
        }

        private bool IsAdventureClubsUnlockTutorialAccessible ()
        {
            return adventureClubsService.IsFeatureUnlocked &&
                adventureClubsService.IsFeatureAvailable &&
                !adventureClubsService.HasSeenUnlockTutorial;
        }

        /// <summary>
        /// True only when the feature is accessible and an icon has been chosen.
        /// </summary>
        public override bool IsVisible => IsAdventureClubsAccessible() && !spriteName.IsNullOrEmpty();
    }
}
