/*
 * Holds the tournament configuration and the player's local tournament record, which lives in
 * gameStateService.GameData. Init must run before most members are read, because it loads the
 * tournament and scoring configs they depend on. Init also clears stored data that belongs to
 * neither the current nor the previous tournament, and schedules the next-start notification.
 * LoadTournamentResults gathers friend ids, asks the backend for the stored tournament's result,
 * stores medals, picks the reward for the rank and yields a TournamentResults. Claiming the final
 * reward hands out its items and then clears the local record.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using PearlsPeril.Backend;
using PearlsPeril.Config;
using PearlsPeril.GameState;
using PearlsPeril.GameStateServices;
using PearlsPeril.Shared;
using PearlsPeril.Tournament.Config;
using PearlsPeril.Tracking;
using UnityEngine;
using Alsanor.Coroutines;
using Alsanor.MinMVC;

namespace PearlsPeril.Tournament.Service
{
    /// <summary>
    /// Snapshot of one finished tournament, built by LoadTournamentResults from the backend
    /// response.
    /// </summary>
    class TournamentResults
    {
        public int tournamentId;
        public int playedRounds;
        public int position;
        public List<HOSceneHighscoreEntry> highscores;
        public TournamentReward tournamentReward;


        public TournamentResults(int tournamentId, int playedRounds, int position, List<TournamentHighscoreEntry> highscores, TournamentReward tournamentReward)
        {
            this.tournamentId = tournamentId;
            this.playedRounds = playedRounds;
            // The backend position is 0-based and is stored here 1-based, so 0 becomes 1.
            this.position = position + 1;
            // A missing uid is mapped to -1 so that it can be dropped together with scores of zero
            // or less. From {null, 300}, {7, 0} and {7, 120}, only {7, 120} is kept.
            this.highscores =
                highscores.Select(entry => new HOSceneHighscoreEntry {uid = entry.uid ?? -1, hscore = entry.hscore})
                    .Where(entry => entry.uid != -1 && entry.hscore > 0).ToList();
            this.tournamentReward = tournamentReward;
        }
    }

    public class TournamentService
    {
        [Inject]
        public IConfigService configService;
        [Inject]
        public IFeaturesService featuresService;
        [Inject]
        public ITournamentBackendService backendService;
        [Inject]
        public IResourceManager resourceManager;
        [Inject]
        public FriendsService friendsService;
        [Inject]
        public IGameStateService gameStateService;
        [Inject]
        public IPlayerPrefsService playerPrefsService;
        [Inject]
        public ISceneService sceneService;
        [Inject]
        public INotificationService notificationService;
        [Inject]
        public TrackingService trackingService;
        [Inject]
        public RewardService rewardService;
        [Inject]
        public IWooroutineRunner wooroutineRunner;
        [Inject]
        public IPPTime ppTime;

        /// <summary>
        /// Set to true when the tournament UI closes, until HasShownSendTickets has run once. After
        /// that, closing the UI leaves it false.
        /// </summary>
        public bool ShouldShowSendTickets { get; private set; }

        public void ClosedTournamentUI()
        {
            ShouldShowSendTickets = !hasShownSendTickets;
        }

        public void HasShownSendTickets()
        {
            hasShownSendTickets = true;
            ShouldShowSendTickets = false;
        }

        bool hasShownSendTickets;

        List<PackConfigEntry> ticketPacks;
        TournamentConfig tournamentConfig;

        TournamentScoringConfig tournamentScoringConfig;

        /// <summary>
        /// The property returns the object stored in game data, so the field writes in
        /// ResetTournamentDataLocally and IncrementTournamentRoundsLocally change saved game state
        /// directly.
        /// </summary>
        public TournamentData TournamentData => gameStateService.GameData.tournament ;

        /// <summary>
        /// The reward tables switch on whether player prefs record a Facebook account, not on
        /// whether Facebook user data is loaded.
        /// </summary>
        public List<TournamentReward> TournamentRewards =>
            IsFacebookUser ? tournamentConfig.tournament_rewards : tournamentConfig.tournament_rewards_nofb;

        public List<TournamentRoundReward> TournamentRoundReward =>
            IsFacebookUser ? tournamentConfig.tournament_round_rewards : tournamentConfig.tournament_round_rewards_nofb;

        /// <summary>
        /// Returns the first definition in list order whose end_date is still ahead of the current
        /// epoch time, or null once every listed tournament has ended.
        /// </summary>
        public TournamentDefinition CurrentTournament =>
            tournamentConfig.TournamentDefinitions.Find(definition => ppTime.UtcNowEpoch < definition.end_date);

        public TournamentScoringConfig TournamentScoringConfig => tournamentScoringConfig;

        public TournamentDifficultyPattern TournamentDifficultyPattern => 
            tournamentScoringConfig.TournamentDifficultyPatternForScore(TournamentData.hscore);

        /// <summary>
        /// Built on the first read and cached, leaving out the pack whose id is "5". Later config
        /// changes are not picked up.
        /// </summary>
        public List<PackConfigEntry> TicketPacks =>
            ticketPacks ?? (ticketPacks =
                configService.Get<PacksConfig>().packs.ticket.FindAll(entry => entry.id != "5"));

        public bool UserHasNeverPlayedBefore => TournamentData.rounds == 0 && TournamentData.hscore == 0;

        /// <summary>
        /// True only when the stored record belongs to the previous tournament and at least one
        /// round was played. It reads CurrentTournament, so it cannot be evaluated while no
        /// tournament is current.
        /// </summary>
        public bool UserHasRewardsToClaim => 
            TournamentData.id == CurrentTournament.previousTournament.id 
            && TournamentData.id != null
            && TournamentData.rounds > 0;

        public bool IsFeatureAvailable =>
            featuresService.IsFeatureEnabled(FeatureType.TOURNAMENT) && sceneService.HasPlayedScene(3, 6, true);

        public bool IsTournamentTutorialCompleted => gameStateService.GameData.IsTournamentTutorialCompleted;

        public void MarkTournamentTutorialCompleted()
        {
            gameStateService.GameData.MarkTournamentTutorialCompleted();
        }

        bool IsFacebookUser => playerPrefsService.FacebookAuth.hasAccount;

        public TournamentDefinition GetTournamentById(string tournamentId)
        {
            return tournamentConfig.TournamentDefinitions.Find(item => item.id.ToString() == tournamentId);
        }

        /// <summary>
        /// ticketPackId must match an entry of TicketPacks. If payment fails, it returns false and
        /// grants nothing. Otherwise it adds the pack amount of material 25, reports the purchase
        /// to the backend and tracks it.
        /// </summary>
        public bool BuyTicketWithPackId(string ticketPackId, GameObject callingGameObject)
        {
            var ticketPack = TicketPacks.Find(pack => pack.id == ticketPackId);
            if (!resourceManager.Pay(new Price(Resource.Cash(ticketPack.costs)), callingGameObject, TrackingSource.FROM_TOURNAMENT_BUY_TICKETS))
                return false;
            
            resourceManager.AddResources(Resource.Material(25, ticketPack.amount));
            backendService.PurchaseTicket(ticketPack);
            trackingService.TrackPurchaseTickets(ticketPack.amount.ToString(), ticketPack.costs.ToString());
            return true;
        }

        /// <summary>
        /// After the items are given, the local record is cleared. Its id becomes null, which makes
        /// UserHasRewardsToClaim false.
        /// </summary>
        public void ClaimTournamentReward(TournamentReward tournamentReward)
        {
            var rewards = rewardService.GetTournamentRewards(tournamentReward);
            foreach (var reward in rewards)
            {
                rewardService.GiveRewardLocally(reward);
            }

            ResetTournamentDataLocally();
        }

        /// <summary>
        /// Unlike ClaimTournamentReward, this leaves the tournament record untouched.
        /// </summary>
        public void ClaimTournamentRoundReward(TournamentRoundReward tournamentRoundReward)
        {
            var rewards = rewardService.GetTournamentRewards(tournamentRoundReward.rewards);
            foreach (var reward in rewards)
            {
                rewardService.GiveRewardLocally(reward);
            }
        }

        /// <summary>
        /// TournamentData.id must be set before this runs, because .Value throws on a null id. The
        /// friend ids load first because the backend result request needs them.
        /// </summary>
        public IEnumerator LoadTournamentResults()
        {
            var friendsCorutine = wooroutineRunner.StartWooroutine<List<string>>(LoadTournamentFriends());
            yield return friendsCorutine;

            var friends = friendsCorutine.ReturnValue;
            var lastPlayedTournamentId = TournamentData.id.Value;
            var tournamentResultCoroutine = backendService.TournamentResult(lastPlayedTournamentId, friends);

            yield return tournamentResultCoroutine;

            var responseData = tournamentResultCoroutine.ReturnValue;

            UpdateMedals(responseData.medals);

            // Converts the 0-based backend position to a rank: 0 becomes rank 1, which selects
            // index 0, the winner's reward.
            var highscoreRank = responseData.position + 1;
            var reward = GetTournamentRewardForPosition(highscoreRank);

            // The raw position is passed here because the constructor adds 1 itself.
            yield return new TournamentResults(lastPlayedTournamentId, TournamentData.rounds, responseData.position, responseData.highscores, reward);
        }

        void UpdateMedals(List<int> medals)
        {
            if(medals != null)
                gameStateService.GameData.tournament.medals = medals;
        }

        /// <summary>
        /// Ranks 1 to 3 map to indexes 0 to 2, and rank 0 also maps to 0. Every rank from 4 up
        /// shares the entry at index 3; for example, rank 7 gives index 6, which falls back to
        /// tournamentRewards[3]. The table needs at least four entries.
        /// </summary>
        public TournamentReward GetTournamentRewardForPosition(int rank)
        {
            var index = rank == 0 ? rank : rank - 1;
            var tournamentRewards = TournamentRewards;
            return index <= 2 ? tournamentRewards[index] : tournamentRewards[3];
        }

        public void IncrementTournamentRoundsLocally()
        {
            TournamentData.rounds++;
        }

        /// <summary>
        /// The configs have to be assigned before CurrentTournament is read, because it searches
        /// tournamentConfig.
        /// </summary>
        public void Init()
        {
            tournamentConfig = configService.Get<TournamentConfig>();
            tournamentScoringConfig = configService.Get<TournamentScoringConfig>();
            var currentTournament = CurrentTournament;
            // With no current tournament, stored data is neither reset nor is a notification
            // scheduled.
            if (currentTournament == null)
                return;

            if (IsTournamentDataObsolete(currentTournament))
            {
                ResetTournamentDataLocally();
            }

            ScheduleTournamentStartNotification(currentTournament);
        }

        /// <summary>
        /// The next tournament's start notification is timed at the current tournament's end_date,
        /// which is when the next one takes over.
        /// </summary>
        void ScheduleTournamentStartNotification(TournamentDefinition currentTournament)
        {
            var tournamentStartTime = DateTimeExtensions.FromUnixTimeStamp(currentTournament.end_date);
            notificationService.AddTournamentStartNotification(tournamentStartTime, currentTournament.nextTournament.scene_id);
        }

        /// <summary>
        /// Called from outside Init, and fires one hour before the given tournament's end_date.
        /// </summary>
        public void ScheduleTournamentEndNotification(TournamentDefinition currentTournament)
        {
            var tournamentEndTime = DateTimeExtensions.FromUnixTimeStamp(currentTournament.end_date).AddHours(-1.0);
            notificationService.AddTournamentEndNotification(tournamentEndTime);
        }

        /// <summary>
        /// Yields an empty id list for players without a Facebook account, so the backend request
        /// still gets a list; the last yielded value is the result.
        /// </summary>
        IEnumerator LoadTournamentFriends()
        {
            if (!IsFacebookUser)
            {
                yield return new List<string>();
                yield break;
            }

            var facebookFriendsCoroutine = friendsService.GetFacebookFriends(true);
            yield return facebookFriendsCoroutine;
            yield return facebookFriendsCoroutine.ReturnValue.Select(friend => friend.id).ToList();
        }

        /// <summary>
        /// Data from the previous tournament is kept so that its rewards can still be claimed. A
        /// null stored id matches neither, so a record that was already cleared is simply reset
        /// again.
        /// </summary>
        bool IsTournamentDataObsolete(TournamentDefinition currentTournament)
        {
            var storedTournamentId = gameStateService.GameData.tournament.id;
            return storedTournamentId != currentTournament.id
                && storedTournamentId != currentTournament.previousTournament.id;
        }

        /// <summary>
        /// Medals are left as they are; only the score, id and round count are cleared.
        /// </summary>
        void ResetTournamentDataLocally()
        {
            TournamentData.hscore = 0;
            TournamentData.id = null;
            TournamentData.rounds = 0;
        }
    }
}
