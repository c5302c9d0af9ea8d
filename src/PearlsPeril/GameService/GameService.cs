using System;
using Alsanor.MinMVC;
using PearlsPeril.Shared;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using PearlsPeril.Logging;

namespace PearlsPeril.GameService
{
    public class GameService : IGameService
    {
        [Inject]
        public SessionService sessionService;

        [Inject]
        public ILog log;

        private ILocalUser LocalUser { get { return Social.localUser; } }

        public bool IsAvailable { get { return Social.Active != null; } }
        public bool IsAuthenticated { get { return LocalUser.authenticated; } }
        public string UserIdentifier { get { return LocalUser.id; } }

#region Authntication

       /// <summary>
       /// Perform user authentication with the social platform.
       /// The authentication prompt may not be displayed if the user is not logged in to the device
       /// e.g. The user is not logged in to Google Play Games or Apple Game Center.
       /// After successfull authentication the listener will be informed.
       /// If the user is not authenticated the Achievement and Leaderboards API will fail silently.
       /// </summary>
       /// <param name="onCompletion">
       /// The authentication listener that is informed on authentication state changes.
       /// If null the authentication state change event will not be reported.
       /// </param>
        public void Authenticate(AuthenticationCompletion onCompletion)
        {
            // In both early exits the callback runs synchronously, before Authenticate returns.
            if(IsAvailable == false)
            {
                if (onCompletion != null)
                {
                    onCompletion(false);
                }

                return;
            }

            if (IsAuthenticated == true)
            {
                if (onCompletion != null)
                {
                    onCompletion(true);
                }

                return;
            }

            if (onCompletion != null)
            {
                // An empty handler is passed when onCompletion is null, so the platform always
                // receives a callback.
                Social.localUser.Authenticate((bool success) => onCompletion(success));
            }
            else
            {
                Social.localUser.Authenticate((bool success) => { });
            }
        }
            

#endregion  // Authentication

        /// <summary>
        /// Signs the user out of Google Play Games.
        /// </summary>
        public void SignOut()
        {
            // Calls the Google Play Games plugin directly, whatever Social.Active is.
            GooglePlayGames.PlayGamesPlatform.Instance.SignOut();
        }

#region Leaderboards and Achievements

        /// <summary>
        /// Loads the achievements defined for the game from the social platform.
        /// The achievement data is <b>not</b> very large and it's often ok to cache this data
        /// for a reasonable amount of time.
        /// </summary>
        /// <param name="onSuccess">
        /// Callback for success loading achievements
        /// </param>
        public void LoadAchievements(Action<IAchievement[]> onSuccess)
        {
            // When the platform is unavailable, the user is unauthenticated or the list is empty,
            // onSuccess is never called. Callers must not wait on it.
            if (IsAvailable == false || IsAuthenticated == false)
            {
                return;
            }

            Social.LoadAchievements((IAchievement[] achievements) =>
            {
                if (achievements != null && achievements.Length > 0)
                {
                    onSuccess(achievements);
                }
            });
        }

        public void ReportProgressWithGameServiceId(string id, float percentage, Action onFailure)
        {
            if (IsAvailable == false || IsAuthenticated == false)
            {
                return;
            }

            // onFailure runs only when the platform reports failure. Skipped calls above report
            // nothing.
            Social.ReportProgress(id, percentage, (bool success) =>
            {
                if(!success)
                {
                    string message = string.Format("Couldn't report progress for achievement [{0}]/[{1}].", id, percentage);
                    log.Warn(message);
                    if (onFailure != null) onFailure.Invoke();
                }
            });
        }

        public void ShowAchievementsUI()
        {
            // Set before opening the platform UI, which takes focus from the app, so that
            // returning to the game is handled by the override.
            sessionService.OverrideNecessaryRestart = true;
            Social.ShowAchievementsUI();
        }

#endregion  // Leaderboards and Achievements     
    }
}
