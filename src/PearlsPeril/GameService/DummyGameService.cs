/*
 * Stands in for IGameService when no social platform is used. It reports unavailable and
 * unauthenticated, returns a null user id, and each call does nothing.
 */
using System;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace PearlsPeril.GameService
{
    public class DummyGameService : IGameService
    {
        public bool IsAvailable { get { return false; } }
        public bool IsAuthenticated { get { return false; } }
        public string UserIdentifier { get { return null; } }

        #region IGameService implementation
        /// <summary>
        /// The completion callback is never invoked.
        /// </summary>
        public void Authenticate(AuthenticationCompletion onCompletion) { }
        public void SignOut() { }
        public void LoadAchievements(Action<IAchievement[]> onSuccess) { }
        public void ReportProgressWithGameServiceId(string id, float percentage, Action onFailure) { }
        public void ShowAchievementsUI() { }
        #endregion
    }
}
