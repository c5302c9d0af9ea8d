/*
 * Keeps one club's chat messages in memory, keyed by message id, and turns backend records into
 * typed chat messages for display. LoadNewMessages, SendMessage and LoadOldMessages each call the
 * backend and pass the response through HandleChatResponse. That method resets history when the
 * club changes, fetches missing sender profiles, parses the records and widens the earliest and
 * latest timestamp bounds. Each load then dispatches the sorted list through OnRenderMessages.
 * Init has to run before any load, because it creates the signal and sets the timestamp bounds.
 * Deleting goes from a member message's handler, through a confirmation popup, to a backend delete
 * whose returned record replaces the stored one.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Alsanor.Coroutines;
using Alsanor.MinMVC;
using Alsanor.Signals;
using Alsanor.UnityFramework;
using PearlsPeril.Backend;
using PearlsPeril.GameState;
using PearlsPeril.Localization;
using PearlsPeril.Shared;

namespace PearlsPeril.AdventureClubs.Chat
{
    public class AdventureClubsChatService
    {
        /// <summary>
        /// 7 × 24 × 3600 = 604800 seconds, so the first "after" query starts one week before now.
        /// </summary>
        const int MAX_CHAT_HISTORY_TIME = 604800; //last 7 days
        /// <summary>
        /// Key of the locally created welcome placeholder. It is added only when the map is still
        /// empty after a response, and it stays in the map until ResetChatHistory clears it.
        /// </summary>
        const int LOCAL_WELCOME_MESSAGE_ID = -1;

        [Inject] public ISceneManager sceneManager;
        [Inject] public IAdventureClubsBackendService backendService;
        [Inject] public AdventureClubsService adventureClubsService;
        [Inject] public AdventureClubsRequestService adventureClubsRequestService;
        [Inject] public IWooroutineRunner wooroutineRunner;
        [Inject] public IPlayerPrefsService playerPrefsService;
        [Inject] public ILocalizationService localizationService;
        [Inject] public FriendsService friendsService;
        [Inject] public IPPTime ppTime;

        /// <summary>
        /// Carries the full sorted message list and a flag: true when newer messages or changes
        /// were loaded, false when older history was prepended.
        /// </summary>
        public PPSignal<IList<IChatMessage>, bool> OnRenderMessages { get; private set; }

        /// <summary>
        /// Keyed by id so that a re-fetched or deleted message overwrites its earlier entry instead
        /// of being added twice.
        /// </summary>
        IDictionary<int, IChatMessage> messages = new Dictionary<int, IChatMessage>();
        /// <summary>
        /// Sender profiles keyed by sender id. ParseMessageData needs every sender to be here, and
        /// ResetChatHistory does not clear this cache.
        /// </summary>
        IDictionary<string, FBUser> fbUsers = new Dictionary<string, FBUser>();
        /// <summary>
        /// Oldest timestamp held, used as the "before" cursor. It is int.MaxValue while nothing has
        /// been loaded.
        /// </summary>
        int earliestTimestamp;
        /// <summary>
        /// Newest timestamp held, used as the "after" cursor for new messages and for posting.
        /// </summary>
        int latestTimestamp;
        /// <summary>
        /// Starts at 0, so the first response that arrives while a club id is set resets the
        /// history once.
        /// </summary>
        int lastClubId;
        /// <summary>
        /// Head flag from the latest response. RenderMessages copies it onto every message.
        /// </summary>
        bool isHead;
        
        [PostInjection]
        public void Init()
        {
            OnRenderMessages = new PPSignal<IList<IChatMessage>, bool>();
            InitTimestamps();
        }

        void ResetChatHistory()
        {
            messages.Clear();
            InitTimestamps();
        }

        void InitTimestamps()
        {
            earliestTimestamp = int.MaxValue;
            // Example: with now at 1,000,000 the cursor starts at 395,200, so only the last week
            // is requested.
            latestTimestamp = ppTime.UtcNow.ToUnixTimeStamp() - MAX_CHAT_HISTORY_TIME;
        }

        public IEnumerator LoadNewMessages()
        {
            AdventureClubsChatResponse response;

            // Pages forward. A page exactly as large as the limit may have more after it, so the
            // loop asks again from the advanced latestTimestamp. A failed response ends the loop.
            do
            {
                var routine = backendService.AdventureClubsChatGetMessages(latestTimestamp, "after");
                yield return routine;
                response = routine.ReturnValue;
                yield return HandleChatResponse(response);
            }
            while (response.success && response.limit == response.chat_messages.Count);

            // The unread notification is acknowledged only after all pages are merged.
            adventureClubsRequestService.AcknowledgeAdventureClubNotifications(AdventureClubNotificationType.UNREAD_CHAT_MESSAGE);
            RenderMessages(true);
        }

        public IEnumerator SendMessage(string message)
        {
            var routine = backendService.AdventureClubsChatPostMessage(message, latestTimestamp);
            yield return routine;
            var response = routine.ReturnValue;
            yield return HandleChatResponse(response);

            // A full page means more messages may follow the newest one received, so paging
            // continues through LoadNewMessages, which also renders. Otherwise the list is
            // rendered here.
            if (response.limit == response.chat_messages.Count)
            {
                yield return LoadNewMessages();
            }
            else
            {
                RenderMessages(true);
            }
        }

        public IEnumerator LoadOldMessages()
        {
            // If nothing has been loaded yet, the cursor is int.MaxValue, so "before" covers
            // everything up to now.
            var routine = backendService.AdventureClubsChatGetMessages(earliestTimestamp, "before");
            yield return routine;
            var response = routine.ReturnValue;
            yield return HandleChatResponse(response);
            // false tells the view to insert rows above the existing ones and not scroll to the
            // end.
            RenderMessages(false);
        }

        void RenderMessages(bool forward)
        {
            // Ordering by CreatedAt and then Id keeps messages from the same second in a stable
            // order.
            var renderList = messages.Values.OrderBy(m => m.CreatedAt).ThenBy(m => m.Id).ToList();
            renderList.ForEach(message => message.IsHead = isHead);
            OnRenderMessages.Dispatch(renderList, forward);
        }

        IEnumerator UpdateFBUserData(IEnumerable<ChatMessageData> messageList)
        {
            // Not de-duplicated, so a sender with several messages appears once per message in the
            // requested id list.
            var missingUserIds = messageList.Select(m => m.sender_id).Where(id => !fbUsers.ContainsKey(id));

            if (missingUserIds.Any())
            {
                var facebookUsersCoroutine = friendsService.GetFacebookUsersForIds(missingUserIds.ToList());
                yield return facebookUsersCoroutine;
                var fbResponse = facebookUsersCoroutine.ReturnValue;
                foreach (var fbUser in fbResponse)
                {
                    fbUsers[fbUser.id] = fbUser;
                }
            }
        }

        IEnumerator HandleChatResponse(AdventureClubsChatResponse response)
        {
            // Without a club, the club id is cleared and an error shown. No records are parsed,
            // though callers still render what is held.
            if (response.my_club_id == null)
            {
                adventureClubsService.MyClubId = 0;
                adventureClubsService.ShowClubRequiredError();
            }
            else
            {
                // Compares against the service's current club id, not the response's. On a change,
                // messages and both timestamp bounds are reinitialized before this response is
                // merged.
                if (adventureClubsService.MyClubId != lastClubId)
                {
                    lastClubId = adventureClubsService.MyClubId;
                    ResetChatHistory();
                }

                isHead = response.is_head;

                var messageData = response.chat_messages;

                // Has to finish before parsing, because ParseMessageData looks up each sender in
                // fbUsers.
                yield return UpdateFBUserData(messageData);
                
                foreach (var data in messageData)
                {
                    var message = ParseMessageData(data);

                    messages[message.Id] = message;
                    var timestamp = data.timestamp;

                    // Each record widens the bounds. For example, timestamps 500 and 800 arriving
                    // after bounds of MaxValue and 400 leave earliest at 500 and latest at 800.
                    if (timestamp < earliestTimestamp)
                    {
                        earliestTimestamp = timestamp;
                    }

                    if (timestamp > latestTimestamp)
                    {
                        latestTimestamp = timestamp;
                    }
                }

                // An empty chat gets a local welcome entry dated at the current newest cursor.
                if (messages.Count == 0)
                {
                    messages[LOCAL_WELCOME_MESSAGE_ID] = CreateWelcomeMessage(LOCAL_WELCOME_MESSAGE_ID, latestTimestamp);
                }
            }
        }

        void DeleteMessage(int messageId)
        {
            // The service is not a MonoBehaviour, so the coroutine runs on the injected runner.
            wooroutineRunner.StartCoroutine(DeleteMessageRoutine(messageId));
        }

        IEnumerator DeleteMessageRoutine(int messageId)
        {
            var routine = backendService.AdventureClubsChatDeleteMessage(messageId);
            yield return routine;
            var response = routine.ReturnValue;
            // The returned record replaces the stored one. If it is flagged deleted, parsing turns
            // it into a "removed" system message, and the view swaps that row's content.
            var data = response.chat_message;
            var message = ParseMessageData(data);
            messages[message.Id] = message;
            isHead = response.is_head;
            RenderMessages(true);
        }

        IChatMessage ParseMessageData(ChatMessageData data)
        {
            var myFbId = playerPrefsService.Auth.userId;
            IChatMessage message;
            // The dictionary indexer throws if the sender was not fetched by UpdateFBUserData.
            var user = fbUsers[data.sender_id];
            var userName = user.name;
            
            // Branches are checked in order: system message, then deleted, then own, then another
            // member's. A deleted system message therefore still renders as a system message.
            if (data.type == "system_message")
            {
                var body = PearlsPeril.Shared.PPAdapters.Json.ToObject<SystemMessageBody>(data.body);
                var action = body.action;

                // The player's own join is shown as the welcome entry instead of a join notice.
                if (myFbId == data.sender_id && action == "user_join")
                {
                    message = CreateWelcomeMessage(data.id, data.timestamp);
                }
                else
                {
                    // Example: another member's "user_join" looks up
                    // "popup.families.chat.message.user_join" with first_name set to their name.
                    // The action string is also used as the icon name.
                    var locaKey = $"popup.families.chat.message.{action}";
                    var locaParam = new LocaParam("first_name", userName);
                    var loca = localizationService.GetText(locaKey, locaParam);
                    message = CreateSystemMessage(data.id, data.timestamp, loca, action);
                }                
            }
            else if (data.is_deleted)
            {
                var loca = localizationService.GetText("popup.families.chat.removed");
                message = CreateSystemMessage(data.id, data.timestamp, loca, "removed");

            }
            else if (data.sender_id == myFbId)
            {
                message = CreateMemberMessage(ChatMessageType.Own, data.id, data.timestamp, data.sender_id, userName, data.body, canDelete: true);
                // Forces the view to scroll to the end even if the player has scrolled up.
                message.ForceScrolling = true;
            }
            else
            {
                message = CreateMemberMessage(ChatMessageType.Member, data.id, data.timestamp, data.sender_id, userName, data.body, canDelete: false);
            }

            return message;
        }

        /// <summary>
        /// The delete handler captures the id and opens the confirmation popup rather than deleting
        /// straight away.
        /// </summary>
        MemberMessage CreateMemberMessage(ChatMessageType type, int id, int timestamp, string fbId, string name, string message, bool canDelete)
        {
            return new MemberMessage
            {
                Id = id,
                Type = type,
                FbId = fbId,
                Name = name,
                Message = message,
                CreatedAt = timestamp,
                CanDelete = canDelete,
                DeleteHandler = () => ShowConfirmation(id)
            };
        }

        SystemMessage CreateSystemMessage(int id, int timestamp, string message, string icon)
        {
            return new SystemMessage
            {
                Id = id,
                Type = ChatMessageType.System,
                CreatedAt = timestamp,
                Message = message,
                Icon = icon
            };
        }

        WelcomeMessage CreateWelcomeMessage(int id, int timestamp)
        {
            return new WelcomeMessage
            {
                Id = id,
                CreatedAt = timestamp,
                Type = ChatMessageType.Welcome
            };
        }

        void ShowConfirmation(int messageId)
        {
            // The left button is Cancel (white) and the right button is Delete (red).
            var parameters = new GenericNotificationPopupParameters(
                localizationService.GetText("popup.families.chat.delete_title"),
                localizationService.GetText("popup.families.chat.delete_confirm"),
                localizationService.GetText("popup.families.family.cancel"),
                localizationService.GetText("popup.families.chat.delete"),
                GenericNotificationPopupParameters.WindowMode.Dialog
            )
            {
                leftButtonColor = GenericNotificationPopupParameters.ButtonColor.White,
                rightButtonColor = GenericNotificationPopupParameters.ButtonColor.Red
            };

            sceneManager.LoadScene<GenericNotificationPopupRoot>(true, root =>
            {
                root.Show(parameters);
                
                // Only the right button deletes. A new listener is attached each time this popup
                // is loaded.
                root.buttonClickedSignal.AddListener(buttonId =>
                {
                    if (buttonId == (int)GenericNotificationPopupRoot.Button.Right)
                    {
                        DeleteMessage(messageId);
                    }
                });
            });
        }
    }
}
