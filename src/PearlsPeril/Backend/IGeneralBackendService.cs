/*
 * Declares the general server calls on top of IBackendService. They cover HO scene start, finish
 * and highscores, chapter and puzzle progress, purchases, mission and achievement claims, events,
 * gifts, receipts, booster tokens and reservations. Calls that return a Wooroutine yield a typed
 * response or a bool that a caller can wait on inside a coroutine. The void calls give the caller
 * nothing to wait on.
 */
namespace PearlsPeril.Backend
{
    using GameState;
    using Shop;
    using Alsanor.Coroutines;
    using System.Collections.Generic;
    using Config;

    public interface IGeneralBackendService : IBackendService
    {
        Wooroutine<HOSceneStartResponse> HOSceneStart( string sceneId );
        /// <summary>
        /// rewards and eventData default to null, so a caller may report a finish with only the
        /// scene id and the two scores.
        /// </summary>
        void HOSceneFinish( string sceneId, int score, int masteryScore,
                            List<Resource> rewards = null, HOSceneEventData eventData = null );
        /// <summary>
        /// Takes the friends' ids alongside the scene id and yields the same response type as
        /// TournamentHOSceneHighscores.
        /// </summary>
        Wooroutine<HOSceneHighscoreResponse> HOSceneHighscores( string sceneId, List<string> friendsFbIds );
        void UnlockChapter( string chapterId );
        void FinishJournalPuzzle( string chapterId );
        Wooroutine<bool> FinishDailyPuzzle(string sceneId, int day, string materialRewardName, string randomRewardId);
        void Buy( int materialId, int amount );
        Wooroutine<RewardUserResponse> VideoAdsRewardUser( string reward, int amount );
        void MissionClaim( int missionId );
        void AchievementClaim(string achievementId);
        void EventIntroShown( string eventId );
        void EventFinish( string eventId );
        Wooroutine<GiftRedeemResponse> RedeemGift( string giftId );
        /// <summary>
        /// Takes the store transaction together with both the product and its configured
        /// counterpart, and yields a VerifyReceiptResponse.
        /// </summary>
        Wooroutine<VerifyReceiptResponse> VerifyReceipt( Transaction transaction, Product product, ConfiguredProduct configuredProduct );
        Wooroutine<EnergyPurchaseResponse> PurchaseEnergy( EnergyShop.EnergyProductCardType type, int uid );
        Wooroutine<bool> PurchasePurposePack( int configId );
        Wooroutine<bool> PurchaseBoosterToken( string item, int utc_offset );
        Wooroutine<BoosterTokenResponseData> ActivateBoosterToken( string boosterTokenId, bool didWatchAd );
        void CompleteIslandExpansionTutorial( );
        void PurchaseFlightCrew( string chapterId );
        void StartFlightCrewTimer( string chapterId );
        /// <summary>
        /// Sends the reservations and tracking parameters with the product id; the bool result is
        /// what the caller can wait on.
        /// </summary>
        Wooroutine<bool> MakeReservation( string productId, List<ResourceEntry> reservations, Dictionary<string, object> trackingParams );
    }
}
