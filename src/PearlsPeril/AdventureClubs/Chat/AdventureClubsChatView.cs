/*
 * A scrolling chat panel that shows the messages pushed by the chat service and lets the player
 * type and send. Start subscribes to the render signal and to unread-chat notifications, loads new
 * messages behind a preloader, and wires the input and buttons. OnDestroy removes those listeners
 * again. Every render walks the service's full sorted list. It creates one container per unseen
 * message id, or swaps the content prefab when a message's type has changed, and then initializes
 * every IChatEntry on the content. Pulling past the top loads older messages, which are inserted
 * at their sorted positions. New messages scroll to the end unless the player has scrolled away
 * from the bottom.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Shared.Audio;
using Shared.Scripts.DataStructures;
using Alsanor.Coroutines;
using Alsanor.MinMVC;
using Alsanor.UnityFramework;
using Alsanor.UguiExtensions;
using UnityEngine;
using UnityEngine.UI;
using PearlsPeril.AdventureClubs.Shared;
using PearlsPeril.AdventureClubs.Tutorial;
using PearlsPeril.Localization;
using PearlsPeril.Shared;

namespace PearlsPeril.AdventureClubs.Chat
{
    public class AdventureClubsChatView : ContextBehaviour
    {
        [SerializeField] AdventureClubsPreloader preloader;
        [SerializeField] GameObject messageContainerPrefab;
        [SerializeField] GameObject memberMessagePrefab;
        [SerializeField] GameObject myMessagePrefab;
        [SerializeField] GameObject systemMessagePrefab;
        [SerializeField] GameObject welcomeMessagePrefab;
        [SerializeField] AdventureClubsTutorialOverlay tutorialOverlayPrefab;
        [SerializeField] Transform content;
        [SerializeField] ScrollRect scrollRect;
        [SerializeField] SnappableScrollRect snappableScrollRect;
        [SerializeField] InputField inputField;
        [SerializeField] Button sendButton;
        [SerializeField] Button clearButton;
        [SerializeField] Button hintButton;
        /// <summary>
        /// Duration passed to ScrollToCenterOf when scrolling to the newest row.
        /// </summary>
        [SerializeField] float scrollTime;

        [Inject] public AdventureClubsChatService chatService;
        [Inject] public AdventureClubsRequestService requestService;
        [Inject] public IWooroutineRunner wooroutineRunner;
        [Inject] public ILocalizationService localizationService;
        [Inject] public TrackingService trackingService;
        [Inject] public AudioController audioController;
        [Inject] public ISceneManager sceneManager;
        
        /// <summary>
        /// Rows keyed by message id and kept across renders, so re-rendering the whole list only
        /// creates rows for ids not yet shown.
        /// </summary>
        IDictionary<int, ChatEntryContainer> entries = new Dictionary<int, ChatEntryContainer>();
        IDictionary<ChatMessageType, GameObject> messagePrefabs = new Dictionary<ChatMessageType, GameObject>();
        readonly DisposableList subscribers = new DisposableList();
        /// <summary>
        /// True whenever the normalized scroll position is above the bottom. It suppresses the
        /// automatic scroll to the end.
        /// </summary>
        bool blockScroll = false;
        bool isLoadingOldMessages;
        /// <summary>
        /// Latch that lets one pull at the top trigger a single load until velocity.y stops being
        /// negative.
        /// </summary>
        bool cannotTriggerLoading;
        /// <summary>
        /// Position of the message being rendered within the sorted list. Backward renders use it
        /// as the sibling index.
        /// </summary>
        int currentSiblingIndex;

        void Awake()
        {
            // Injection comes first because Start and later callbacks use the injected services.
            Context.Inject(this);
            InitMessagePrefabs();
        }

        void InitMessagePrefabs()
        {
            messagePrefabs[ChatMessageType.Member] = memberMessagePrefab;
            messagePrefabs[ChatMessageType.Own] = myMessagePrefab;
            messagePrefabs[ChatMessageType.System] = systemMessagePrefab;
            messagePrefabs[ChatMessageType.Welcome] = welcomeMessagePrefab;
        }

        void Start()
        {
            subscribers.Add(chatService.OnRenderMessages.AddDisposableListener(OnRenderMessages));
            subscribers.Add(requestService.OnNotifcationsUpdated.AddDisposableListener(OnNotification));
            scrollRect.onValueChanged.AddListener(OnScroll);

            StartCoroutine(InitMessages());
            InitInput();
            subscribers.Add(sendButton.onClick.AddDisposableListener(OnSend));
            subscribers.Add(clearButton.onClick.AddDisposableListener(OnClear));
            UnityEngine.Events.UnityAction hintAction = () => StartCoroutine(OnHint());
            subscribers.Add(hintButton.onClick.AddDisposableListener(hintAction));
            // Send starts disabled until the trimmed input is non-empty.
            ActivateSend(false);
        }

        IEnumerator OnHint()
        {
            var tutorialOverlayPanelTransform = (sceneManager.Get<AdventureClubsUIRoot>()).TutorialOverlayPanel;
            var tutorialOverlay = Instantiate(tutorialOverlayPrefab, tutorialOverlayPanelTransform, false);
            yield return tutorialOverlay.ShowChatHintTutorial();
            // The Unity object comparison is false for a destroyed overlay, so an overlay already
            // destroyed during the tutorial is skipped.
            if (tutorialOverlay != null)
            {
                tutorialOverlay.transform.SetParent(null, false);
                Destroy(tutorialOverlay.gameObject);
            }
        }

        void OnDestroy()
        {
            // These two were added with AddListener instead of through subscribers, so they are
            // removed by hand.
            inputField.onValueChanged.RemoveListener(OnInputChanged);
            scrollRect.onValueChanged.RemoveListener(OnScroll);
            subscribers.Dispose();
        }

        void InitInput()
        {
            inputField.onValidateInput = InputUtils.ValidateInput;
            inputField.onValueChanged.AddListener(OnInputChanged);
        }

        void OnInputChanged(string arg0)
        {
            // Text is trimmed first, so whitespace-only input keeps Send disabled.
            ActivateSend(GetMessage() != string.Empty);
        }

        void ActivateSend(bool isActive)
        {
            clearButton.gameObject.SetActive(isActive);
            sendButton.interactable = isActive;
        }

        void OnClear()
        {
            inputField.text = string.Empty;
        }

        IEnumerator InitMessages()
        {
            preloader.Show();
            yield return chatService.LoadNewMessages();
            preloader.Remove();
            trackingService.TrackUiUsage("ui_usage__families_open_chat");
        }

        void OnScroll(Vector2 vector)
        {
            var y = vector.y;

            // Normalized y is 1 at the top and 0 at the bottom, so any position above the bottom
            // blocks auto-scroll.
            blockScroll = y > 0f;

            // A load starts only at the top edge, with negative vertical velocity, once per latch,
            // and not while an earlier load is running.
            if (y >= 1f)
            {
                var velocity = scrollRect.velocity;

                if (velocity.y < 0f && !cannotTriggerLoading)
                {
                    cannotTriggerLoading = true;
                    if (!isLoadingOldMessages)
                    {
                        StartCoroutine(LoadOlderMessages());
                    }
                }
            }

            // The latch opens again as soon as velocity.y is no longer negative.
            if (cannotTriggerLoading)
            {
                if (scrollRect.velocity.y >= 0f)
                {
                    cannotTriggerLoading = false;
                }
            }
        }

        /// <summary>
        /// The flag prevents overlapping older-message requests while one is running.
        /// </summary>
        IEnumerator LoadOlderMessages()
        {
            isLoadingOldMessages = true;
            yield return chatService.LoadOldMessages();
            isLoadingOldMessages = false;
        }

        void OnNotification(IEnumerable<AdventureClubNotification> notifications)
        {
            var types = notifications.Select(notification => notification.notificationType);

            if (types.Contains(AdventureClubNotificationType.UNREAD_CHAT_MESSAGE))
            {
                // An unread-chat notification fetches new messages and plays the write cue.
                StartCoroutine(chatService.LoadNewMessages());
                audioController.PlaySFX("journal_cue_write.mp3");
            }
        }

        void OnRenderMessages(IList<IChatMessage> messages, bool forward)
        {
            // Reset on every render and advanced once per message, so the Nth message in the
            // sorted list targets sibling index N.
            currentSiblingIndex = 0;

            foreach (var message in messages)
            {
                // For a new id, the container is created before the coroutine's first yield. It is
                // therefore parented during this loop, while currentSiblingIndex still matches
                // this message.
                StartCoroutine(RenderMessage(message, forward));
                currentSiblingIndex++;
            }

            // Only forward renders scroll, and only when the player is at the bottom or an own
            // message has lifted blockScroll.
            if (forward && !blockScroll)
            {
                var childCount = content.childCount;
                var lastSiblingIndex = childCount - 1;
                
                if (lastSiblingIndex >= 0)
                {
                    var next = content.GetChild(lastSiblingIndex);
                    StartCoroutine(ScrollToEnd(next));
                }
            }
        }

        IEnumerator ScrollToEnd(Component container)
        {
            var rect = container.GetRectTransform();
            // Waits one frame so layout has positioned the new row before scrolling to it.
            yield return null;
            snappableScrollRect.ScrollToCenterOf(rect, SnappableScrollRect.LerpCubicEaseOut, scrollTime);
        }

        ChatEntryContainer CreateContainer(bool forward)
        {
            var container = Instantiate(messageContainerPrefab).transform;
            container.SetParent(content, false);

            // Forward rows are appended. Backward rows are inserted at their sorted index: for
            // example, two older messages at positions 0 and 1 land above all existing rows.
            if (!forward)
            {
                container.SetSiblingIndex(currentSiblingIndex);
            }

            return container.GetComponent<ChatEntryContainer>();
        }

        IEnumerator RenderMessage(IChatMessage message, bool forward)
        {
            var messageType = message.Type;
           
            var fadeIn = false;
            ChatEntryContainer container;
            var hasEntry = entries.TryGetValue(message.Id, out container);

            if (!hasEntry)
            {
                container = entries[message.Id] = CreateContainer(forward);
                AddContent(container, messageType);
                fadeIn = true;
            }
            else
            {
                // A type change, for example Member to System after a delete, fades the old row
                // out over 1 second, replaces its content and fades it back in.
                if (container.Type != messageType)
                {
                    yield return FadeContainer(container, 1f, 0f, 1f);
                    container.RemoveContent();
                    AddContent(container, messageType);
                    fadeIn = true;
                }
            }

            // For a new or unchanged row this runs before the coroutine yields, so it lifts
            // blockScroll in time for the scroll check in OnRenderMessages.
            if (message.ForceScrolling)
            {
                message.ForceScrolling = false;
                blockScroll = false;
            }

            // Initializes every entry component on the content, for example a member row together
            // with its EntryTime.
            container.Content.GetComponents<IChatEntry>().ForEach(c => c.Init(message));

            if (fadeIn)
            {
                yield return FadeContainer(container, 0f, 1f, 1f);
            }
        }

        void AddContent(ChatEntryContainer container, ChatMessageType messageType)
        {
            container.SetContent(messagePrefabs[messageType], messageType);
        }

        IEnumerator FadeContainer(ChatEntryContainer container, float from, float to, float duration)
        {
            // The container prefab has to carry a CanvasGroup. Alpha is set to the start value
            // before the DOTween fade runs.
            var group = container.GetComponent<CanvasGroup>();
            group.alpha = from;
            yield return group.DOFade(to, duration).Play().WaitForCompletion();
        }

        void OnSend()
        {
            StartCoroutine(SendMessage());
        }

        IEnumerator SendMessage()
        {
            var message = GetMessage();

            if (message != string.Empty)
            {
                // The input is cleared and locked while the service posts, then unlocked.
                OnClear();
                inputField.interactable = false;
                yield return chatService.SendMessage(message);
                inputField.interactable = true;
            }
        }

        string GetMessage()
        {
            return inputField.text.Trim();
        }
    }
}
