/*
 * Offers the Facebook login popup once the player qualifies. IsPending reports whether the popup
 * is due. Trigger loads the popup, waits for it to close, and then dispatches CompletedSignal.
 */
using PearlsPeril.Shared;
using PearlsPeril.Island;
using Alsanor.TriggerManager;
using PearlsPeril.GameState;
using PearlsPeril.GameStateServices;
using System.Collections;
using UnityEngine;
using Random = UnityEngine.Random;

namespace PearlsPeril.Shared {
  public class FacebookLoginTrigger : ATrigger {
    [Alsanor.MinMVC.Inject]
    public IPlayerPrefsService playerPrefsService;
    [Alsanor.MinMVC.Inject]
    public FacebookService facebookService;
    [Alsanor.MinMVC.Inject]
    public SessionService sessionService;
    [Alsanor.MinMVC.Inject]
    public IGameStateService gameDataService;
    [Alsanor.MinMVC.Inject]
    public ISceneService sceneService;

    public override void Trigger() {

      StartCoroutine(ShowFacebookLoginRoutine());
    }

    /// <summary>
    /// True only when all five hold: more than one session, the seen-popup flag not yet set, no
    /// Facebook user data, sessionService reporting the island as seen, and chapter two or later
    /// unlocked.
    /// </summary>
    public override bool IsPending {
      get {
        bool isSessionCountHigherOne = gameDataService.GameData.session_count > 1;
        bool hasntSeenFacebookLoginPopup = !playerPrefsService.Data.playerData.hasSeenFacebookLoginPopup;
        bool hasntYetLoggedInWithFacebook = !facebookService.HasUserData;
        bool hasBeenIsland = sessionService.islandSeen;
        bool reachedUnlockedChapterTwo = sceneService.LastUnlockedChapterNumber >= 2;
        return isSessionCountHigherOne
          && hasntSeenFacebookLoginPopup
          && hasntYetLoggedInWithFacebook
          && hasBeenIsland
          && reachedUnlockedChapterTwo;

      }
    }

    IEnumerator ShowFacebookLoginRoutine() {
      yield return TriggerManager.LoadAndWaitPopup<FbLoginUIRoot>();
      CompletedSignal.Dispatch();
    }
  }
}
