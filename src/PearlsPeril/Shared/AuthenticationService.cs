/*
 * Logs a player in by choosing one of eight login paths from three flags: whether Facebook and
 * device accounts are cached in player prefs, and whether a Facebook session is open. Every path
 * runs as a chain of Wooroutines. Each routine hands its result back by yielding the
 * StartResponseData last, and its caller reads that through ReturnValue. The routines share the
 * chosen platform, the cached auth records in playerPrefsService and the session id in
 * sessionService. They call backend init or Facebook init first, then setup, then start. Some
 * paths also decide whether the Facebook account can merge with device progress.
 */
namespace PearlsPeril.Shared
{
    using PearlsPeril.Environment;
    using Alsanor.MinMVC;
    using Alsanor.Coroutines;
    using System;
    using System.Collections;
    using UnityEngine;
    using PearlsPeril.GameState;
    using Alsanor.UnityFramework;
    using Alsanor.Services.ErrorAnalytics;
    using PearlsPeril.Localization;
    using PearlsPeril.Logging;
    using PearlsPeril.Login;
    using PearlsPeril.Backend;

    public class AuthenticationService : IAuthenticationService
    {
        [Inject]
        public IEnvironment environment;
        [Inject]
        public ILocalizationService localizationService;
        [Inject]
        public IPlayerPrefsService playerPrefsService;
        [Inject]
        public IBootstrapBackendService backendService;
        [Inject]
        public FacebookService facebookService;
        [Inject]
        public IWooroutineRunner wooroutineRunner;
        [Inject]
        public ISessionService sessionService;
        [Inject]
        public ISceneManager sceneManager;
        [Inject]
        public ILog log;

        /// <summary>
        /// Backing field for PlatformChosen; its setter writes the value through to player prefs.
        /// </summary>
        private LoginPlatform platformChosen;
        private bool _hasMergebleState;

        public AuthenticationService() { }

        public GameStateData GameData { get; private set; }

        public bool HasMergebleState
        {
            get { return _hasMergebleState; }
            private set { _hasMergebleState = value; }
        }

        /// <summary>
        /// Re-read from playerPrefsService on every access rather than cached here, so backend
        /// calls below use whatever record is current at that moment.
        /// </summary>
        private IAuthData Auth { get { return playerPrefsService.Auth; } }

        private LoginPlatform PlatformChosen
        {
            get { return platformChosen; }
            set
            {
                // Nothing is written when the value is unchanged, and prefs are saved only when
                // the stored string differs. For example, setting Device while prefs already hold
                // "Device" causes no save.
                if (platformChosen != value)
                {
                    platformChosen = value;

                    string platformChosenString = platformChosen.ToString();
                    if (playerPrefsService.Data.platformLoginSave != platformChosenString)
                    {
                        playerPrefsService.Save((PlayerPrefsData data) =>
                        {
                            data.platformLoginSave = platformChosenString;
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Public entry point; it wraps the whole login in a Wooroutine so callers can wait on it
        /// and read the StartResponseData.
        /// </summary>
        public Wooroutine<StartResponseData> Login()
        {
            return wooroutineRunner.StartWooroutine<StartResponseData>(LoginRoutine());
        }

        private IEnumerator LoginRoutine()
        {
            Wooroutine<StartResponseData> loginRoutine = DetermineLoginRoutine();
            yield return loginRoutine;
            // The chosen routine must have finished with a result; GameData is filled only from
            // its user part.
            GameData = loginRoutine.ReturnValue.user;

            log.Info(new object[] { "USER LOGGED IN. PLATFORM:", PlatformChosen, "| USER ID:", Auth.userId, "| DEVICE ID:", sessionService.DeviceUId });

            // The result is yielded before the error analytics updates, which run after it, once
            // the auth ids are settled.
            yield return loginRoutine.ReturnValue;

            Alsanor.Services.ErrorAnalytics.ErrorAnalytics.UpdateCustomUserId(sessionService.DeviceUId);
            Alsanor.Services.ErrorAnalytics.ErrorAnalytics.UpdateSbsInfo(sessionService.DeviceUId, Auth.userId);
        }

        private Wooroutine<StartResponseData> DetermineLoginRoutine()
        {
            log.Info(new object[] { "FACEBOOK CACHE: userId=" + playerPrefsService.FacebookAuth.userId + ", hasAccount=" + playerPrefsService.FacebookAuth.hasAccount });
            log.Info(new object[] { "DEVICE CACHE: userId=" + playerPrefsService.DeviceAuth.userId + ", hasAccount=" + playerPrefsService.DeviceAuth.hasAccount });
            
            // All three flags are read before any routine runs, so the case is fixed even though
            // the chosen routine later changes the cached auth.
            var havePrevFBAuth = playerPrefsService.FacebookAuth.hasAccount;
            var havePrevDeviceAuth = playerPrefsService.DeviceAuth.hasAccount;
            var haveFbSession = facebookService.HasOpenSession;
            IEnumerator coLogin;
            int caseNo = 0;
            // The eight branches cover every combination of the three flags, as numbered by
            // caseNo.
            if (!havePrevFBAuth && !havePrevDeviceAuth && !haveFbSession)
            {
                caseNo = 1;
                coLogin = AskForPlattformLogin(false);
            }
            //fbcache without fb session -> end fb session or login again
            else if (havePrevFBAuth && !havePrevDeviceAuth && !haveFbSession)
            {
                caseNo = 2;
                // Nothing is cached for either platform, so the player picks a platform with every
                // login option offered.
                coLogin = AskForPlattformLogin(true); //only allow fb login
            }
            else if (!havePrevFBAuth && havePrevDeviceAuth && !haveFbSession)
            {
                caseNo = 3;
                // A device account is cached and nothing for Facebook, so login goes straight to
                // the backend with no UI.
                coLogin = DeviceBackendLoginRoutine();
            }
            else if (havePrevFBAuth && !havePrevDeviceAuth && haveFbSession)
            {
                caseNo = 4;
                // A Facebook session is open and only a Facebook account is cached, so the
                // Facebook login runs without UI.
                coLogin = FacebookServiceLoginRoutine();
            }
            else if (havePrevFBAuth && havePrevDeviceAuth && !haveFbSession)
            {
                caseNo = 5;
                // Both accounts are cached but no Facebook session is open, so only the Facebook
                // option is offered, followed by the merge check.
                coLogin = AskForPlattformLoginAndLoadMergeScreen();
            }
            else if (havePrevFBAuth && havePrevDeviceAuth && haveFbSession)
            {
                //if logged into fb, jsut let that happen
                caseNo = 6;
                coLogin = FacebookLoginAndLoadMergeScreen();
            }
            else if (!havePrevFBAuth && havePrevDeviceAuth && haveFbSession)
            {
                caseNo = 7;
                coLogin = FacebookLoginAndLoadMergeScreen();
            }
            else if (!havePrevFBAuth && !havePrevDeviceAuth && haveFbSession)
            {
                caseNo = 8;
                coLogin = FacebookServiceLoginRoutine();
            }
            else
            {
                throw new Exception("Critical Error: No case found to login.");
            }

            log.Info(new object[] { "Login Case", caseNo });
            return wooroutineRunner.StartWooroutine<StartResponseData>(coLogin);
        }

        /// <summary>
        /// Logs in with the device account. It creates one through backend Init when none is
        /// cached, then runs setup and start.
        /// </summary>
        private IEnumerator DeviceBackendLoginRoutine()
        {
            // Setting the platform here also persists it, even if setup later fails and the login
            // is retried.
            PlatformChosen = LoginPlatform.Device;
            playerPrefsService.Save((PlayerPrefsData data) =>
            {
                data.hasDeviceProgress = true;
            });

            // Init returns a fresh user_id and token, which are stored as the device auth before
            // setup uses Auth.userId.
            if (!playerPrefsService.DeviceAuth.hasAccount)
            {
                var co = backendService.Init();
                yield return co;

                InitResponse initResponse = co.ReturnValue;
                playerPrefsService.UpdateAuth(playerPrefsService.DeviceAuth, initResponse.user_id, initResponse.token);
            }

            var coSetup = backendService.Setup(Auth.userId);
            yield return coSetup;

            SetupResponseData setupData = coSetup.ReturnValue;
            if (!string.IsNullOrEmpty(setupData.error))
            {
                // A merged device user is removed from both player prefs and the keychain. That
                // way, the retry below no longer sees a cached device account and picks a
                // different case.
                if (setupData.error == "user_merged")
                {
                    log.Info(new object[] { "USER MERGED. DELETING DEVICE USER!" });
                    playerPrefsService.DeleteAuth(playerPrefsService.DeviceAuth);
                    GZKeychainUnityBridge.DeleteDeviceAccount(environment.Config.sbsEnvironment);
                }
                // Any setup error restarts case selection from the current cached state. The
                // retry's result is passed up as this routine's result.
                var retryRoutine = DetermineLoginRoutine();
                yield return retryRoutine;
                yield return retryRoutine.ReturnValue;
                yield break;
            }

            //only update if setup creates new session, dont update if setup returns error
            SetSessionId(setupData.session_id);

            var coStart = backendService.Start();
            yield return coStart;

            StartResponseData gameData = coStart.ReturnValue;
            yield return gameData;
        }
        
        /// <summary>
        /// Logs in through the Facebook SDK first, then through the backend. Either kind of failure
        /// clears the cached Facebook auth.
        /// </summary>
        private IEnumerator FacebookServiceLoginRoutine()
		{
			var coFb = facebookService.Login(false, FacebookService.TRACKING_KEYS.auto.ToString());
			yield return coFb;

			FBResult fbResult = coFb.ReturnValue;
			// Any state other than SUCCESS counts as a failure, including ones that are not
			// errors.
			if (fbResult.State != FBResult.ResultState.SUCCESS)
			{
                log.Warn(new object[] { "Facebook Login Attempt has errors." });

                //couldnt login, remove fb data
                yield return Logout(true);

                //a eneral notification popup that says something went wrong on the FB side (not network, but fb) and restarts the app upon clicking continue
                sceneManager.LoadScene<GenericNotificationPopupRoot>(true, (GenericNotificationPopupRoot root) =>
                {
                    var popupParams = new GenericNotificationPopupParameters(
                                            localizationService.GetText("alert.general_facebook_error.title"),
                                            localizationService.GetText("alert.general_facebook_error.desc"),
                                            localizationService.GetText("alert.not_connected.button"),
                                            null, 
                                            GenericNotificationPopupParameters.WindowMode.Dialog);

                    root.Show(popupParams);
                    root.buttonClickedSignal.AddListener((i) =>
                    {
                        BootstrapRoot.Restart();
                    });
                }, true);

                //prevent running any further code
                while(true)
                {
                    yield return null;
                }
			}
            else
            {
                // Started as its own Wooroutine so that a failure shows up as HasError instead of
                // stopping this routine.
                var bfbCo = wooroutineRunner.StartWooroutine<StartResponseData>(FacebookBackendLoginRoutine());
                yield return bfbCo;
                if (bfbCo.HasError)
                {
                    log.Warn(new object[] { "fb backend error", bfbCo.Exception });

                    //couldnt login with fb after init, remove fb data
                    yield return Logout(true);
                    // Nothing is yielded after the restart, so this routine ends without a
                    // StartResponseData.
                    BootstrapRoot.Restart();
                }
                else
                {
                    yield return bfbCo.ReturnValue;
                }
            }
        }

        /// <summary>
        /// Backend side of the Facebook login. It expects the Facebook SDK to already have a
        /// logged-in user whose id is read below.
        /// </summary>
        private IEnumerator FacebookBackendLoginRoutine()
        {
            PlatformChosen = LoginPlatform.Facebook;

            var facebookUserId = facebookService.FacebookUser.id;

            // Must finish before FacebookSetup, because the init step stores the Facebook auth
            // token that setup relies on.
            yield return CallFacebookInitIfNecessary(facebookUserId);

            var coFbSetup = backendService.FacebookSetup(facebookUserId);
            yield return coFbSetup;
            SetupResponseData setupResponse = coFbSetup.ReturnValue;

            SetSessionId(setupResponse.session_id);

            var coStart = backendService.Start();
            yield return coStart;
            yield return coStart.ReturnValue;
        }

        private IEnumerator CallFacebookInitIfNecessary(string facebookUserId)
        {
            // Init runs only when the current auth belongs to another user or has no token. A
            // returning Facebook user with a stored token skips it.
            if (Auth.userId != facebookUserId || string.IsNullOrEmpty(Auth.tokenId))
            {
                var fbToken = facebookService.FacebookAccessToken;

                // The cached device user id is passed along with the Facebook id and token. The
                // response reports that device user's prestige.
                var coFbInit = backendService.FacebookInit(facebookUserId, fbToken, playerPrefsService.DeviceAuth.userId);
                yield return coFbInit;

                FacebookInitResponse fbInitResponse = coFbInit.ReturnValue;

                var deviceUserPrestige = fbInitResponse.dev_user_prestige;
                // A device user with zero prestige has nothing to merge, so its cached auth is
                // dropped.
                if (deviceUserPrestige == 0)
                {
                    playerPrefsService.DeleteAuth(playerPrefsService.DeviceAuth);
                }

                playerPrefsService.Save((PlayerPrefsData data) =>
                {
                    // Stored for OpenMergePopup, which reads it later in the same login.
                    data.deviceUserPrestige = deviceUserPrestige;
                });

                playerPrefsService.UpdateAuth(playerPrefsService.FacebookAuth, facebookUserId, fbInitResponse.token);
            }
        }

        private void SetSessionId(string sessionId)
        {
            sessionService.SessionId = sessionId;
        }

        /// <summary>
        /// Shows the login views and polls once per frame until the player picks a platform. It
        /// then runs the matching backend login.
        /// </summary>
        private IEnumerator AskForPlattformLogin(bool facebookOnly)
        {
            bool userSelectedPlatform = false;
            LoginRoot loginRootScene = sceneManager.Get<LoginRoot>();

            // The lambda both records the choice and sets the flag that ends the wait loop below.
            loginRootScene.PlatformChosen += 
                (chosen) => { HandlePlatformChosen(chosen); userSelectedPlatform = true; };

            loginRootScene.EnableLoginViews(facebookOnly);

            while (!userSelectedPlatform)
            {
                yield return null;
            }

            Wooroutine<StartResponseData> co = null;
            if (PlatformChosen == LoginPlatform.Facebook)
            {
                co = wooroutineRunner.StartWooroutine<StartResponseData>(FacebookBackendLoginRoutine());
            }
            else if (PlatformChosen == LoginPlatform.Device)
            {
                co = wooroutineRunner.StartWooroutine<StartResponseData>(DeviceBackendLoginRoutine());
            }
            else
            {
                // A choice other than Facebook or Device ends the routine without yielding a
                // result.
                yield break;
            }

            yield return co;
            yield return co.ReturnValue;
        }

        private IEnumerator AskForPlattformLoginAndLoadMergeScreen()
        {
            var gsCo = wooroutineRunner.StartWooroutine<StartResponseData>(AskForPlattformLogin(facebookOnly: true));
            yield return gsCo;

            // Reading user here assumes the login yielded a StartResponseData.
            OpenMergePopup(gsCo.ReturnValue.user.scenes_played);

            yield return gsCo.ReturnValue;
        }

        private IEnumerator FacebookLoginAndLoadMergeScreen()
        {
            var gsCo = wooroutineRunner.StartWooroutine<StartResponseData>(FacebookServiceLoginRoutine());
            yield return gsCo;

            OpenMergePopup(gsCo.ReturnValue.user.scenes_played);

            yield return gsCo.ReturnValue;
        }

        /// <summary>
        /// Only sets HasMergebleState. Both counts must be positive: for example, 5 scenes played
        /// with prestige 3 gives true, while either count at 0 gives false.
        /// </summary>
        private void OpenMergePopup(int scenesPlayedCount)
        {
            var deviceUserPrestigeCount = playerPrefsService.Data.deviceUserPrestige;
            log.Info(new object[] { "Mergeable State", scenesPlayedCount, deviceUserPrestigeCount, scenesPlayedCount > 0 && deviceUserPrestigeCount > 0 });
            HasMergebleState = scenesPlayedCount > 0 && deviceUserPrestigeCount > 0;
        }

        private void HandlePlatformChosen(LoginPlatform platform)
        {
            sceneManager.Get<LoginRoot>().PlatformChosen -= HandlePlatformChosen;
            PlatformChosen = platform;
        }

        /// <summary>
        /// With the flag set, the cached Facebook auth is deleted before the platform resets and
        /// the SDK logs out.
        /// </summary>
        public IEnumerator Logout(bool deleteLocalFacebookAuthenticationData = false)
        {
            if (deleteLocalFacebookAuthenticationData)
            {
                DeleteLocalFacebookData();
            }

            // Going through the setter also persists "None" to player prefs when it differs.
            PlatformChosen = LoginPlatform.None;
            yield return facebookService.Logout();
        }

        private void DeleteLocalFacebookData()
        {
            playerPrefsService.DeleteAuth(playerPrefsService.FacebookAuth);
        }
    }
}
