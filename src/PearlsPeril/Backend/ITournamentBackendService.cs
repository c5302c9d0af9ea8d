/*
 * Declares the tournament server calls on top of IBackendService; each returns a Wooroutine, so
 * callers can wait for scene start and finish, highscores, ticket purchase and results.
 */
namespace PearlsPeril.Backend
{
    using Config;
    using Alsanor.Coroutines;
    using System.Collections.Generic;

    public interface ITournamentBackendService : IBackendService
    {
        Wooroutine<bool> TournamentHOSceneStart( string tournamentId, bool fromVideoAd );
        Wooroutine<bool> TournamentHOSceneFinish( string tournamentId, int score );
        Wooroutine<HOSceneHighscoreResponse> TournamentHOSceneHighscores(string tournamentId, List<string> friendsFbIds);
        Wooroutine<bool> PurchaseTicket( PackConfigEntry config );
        /// <summary>
        /// Takes the tournament id as an int, while the other calls here take it as a string.
        /// </summary>
        Wooroutine<TournamentResultsResponseData> TournamentResult( int tournamentId, List<string> friendIds );
    }
}
