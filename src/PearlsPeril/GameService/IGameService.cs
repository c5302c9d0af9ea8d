/*
 * Declares a game-service sign-in wrapper: authentication with a bool completion callback,
 * sign-out, loading achievements as Unity IAchievement values, reporting progress and showing the
 * achievements UI.
 */
namespace PearlsPeril.GameService
{
    using UnityEngine.SocialPlatforms;
    using System;

    public delegate void AuthenticationCompletion(bool success);

    public interface IGameService
    {
        bool IsAvailable { get; }
        bool IsAuthenticated { get; }
        string UserIdentifier { get; }
        void Authenticate(AuthenticationCompletion onCompletion);
        void SignOut();
        void LoadAchievements(Action<IAchievement[]> onSuccess);
        /// <summary>
        /// Takes only a parameterless failure callback; no success callback is passed.
        /// </summary>
        void ReportProgressWithGameServiceId(string id, float percentage, Action onFailure);
        void ShowAchievementsUI();
    }
}
