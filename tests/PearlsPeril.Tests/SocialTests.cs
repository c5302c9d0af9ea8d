using System.Collections.Generic;
using System.Linq;
using Alsanor.MinMVC;
using Facebook.Unity;
using Newtonsoft.Json.Linq;
using PearlsPeril.AdventureClubs;
using PearlsPeril.Config;
using PearlsPeril.GameState;
using PearlsPeril.GameStateServices;
using PearlsPeril.Shared;
using PearlsPeril.MultiFriendSelector;
using PearlsPeril.Tournament.Service;
using PearlsPeril.Tournament.Config;
using Xunit;

namespace PearlsPeril.Tests
{
	// One player's game, booted once through login (a second boot in one process does not reach login yet), signed in
	// to Facebook, with the social features on, a club costing 100 coins (its price is kept from the first read) and the club
	// services started as the bootstrap starts them.
	public sealed class SocialGame : System.IDisposable
	{
		public readonly GameRun Game = new GameRun();

		public SocialGame()
		{
			Game.Boot();
			Assert.True(Game.RunUntil(() => UnityEngine.Object.FindObjectsOfType<UnityEngine.UI.Button>().Any(b => b.name == "playButton")));
			Game.Press("playButton");
			Assert.True(Game.RunUntil(() => PPContext.Root.Get<IGameStateService>().GameData != null));
			var features = PPContext.Root.Get<IConfigService>().Get<FeaturesConfig>();
			PPContext.Root.Get<IConfigService>().Get<AdventureClubsConfig>().family_creation_cost = 100;
			features.AddRange(new[] { FeatureType.ADVENTURE_CLUBS, FeatureType.TOURNAMENT, FeatureType.COLLECTIONS }.Select(f => new FeatureConfigEntry { id = f.FeatureId, enabled = true }));
			FB.StandIn.SignIn(PPContext.Root.Get<IPlayerPrefsService>().Auth.userId, "Ann Lee", "token1", "[]");
			var setup = PPContext.Root.Get<FacebookService>().FacebookUserSetup();
			Assert.True(Game.RunUntil(() => setup.Completed));
			PPContext.Root.Get<AdventureClubsService>().Init();
			PPContext.Root.Get<AdventureClubsRequestService>().Init();
			Assert.True(Game.RunUntil(() => Game.Server.SocketOpens == 1));
		}

		public void Dispose()
		{
			Facebook.Unity.FB.StandIn.SignOut();
			Game.Dispose();
		}
	}

	public class SocialTests : IClassFixture<SocialGame>
	{
		readonly GameRun game;

		public SocialTests(SocialGame social)
		{
			game = social.Game;
		}

		static T Get<T>() => PPContext.Root.Get<T>();

		T Run<T>(System.Collections.IEnumerator routine)
		{
			var woo = Get<Alsanor.Coroutines.IWooroutineRunner>().StartWooroutine<T>(routine);
			Assert.True(game.RunUntil(() => woo.Completed));
			return woo.ReturnValue;
		}

		[Fact]
		public void ClubLiveUpdatesDropDuplicateInvitesAckOtherClubsNoticesAndReconnectAfterANormalClose()
		{
			var acks = new List<string>();
			game.Server.SocketReceived += acks.Add;
			var requests = Get<AdventureClubsRequestService>();
			game.Server.ClubRequests.Add(JObject.Parse("{ request_id: 'd1', club_id: 8, type: 'club_invite' }"));
			game.Server.ClubRequests.Add(JObject.Parse("{ request_id: 'd2', club_id: 8, type: 'club_invite' }"));
			game.Server.Push("{ user: 'changed', notifications: { n1: { family_id: 99, type: 'family_new_challenge' } } }");
			Assert.True(game.RunUntil(() => acks.Count == 1 && requests.AdventureClubRequests.Count(r => r.club_id == 8) == 1));
			Assert.Empty(requests.AdventureClubNotifications);
			Assert.Equal("n1", (string)JObject.Parse(acks[0])["request_ids"][0]);
			game.Server.SocketReceived -= acks.Add;
			game.Server.ClubRequests.Clear();

			int opens = game.Server.SocketOpens;
			game.Server.CloseSockets();
			Assert.True(game.RunUntil(() => game.Server.SocketOpens == opens + 1));
		}

		[Fact]
		public void CreatingAClubChargesItsCostAndLeavingClearsTheClubAndTheQuestProgress()
		{
			var clubs = Get<AdventureClubsService>();
			var gameData = Get<IGameStateService>().GameData;
			int coins = gameData.coins;
			Run<object>(clubs.CreateClub("Pearl Divers", "We dive", MembershipType.Open, "crest_1"));
			Assert.True(clubs.HasClub);
			Assert.Equal(coins - 100, gameData.coins);

			clubs.LastSeenContribution = 40;
			var club = clubs.GetClub(clubs.MyClubId);
			Run<object>(clubs.LeaveClub(club, clubs.GetPlayerMemberModelOrNull(club)));
			Assert.False(clubs.HasClub);
			Assert.Equal(0, clubs.LastSeenContribution);
			Assert.Null(game.Server.Player["adventure_clubs"]["club_id"].ToObject<int?>());
		}

		[Fact]
		public void AcceptingAnInviteSwitchesToThatClubAndRejectingDropsIt()
		{
			var requests = Get<AdventureClubsRequestService>();
			game.Server.ClubRequests.Add(JObject.Parse("{ request_id: 'i1', club_id: 7, type: 'club_invite' }"));
			game.Server.ClubRequests.Add(JObject.Parse("{ request_id: 'i2', club_id: 5, type: 'club_invite' }"));
			game.Server.Push("{ user: 'changed' }");
			Assert.True(game.RunUntil(() => requests.AdventureClubRequests.Count == 2));

			requests.RejectAdventureClubRequest(requests.AdventureClubRequests.First(r => r.request_id == "i2"));
			Run<object>(requests.AcceptAdventureClubRequest(requests.AdventureClubRequests.Single()));
			Assert.Empty(requests.AdventureClubRequests);
			Assert.Equal(7, Get<AdventureClubsService>().MyClubId);
			Assert.Empty(game.Server.ClubRequests);

			game.Server.Player["adventure_clubs"]["club_id"] = null;
			Get<AdventureClubsService>().MyClubId = 0;
		}

		[Fact]
		public void TournamentSeasonIsTheFirstNotEndedAndRanksMapToTheirRewardTiers()
		{
			var tournaments = Get<TournamentService>();
			var rewards = Get<IConfigService>().Get<TournamentConfig>().tournament_rewards_nofb;
			rewards.Clear();
			for (int tier = 0; tier < 4; tier++)
				rewards.Add(new TournamentReward { ["coins"] = 100 * (4 - tier) });
			Assert.Equal(2, tournaments.CurrentTournament.id);
			Assert.Equal(1, tournaments.CurrentTournament.previousTournament.id);
			Assert.Equal(new[] { 400, 400, 200, 100, 100 }, new[] { 0, 1, 3, 4, 20 }.Select(rank => tournaments.GetTournamentRewardForPosition(rank)["coins"]));

			var data = Get<IGameStateService>().GameData.tournament;
			data.id = 1;
			data.rounds = 2;
			Assert.True(tournaments.UserHasRewardsToClaim);
			data.id = 2;
			Assert.False(tournaments.UserHasRewardsToClaim);
		}

		[Fact]
		public void ClubChatListsEachPostedMessageOnceInOrderAsTheOwnDeletableOnes()
		{
			var clubs = Get<AdventureClubsService>();
			Run<object>(clubs.CreateClub("Chatters", "We talk", MembershipType.Open, "crest_1"));
			var chat = Get<PearlsPeril.AdventureClubs.Chat.AdventureClubsChatService>();
			IList<PearlsPeril.AdventureClubs.Chat.IChatMessage> shown = null;
			chat.OnRenderMessages.AddListener((list, forward) => shown = list);

			Run<object>(chat.SendMessage("Hello club"));
			Run<object>(chat.SendMessage("Anyone here?"));
			Run<object>(chat.LoadNewMessages());
			var own = shown.Cast<PearlsPeril.AdventureClubs.Chat.MemberMessage>().ToList();
			Assert.Equal(new[] { "Hello club", "Anyone here?" }, own.Select(m => m.Message));
			Assert.All(own, m => Assert.True(m.CanDelete));

			var club = clubs.GetClub(clubs.MyClubId);
			Run<object>(clubs.LeaveClub(club, clubs.GetPlayerMemberModelOrNull(club)));
		}

		[Fact]
		public void SceneLeaderboardRanksFriendsWithAScoreAndThePlayerByHighscore()
		{
			FB.StandIn.SignIn(Get<IPlayerPrefsService>().Auth.userId, "Ann Lee", "token1", "[{ id: '200', name: 'Bo Li', first_name: 'Bo', picture: { data: { url: 'http://pic/200', is_silhouette: false } } }]");
			Get<IGameStateService>().GameData.scenes.Single(s => s.id == "01-01-01").hscore = 500;
			var highscores = new[] { new PearlsPeril.Backend.HOSceneHighscoreEntry { uid = 200, hscore = 800 }, new PearlsPeril.Backend.HOSceneHighscoreEntry { uid = 201, hscore = 0 } };
			var board = Get<PearlsPeril.Leaderboard.HOLeaderboardService>().LoadEntries("01-01-01", highscores);
			Assert.True(game.RunUntil(() => board.Completed));
			FB.StandIn.SignIn(Get<IPlayerPrefsService>().Auth.userId, "Ann Lee", "token1", "[]");

			Assert.Equal(new[] { ("Bo", 800, 1u), ("Ann", 500, 2u) }, board.ReturnValue.Select(e => (e.user.first_name, e.highscore, e.index)));
			Assert.Equal(PearlsPeril.Leaderboard.LeaderboardEntry.Type.User, board.ReturnValue[1].type);
		}

		[Fact]
		public void EllaRixInterstitialLoadsShowsAndOnDismissalHandsControlBackAndStopsTheFlyIn()
		{
			var ellaRix = (PearlsPeril.EllaRix.EllaRixInterstitialService)Get<PearlsPeril.EllaRix.IEllaRixInterstitialService>();
			int returns = 0;
			ellaRix.OnReturnControl += () => returns++;
			MoPub.StandIn.FillNextRequest();
			ellaRix.RequestInterstitial();
			Assert.True(game.RunUntil(() => ellaRix.IsXLinkInterstitialReady()));
			ellaRix.ShowInterstitial();
			Assert.True(game.RunUntil(() => ellaRix.IsDismissed));
			Assert.Equal((PearlsPeril.EllaRix.EllaRixInterstitialService.State.Idle, 1), (ellaRix.InterstitialState, returns));

			ellaRix.RequestInterstitial();
			Assert.True(game.RunUntil(() => ellaRix.InterstitialState == PearlsPeril.EllaRix.EllaRixInterstitialService.State.InterstitialFailed));
			Assert.Equal(2, returns);
			ellaRix.IsDismissed = false;
		}

		[Fact]
		public void BrowsingListsTheClubAndViewingItShowsItsHeadAsAMemberWithTheFacebookProfile()
		{
			var clubs = Get<AdventureClubsService>();
			Run<object>(clubs.CreateClub("Browsers", "We look", MembershipType.Open, "crest_2"));
			var listed = Run<Dictionary<int, AdventureClubModel>>(clubs.GetAdventureClubs(true));
			Assert.Equal(("Browsers", MembershipType.Open), (listed[1].Name, listed[1].MembershipMode));

			var club = Run<AdventureClubModel>(clubs.GetClubDetail(1));
			var member = Assert.Single(club.Members);
			Assert.Equal((club.HeadId, "Ann Lee"), (member.UID, member.FBUser.name));
			Run<object>(clubs.LeaveClub(club, member));
		}

		[Fact]
		public void CollectionItemsAskedOfFriendsArriveOnceOwnedAndADueDeliveryIsAddedAndSentToTheServer()
		{
			var model = Get<PearlsPeril.Collections.CollectionsModel>();
			var items = Get<PearlsPeril.Collections.CollectionsItemController>();
			items.StoreRequestedItem("shell");
			items.StoreRequestedItem("coral");
			Get<IGameStateService>().GameData.collection_inventory.items["shell"] = 1;
			items.ScheduleCollectionItemDelivery("pearl", "sea");
			items.ScheduleCollectionItemDelivery("coral", "sea");
			model.GetPendingDelivery().delivery_at -= 1;

			items.InitializeItems();
			Assert.Equal(new[] { true, false, true }, new[] { "shell", "coral", "pearl" }.Select(model.IsNewItem));
			Assert.Equal(new[] { "coral" }, Get<IPlayerPrefsService>().Data.collectionsInfo.requestedItems);
			Assert.Equal((false, 1), (model.HasPendingDelivery, Get<IGameStateService>().GameData.collection_inventory.items["pearl"]));
			Assert.True(game.RunUntil(() => (int?)game.Server.Player["collection_inventory"]["items"]["pearl"] == 1));
			Get<IPlayerPrefsService>().Save(data => data.collectionsInfo.requestedItems.Clear());
			model.ClearNewItems();
		}

		[Fact]
		public void JoiningAnOpenClubMakesItThePlayersClub()
		{
			var clubs = Get<AdventureClubsService>();
			Run<object>(clubs.CreateClub("Open Doors", "Come in", MembershipType.Open, "crest_3"));
			game.Server.Player["adventure_clubs"]["club_id"] = null;
			clubs.MyClubId = 0;

			Run<object>(clubs.SendJoinRequest(1, false));
			Assert.Equal((1, 1), (clubs.MyClubId, (int)game.Server.Player["adventure_clubs"]["club_id"]));
			var club = clubs.GetClub(1);
			Assert.Equal("Open Doors", club.Name);
			Run<object>(clubs.LeaveClub(club, new AdventureClubMemberModel { UID = Get<IPlayerPrefsService>().Auth.userId }));
		}

		[Theory]
		[InlineData(100, 100, 100, 40, 5, 5)]
		[InlineData(10, 100, 100, 10, 20, 20)]
		[InlineData(3, 2, 1, 3, 2, 1)]
		public void FriendPickerSplitsFiftyEightyTenTenAndFillsShortfallsInTurn(int active, int inactive, int invitable, int activeShown, int inactiveShown, int invitableShown)
		{
			var calculator = new MFSQuantitiesCalculator().SetRatios(new Ratios(0.8f, 0.1f, 0.1f)).SetQuantities(active, inactive, invitable);
			calculator.Calculate(50);
			Assert.Equal(new[] { activeShown, inactiveShown, invitableShown }, new[] { calculator.ActivePlayers, calculator.InactivePlayers, calculator.InvitablePlayers });
		}
	}
}
