/*
 * Loads leaderboard rows for a scene, shows them in a table view and then scrolls the view to the
 * player's row. BaseLeaderboardPanel acts as its own table data source. Init sets the localized
 * scene title and starts a coroutine that asks the leaderboard service for entries, stores them,
 * reloads the table and snaps to the user. LeaderboardService picks between a Facebook-backed
 * routine and an NPC-only routine, both left to subclasses. It also supplies the helpers those
 * routines build lists with: user, friend and fake entries, the Facebook button row and rank
 * numbering.
 */
using PearlsPeril.Backend;
using PearlsPeril.Localization;
using PearlsPeril.Shared;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Alsanor.Coroutines;
using Alsanor.MinMVC;
using Alsanor.UI;
using Debug = UnityEngine.Debug;
using Math = System.Math;

namespace PearlsPeril.Leaderboard
{
    /// <summary>
    /// Base class of Leaderboard panel.
    /// Fills out the base structure with data also provided here.
    /// </summary>
    public abstract class BaseLeaderboardPanel : ContextBehaviour, ITableViewDataSource
    {
        /// <summary>
        /// Template for every row; reused cells are looked up by its reusableId and new ones are
        /// cloned from it.
        /// </summary>
        public ATableViewDataCell cellPrefab;

        public TableView tableView;

        public ScrollRect scrollRect;
        public TextMeshProUGUI sceneText;


        /// <summary>
        /// Counter used only to give each newly instantiated cell a unique name.
        /// </summary>
        protected int numInstancesCreated;

        /// <summary>
        /// Starts empty, so the table reports zero rows until the first load finishes and replaces
        /// the list.
        /// </summary>
        protected List<LeaderboardEntry> entries = new List<LeaderboardEntry>();

        /// <summary>
        /// Not assigned here; LoadEntriesRoutine dereferences it, so it must be set before Init is
        /// called.
        /// </summary>
        protected ILeaderboardService leaderboardService;

        protected virtual void Awake()
        {
            // Registering as data source here, before any Init call, lets the table ask this panel
            // for row count and cells when it reloads.
            tableView.DataSource = this;
        }

        public void Init(string sceneId, HOSceneHighscoreEntry[] highscores = null, bool snapToNextContender = false)
        {
            if (sceneText != null)
                sceneText.text = Context.Get<ILocalizationService>().GetText("scene." + sceneId);
            StartCoroutine(LoadEntriesRoutine(sceneId, highscores, snapToNextContender));
        }

        private IEnumerator LoadEntriesRoutine(string sceneId, HOSceneHighscoreEntry[] highscores, bool snapToNextContender)
        {
            var co = leaderboardService.LoadEntries(sceneId, highscores);
            // Waiting on the handle means ReturnValue is read only after the service's routine has
            // completed.
            yield return co;
            entries = co.ReturnValue;
            // Snapping has to wait for the reload so the content holds child objects for the
            // loaded rows.
            yield return StartCoroutine(tableView.ReloadRoutine());
            SnapToUser(snapToNextContender);
        }

        #region TableView
        public int GetNumberOfCellsForTableView()
        {
            return entries.Count();
        }

        public ATableViewDataCell GetCellForIndex(int index)
        {
            var cell = tableView.GetReusableCell(cellPrefab.reusableId);

            if (cell == null)
            {
                //create it from scratch:
                cell = Object.Instantiate(cellPrefab);
                // Pre-increment gives the first created instance the suffix 1.
                cell.name = string.Format("LeaderboardPanelItemInstance_{0}", ++numInstancesCreated);
            }

            // The prefab must implement ILeaderboardItemCell; otherwise this cast yields null and
            // the Init call below fails.
            ILeaderboardItemCell leaderboardItemCell = cell as ILeaderboardItemCell;
            // The second argument alternates by row: indexes 0 and 2 pass true, indexes 1 and 3
            // pass false.
            leaderboardItemCell.Init(entries[index], index % 2 == 0);
            cell.gameObject.SetActive(true);
            leaderboardItemCell.NotifyBecameVisible();

            return cell;
        }

        public LayoutElement GetLayoutElementForIndex(int index)
        {
            // Every row gets the prefab's LayoutElement, so all rows share one size regardless of
            // index.
            return this.cellPrefab.GetComponent<LayoutElement>();
        }
        #endregion

        private void SnapToUser(bool snapToNextContender)
        {
            // FindIndex returns -1 when no entry is of type User.
            var userIndex = entries.FindIndex(vo => vo.type == LeaderboardEntry.Type.User);

            if (snapToNextContender)
            {
                // Targets the row ranked just above the player; for example a user at index 5
                // snaps to index 4, while a user at index 0 stays at 0.
                userIndex = Mathf.Max(0, userIndex - 1);
            }

            //do this force, since the tableview is not always completly up to date
            Canvas.ForceUpdateCanvases();


            // Takes the content child at the same position as the entry index.
            var child = scrollRect.content.GetChild(userIndex);
            var pos = scrollRect.content.anchoredPosition;
            pos.y = -child.GetComponent<RectTransform>().anchoredPosition.y; // result is from 0 to max

            var height = child.GetComponent<RectTransform>().rect.height;
            // Centres the row: a child anchored at y = -300 with height 80 gives pos.y = 300, then
            // 300 - 40 = 260.
            pos.y = pos.y - height / 2f;

            scrollRect.content.anchoredPosition = pos;
        }
    }

    public abstract class LeaderboardService : ILeaderboardService
    {
        [Inject]
        public ILocalizationService localizationService;

        [Inject]
        public FacebookService facebookService;

        [Inject]
        public FriendsService friendsService;

        [Inject]
        public IWooroutineRunner wooroutineRunner;

        /// <summary>
        /// Localization keys for the NPC names; the segment after the last dot becomes the map key.
        /// </summary>
        protected readonly string[] npcKeys =
        {
            "popup.ios.friendsbar.thomas",
            "popup.ios.friendsbar.eleanor",
            "popup.ios.friendsbar.silas",
            "popup.ios.friendsbar.molly",
            "popup.ios.friendsbar.iris",
            "popup.ios.friendsbar.pete"
        };

        protected Dictionary<string, string> npcProfileMap;

        /// <summary>
        /// Marked [PostInjection] and reads localizationService, so it relies on injection having
        /// happened. Example: "popup.ios.friendsbar.thomas" maps "thomas" to the lowercased
        /// localized text of that key.
        /// </summary>
        [PostInjection]
        public void InitializeNpcProfileMap()
        {
            npcProfileMap = new Dictionary<string, string>();

            //reads in the npc names and their localized value
            foreach (var npcKey in npcKeys)
            {
                npcProfileMap[GetNpcName(npcKey)] = localizationService.GetText(npcKey).ToLower();
            }
        }

        protected string GetNpcName(string localizationKey)
        {
            // With no dot, LastIndexOf returns -1, so the whole key is returned.
            return localizationKey.Substring(localizationKey.LastIndexOf(".") + 1);
        }



        public Wooroutine<List<LeaderboardEntry>> LoadEntries(string sceneId, HOSceneHighscoreEntry[] highscores)
        {
            // The choice is made on each call from facebookService.HasUserData; the chosen
            // subclass routine runs through the runner, whose handle exposes its result as a
            // List<LeaderboardEntry>.
            var routine = facebookService.HasUserData ? LoadEntriesRoutine(sceneId, highscores) : LoadNpcEntriesRoutine(sceneId);
            return wooroutineRunner.StartWooroutine<List<LeaderboardEntry>>(routine);
        }

        protected abstract IEnumerator LoadEntriesRoutine(string sceneId, HOSceneHighscoreEntry[] highscores);
        protected abstract IEnumerator LoadNpcEntriesRoutine(string sceneId);

        /// <summary>
        /// This is the users data if NOT connected with Facebook
        /// </summary>
        protected FBUser GetDeviceUser()
        {
            var user = new FBUser();
            user.first_name = localizationService.GetText("ios.highscore.you");
            return user;
        }

        protected List<LeaderboardEntry> ApplyHighscorePosition(List<LeaderboardEntry> list)
        {
            // OrderByDescending is a stable sort, so equal highscores keep their earlier relative
            // order and still receive distinct consecutive ranks.
            list = list.OrderByDescending(e => e.highscore).ToList();
            uint i = 1;
            foreach (var entry in list)
            {
                // FBButton rows are sorted like any other row but skipped when numbering, so they
                // keep their existing index. Example: scores 700, 500 and 300 get ranks 1, 2 and
                // 3.
                if (entry.type != LeaderboardEntry.Type.FBButton)
                {
                    entry.index = i++;
                }
            }

            return list;
        }

        protected void AddFacebookButtonEntry(List<LeaderboardEntry> orderedResult)
        {
            var fbEntry = new LeaderboardEntry
            {
                type = LeaderboardEntry.Type.FBButton,
                index = 0
            };

            //facebook button is always on position 2
            orderedResult.Insert(Math.Min(orderedResult.Count, 2), fbEntry);
        }

        /// <summary>
        /// User needs to be set before calling this method.
        /// </summary>
        protected LeaderboardEntry CreateUserEntry(int highscore)
        {
            var leaderboardEntry = new LeaderboardEntry();
            leaderboardEntry.highscore = highscore;
            leaderboardEntry.type = LeaderboardEntry.Type.User;
            // Uses the Facebook profile when one is loaded, otherwise a local user named with the
            // localized "you" text.
            leaderboardEntry.user = facebookService.HasUserData ? facebookService.FacebookUser : GetDeviceUser();
            return leaderboardEntry;
        }

        protected LeaderboardEntry CreateFakeEntry(string name, int highscore, string fakePictureName)
        {
            var leaderboardEntry = new LeaderboardEntry();
            leaderboardEntry.user = new FBUser();
            leaderboardEntry.user.first_name = name;
            leaderboardEntry.type = LeaderboardEntry.Type.Fake;
            leaderboardEntry.highscore = highscore;
            leaderboardEntry.fakePictureName = fakePictureName;

            return leaderboardEntry;
        }

        private LeaderboardEntry CreateFriendEntry(FBUser user, int highscore)
        {
            var leaderboardEntry = new LeaderboardEntry();
            leaderboardEntry.user = user;
            leaderboardEntry.type = LeaderboardEntry.Type.Friend;
            leaderboardEntry.highscore = highscore;

            return leaderboardEntry;
        }

        protected void AddFriendLeaderboardEntries(List<LeaderboardEntry> result, HOSceneHighscoreEntry[] highscores, List<FBUser> friends, int minScoreToDisplay)
        {
            foreach(var highscore in highscores)
            {
                // Scores below minScoreToDisplay are dropped, and the kept entries are appended
                // unsorted.
                if (highscore.hscore >= minScoreToDisplay)
                {
                    // First throws if no friend's id equals the uid's string form, so every
                    // qualifying score must belong to a listed friend.
                    FBUser user = friends.First(friend => friend.id == highscore.uid.ToString());
                    var entry = CreateFriendEntry(user, highscore.hscore);
                    result.Add(entry);
                }
            }
        }
    }
}
