/*
 * Runs the game's Facebook features on the SDK: initialization, login with read and publish
 * permissions, loading the current user, profile pictures, friends, invitable friends and other
 * app users. Each public operation starts a Wooroutine over a private routine that ends by
 * yielding its result, which callers read as ReturnValue. Graph requests go through
 * WaitForFacebookApiCall with a callback that turns the SDK result into that value. Login or
 * FacebookUserSetup must succeed before the friend queries, which build their Graph paths from
 * FacebookUser.id. Granted permissions accumulate in grantedPermissionsCache and profile sprites
 * in spriteCacheDict.
 */
using Facebook.Unity;
using PearlsPeril.GameState;
using PearlsPeril.Localization;
using PearlsPeril.Logging;
using UnityEngine;
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using Alsanor.Coroutines;
using Alsanor.Core.Utilities;
using Alsanor.MinMVC;
using Alsanor.UguiExtensions.SpriteLibrary;
using Shared.Scripts.Rendering;

namespace PearlsPeril.Shared
{
    public class FacebookService : IFacebookService
    {
        [Inject]
        public IPlayerPrefsService playerPrefsService;

        [Inject]
        public IFacebookTrackingService fbTrackingService;

        [Inject]
        public IAdjustService adjustService;

        [Inject]
        public PPDownloadService ppDownloadService;

        [Inject]
        public FacebookRequestService facebookRequestService;

        [Inject]
        public ILocalizationService localizationService;

        [Inject]
        public IWooroutineRunner wooroutineRunner;

        [Inject]
        public ISpriteLibraryService spriteLibraryService;

        [Inject]
        public IFacebookApiHelper facebookApiHelper;

        [Inject]
        public IJsonParser jsonParser;

        [Inject]
        public ILog log;

        /// <summary>
        /// Set by ProcessUserDataCallback on a successful user request and cleared by Logout,
        /// together with the access token.
        /// </summary>
        public FBUser FacebookUser { get; private set; }
        public FBPreferredCurrency PreferredCurrency { get; private set; }
        public string FacebookAccessToken { get; private set; }

        /// <summary>
        /// A user object without an id does not count as user data.
        /// </summary>
        public bool HasUserData => FacebookUser != null && !string.IsNullOrEmpty(FacebookUser.id);
        public bool HasOpenSession => FB.IsLoggedIn;

        /// <summary>
        /// Applied to FB.GraphApiVersion in Init, before the SDK is initialized.
        /// </summary>
        private string GRAPH_API_VERSION = "v2.9";

        /// <summary>
        /// On "hd" devices this reads
        /// "/me?fields=id,name,first_name,picture.height(256).width(256)".
        /// </summary>
        private string GRAPH_USER = "/me?fields=id,name,first_name," + PictureGraphParams;
        /// <summary>
        /// Filled with user id, page size and offset; the first page for user 123 starts
        /// "/123/friends?limit=500&amp;offset=0".
        /// </summary>
        private string GRAPH_FRIENDS = "/{0}/friends?limit={1}&offset={2}&fields=id,name,first_name," + PictureGraphParams;
        private string GRAPH_INVITABLE_FRIENDS = "/{0}/invitable_friends?limit={1}&fields=id,name,first_name";
        /// <summary>
        /// "ids" takes a comma-separated list, and the response is an object keyed by user id,
        /// which ProcessAppUserInfoCallback flattens into a list.
        /// </summary>
        private string GRAPH_APP_USER_INFO = "/?ids={0}&fields=id,first_name,name," + PictureGraphParams;
        private string GRAPH_PICTURE = "/{0}/picture?width={1}&height={1}";

        /// <summary>
        /// Page size for the friends list; MAX_INVITABLES caps the single invitable-friends
        /// request.
        /// </summary>
        private const int RESULTS_PER_PAGE = 500;
        private const int MAX_INVITABLES = 50;
        private const string GRAPH_PERMISSIONS = "/me/permissions";

        private readonly List<string> requiredReadPermissions = new List<string> { "email", "user_friends" };
        private readonly List<string> requiredPublishPermissions = new List<string> { "publish_actions" };
        /// <summary>
        /// Entries are only ever added; HasRequiredReadPermissions and
        /// HasRequiredPublishPermissions read it.
        /// </summary>
        private readonly List<string> grantedPermissionsCache = new List<string>();
        /// <summary>
        /// Keyed by user id. Silhouette sprites are stored here too, so users without pictures need
        /// no request.
        /// </summary>
        private readonly Dictionary<string, Sprite> spriteCacheDict = new Dictionary<string, Sprite>();

        private static string _pictureGraphParams;
        /// <summary>
        /// Built on first read and kept for the process, so the resolution seen at that moment
        /// fixes the size. Because the instance field initializers above read it, the first
        /// FacebookService construction builds it.
        /// </summary>
        private static string PictureGraphParams
        {
            get
            {
                if (_pictureGraphParams.IsNullOrEmpty())
                {
                    int pictureSize = PictureSize;
                    _pictureGraphParams = string.Format("picture.height({0}).width({1})", pictureSize, pictureSize);
                }

                return _pictureGraphParams;
            }
        }

        /// <summary>
        /// 256 pixels when the device resolution is "hd", otherwise 128.
        /// </summary>
        public static int PictureSize => PPAdapters.Device.Resolution == "hd"
                                            ? 256
                                            : 128;

        /// <summary>
        /// Constant true, so Init's guard never returns early.
        /// </summary>
        public bool FacebookAvailable => true;

        public void Init()
        {
            if (!FacebookAvailable)
                return;

            FB.GraphApiVersion = GRAPH_API_VERSION;

            if (!FB.IsInitialized)
                this.facebookApiHelper.PerformInitCall(InitCallback, this.OnHideUnity);
            else
                FB.ActivateApp();

            AndroidJNIHelper.debug = false;
        }

        /// <summary>
        /// Pauses the game while the SDK covers it (isGameShown false) and resumes it when the game
        /// is shown again.
        /// </summary>
        private void OnHideUnity(bool isGameShown)
        {
            Time.timeScale = isGameShown ? 1 : 0;
        }

        /// <summary>
        /// The exception is thrown inside the SDK's init callback when initialization failed.
        /// </summary>
        private void InitCallback()
        {
            if (FB.IsInitialized)
                FB.ActivateApp();
            else
                throw new Exception("Failed to Initialize the Facebook SDK");

            AndroidJNIHelper.debug = false;
        }

        /// <summary>
        /// Polls every frame until the SDK reports no login, then clears the user and sets the
        /// token to an empty string. Cached permissions and sprites are kept.
        /// </summary>
        public IEnumerator Logout()
        {
            FB.LogOut();

            while (HasOpenSession)
                yield return null;

            FacebookUser = null;
            FacebookAccessToken = string.Empty;
        }

        public Wooroutine<FBResult> FacebookUserSetup()
        {
            return wooroutineRunner.StartWooroutine<FBResult>(GetUserDataRoutine());
        }

        public Wooroutine<FBResult> Login(bool forceLogin = false, string trackingId = null)
        {
            return wooroutineRunner.StartWooroutine<FBResult>(MainLoginRoutine(forceLogin, trackingId));
        }

        /// <summary>
        /// With no open session, or when forced, the login dialog runs directly. Otherwise the
        /// granted permissions are queried first, and the dialog runs only if the read permissions
        /// are missing. Either way, user data is then loaded, and the final result comes from that
        /// request.
        /// </summary>
        private IEnumerator MainLoginRoutine(bool forceLogin, string trackingId = null)
        {
            bool mustLogin = !HasOpenSession || forceLogin;
            FBResult fbResult;

            if (mustLogin)
            {
                var loginCo = wooroutineRunner.StartWooroutine<FBResult>(FacebookLoginRoutine());
                yield return loginCo;

                fbResult = loginCo.ReturnValue;
            }
            else
            {
                var permCo = wooroutineRunner.StartWooroutine<FBResult>(GetUserPermissionsRoutine());
                yield return permCo;

                fbResult = permCo.ReturnValue;

                // A failed permission query ends the login with that error, without showing the
                // dialog.
                if (fbResult.State == FBResult.ResultState.ERROR)
                {
                    yield return fbResult;
                    yield break;
                }

                // If email or user_friends is missing from the cache, the login dialog reopens to
                // ask for it again.
                if (!HasRequiredReadPermissions())
                {
                    var permLoginCo = wooroutineRunner.StartWooroutine<FBResult>(FacebookLoginRoutine());
                    yield return permLoginCo;

                    fbResult = permLoginCo.ReturnValue;
                }
            }

            // A cancelled or failed login skips loading user data and is returned as it is.
            // Success therefore requires both the login and the user-data request to succeed.
            if (fbResult == null || fbResult.State == FBResult.ResultState.SUCCESS)
            {
                Wooroutine<FBResult> processUserDataCo = wooroutineRunner.StartWooroutine<FBResult>(GetUserDataRoutine());
                yield return processUserDataCo;
                fbResult = processUserDataCo.ReturnValue;
            }

            // The publish flag passed to tracking reflects the permission cache at this point.
            if (fbResult.State == FBResult.ResultState.SUCCESS)
            {
                fbTrackingService.TrackLogin(trackingId, HasRequiredPublishPermissions());
                adjustService.Track(adjustService.AdjustAppConfig.facebookLogin);
            }

            yield return fbResult;
        }

        /// <summary>
        /// Opens the SDK read-permission login and polls each frame until its callback stores a
        /// result. On success, the current token's permissions join the cache.
        /// </summary>
        private IEnumerator FacebookLoginRoutine()
        {
            FBResult fbResult = null;
            FB.LogInWithReadPermissions(requiredReadPermissions, (ILoginResult result) => fbResult = new FBResult(result));

            while (fbResult == null)
                yield return null;

            if (fbResult.State == FBResult.ResultState.SUCCESS)
                AddFacebookPermissions(AccessToken.CurrentAccessToken.Permissions);

            yield return fbResult;
        }

        private IEnumerator GetUserDataRoutine()
        {
            WaitForFacebookApiCall<FBResult> apiCall = new WaitForFacebookApiCall<FBResult>(facebookApiHelper,
                                                                                            GRAPH_USER, HttpMethod.GET,
                                                                                            ProcessUserDataCallback);
            yield return apiCall;

            yield return apiCall.Result;
        }

        private FBResult ProcessUserDataCallback(IResult result)
        {
            FBResult fbResult = new FBResult(result);

            // On failure, the previous FacebookUser and access token stay as they were.
            if (fbResult.State == FBResult.ResultState.SUCCESS)
            {
                FacebookUser = jsonParser.ToObject<FBUser>(result.RawResult);
                FacebookAccessToken = AccessToken.CurrentAccessToken.TokenString;
            }

            return fbResult;
        }

        public Wooroutine<Sprite> GetFacebookUserPicture(string userId, bool cacheSpriteInMemory = true)
        {
            return wooroutineRunner.StartWooroutine<Sprite>(DownloadPictureRoutine(userId, cacheSpriteInMemory));
        }

        /// <summary>
        /// Cached sprites return without a request, including silhouettes pre-cached by
        /// ProcessFriendsListCallback. Otherwise the picture is requested; a silhouette result or a
        /// sprite creation failure yields the silhouette sprite, the latter with a warning.
        /// Whichever sprite results is cached when cacheSpriteInMemory is true.
        /// </summary>
        private IEnumerator DownloadPictureRoutine(string userId, bool cacheSpriteInMemory)
        {
            if (IsSpriteCached(userId))
            {
                yield return spriteCacheDict[userId];
                yield break;
            }

            string graphCall = string.Format(GRAPH_PICTURE, userId, PictureSize.ToString());

            WaitForFacebookApiCall<FBProfilePictureResult> apiCall = new WaitForFacebookApiCall<FBProfilePictureResult>(facebookApiHelper,
                                                                                                                         graphCall, HttpMethod.GET,
                                                                                                                         ProcessProfilePictureCallback);
            yield return apiCall;

            Sprite sprite;

            if (apiCall.Result.useSilhouette)
            {
                sprite = GetFacebookSilhouetteSprite();
            }
            else
            {
                try
                {
                    sprite = SpriteUtils.Create(apiCall.Result.texture);
                }
                catch (Exception e)
                {
                    sprite = GetFacebookSilhouetteSprite();
                    log.Warn("Facebook Picture exception: ", e);
                }
            }

            if (cacheSpriteInMemory)
                spriteCacheDict[userId] = sprite;
            yield return sprite;
        }

        /// <summary>
        /// Matches one fixed 8x8 texture: 192 raw bytes, of which 40 are 0 and 152 are 255, so
        /// every byte is one of those two values. A match is treated as having no picture.
        /// </summary>
        private bool IsUnityQuestionMarkTexture(Texture2D texture)
        {
            if (texture.width == 8 && texture.height == 8)
            {
                byte[] textureData = texture.GetRawTextureData();
                if (textureData.Count(x => x == 0) == 40)
                {
                    if (textureData.Count(x => x == 255) == 152 && textureData.Length == 192)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Any non-success result, or the texture matched above, yields useSilhouette; otherwise
        /// the downloaded texture is passed on.
        /// </summary>
        private FBProfilePictureResult ProcessProfilePictureCallback(IGraphResult result)
        {
            FBProfilePictureResult pictureResult = new FBProfilePictureResult();
            FBResult fbResult = new FBResult(result);

            if (fbResult.State == FBResult.ResultState.SUCCESS)
            {
                if (IsUnityQuestionMarkTexture(result.Texture))
                {
                    pictureResult.useSilhouette = true;
                    return pictureResult;
                }

                pictureResult.texture = result.Texture;
                return pictureResult;
            }

            pictureResult.useSilhouette = true;

            return pictureResult;
        }

        public Sprite GetFacebookSilhouetteSprite()
        {
            var library = spriteLibraryService.Get(SpriteLibraryId.FacebookPictures);
            return library.FindSprite("fb_user");
        }

        private bool IsSpriteCached(string userId)
        {
            return spriteCacheDict.ContainsKey(userId);
        }

        public Wooroutine<List<FBUser>> GetFriendsList()
        {
            return wooroutineRunner.StartWooroutine<List<FBUser>>(GetFriendsListRoutine());
        }

        /// <summary>
        /// Pages through friends using an offset equal to the number already collected, with at
        /// most two requests. Example: a full first page of 500 gives offset 500 for the second
        /// request, so at most 1000 friends come back. The loop stops early on an empty or failed
        /// page. It also stops when the page's last user equals the last one already collected,
        /// meaning the same page came back.
        /// </summary>
        private IEnumerator GetFriendsListRoutine()
        {
            List<FBUser> fbList = new List<FBUser>();
            int maxAttempts = 2;      // 2 attempts at most...

            while (maxAttempts > 0)
            {
                string graphCall = string.Format(GRAPH_FRIENDS, FacebookUser.id, RESULTS_PER_PAGE, fbList.Count);
                WaitForFacebookApiCall<FBUserContainer> apiCall = new WaitForFacebookApiCall<FBUserContainer>(facebookApiHelper,
                                                                                                              graphCall, HttpMethod.GET,
                                                                                                              ProcessFriendsListCallback);
                yield return apiCall;

                var userContainer = apiCall.Result.data;

                if (userContainer.IsNullOrEmptyCollection() ||
                    !fbList.IsNullOrEmptyCollection() && fbList[fbList.Count - 1].Equals(userContainer[userContainer.Count - 1]))
                    break;

                fbList.AddRangeElementsIfNotAlreadyPresent(userContainer);
                --maxAttempts;
            }

            yield return fbList;
        }

        public Wooroutine<List<FBUser>> GetAppUsers(List<string> appUserIds)
        {
            return wooroutineRunner.StartWooroutine<List<FBUser>>(GetAppUsersRoutine(appUserIds));
        }

        /// <summary>
        /// Requests all ids in one call. For each requested id missing from the answer, it fetches
        /// picture data one id at a time. If a url comes back, it adds a placeholder user carrying
        /// the localized default name. Ids with neither a user nor a url are left out of the list.
        /// </summary>
        private IEnumerator GetAppUsersRoutine(List<string> appUserIds)
        {
            string graphCall = string.Format(GRAPH_APP_USER_INFO, appUserIds.ToCommaSeparateList());
            WaitForFacebookApiCall<List<FBUser>> apiCall = new WaitForFacebookApiCall<List<FBUser>>(facebookApiHelper,
                                                                                                    graphCall, HttpMethod.GET,
                                                                                                    ProcessAppUserInfoCallback);
            yield return apiCall;

            List<FBUser> fbList = apiCall.Result;
            var defaultUserKey = localizationService.GetText("popup.families.default_user");
            var ids = appUserIds.GetEnumerator();

            while (ids.MoveNext())
            {
                string userId = ids.Current;
                FBUser fbUser = fbList.Find(user => user.id == userId);

                if (fbUser == null)
                {
                    Wooroutine<FBUserPicture> co = GetPictureData(userId);
                    yield return co;

                    if (co.ReturnValue.url != null)
                    {
                        fbList.Add(new FBUser()
                        {
                            first_name = defaultUserKey,
                            name = defaultUserKey,
                            id = userId,
                            picture = new FBUserPictureContainer() { data = co.ReturnValue }
                        });
                    }
                }
            }

            yield return fbList;
        }

        private Wooroutine<FBUserPicture> GetPictureData(string userId)
        {
            // With "&redirect=false" the Graph picture endpoint answers with JSON picture data
            // instead of the image, and ProcessPictureInfoCallback parses that JSON.
            string graphCall = string.Format(GRAPH_PICTURE + "&redirect=false", userId, PictureSize.ToString());
            return this.wooroutineRunner.StartWooroutine<FBUserPicture>(this.GetPictureDataRoutine(graphCall));
        }

        private IEnumerator GetPictureDataRoutine(string graphCall)
        {
            WaitForFacebookApiCall<FBUserPicture> apiCall = new WaitForFacebookApiCall<FBUserPicture>(facebookApiHelper,
                                                                                                      graphCall, HttpMethod.GET,
                                                                                                      ProcessPictureInfoCallback);
            yield return apiCall;

            yield return apiCall.Result;
        }

        /// <summary>
        /// Takes the first value of the parsed top-level object as the picture. On failure, or when
        /// ResultDictionary is null, it returns an empty picture with a null url, which
        /// GetAppUsersRoutine treats as not found.
        /// </summary>
        private FBUserPicture ProcessPictureInfoCallback(IGraphResult result)
        {
            FBResult fbResult = new FBResult(result);
            FBUserPicture fbUserPicture = new FBUserPicture();

            if (fbResult.State == FBResult.ResultState.SUCCESS)
            {
                if (result.ResultDictionary != null)
                {
                    var dict = jsonParser.ToObject<Dictionary<string, FBUserPicture>>(result.RawResult);
                    fbUserPicture = dict.Values.First();
                    return fbUserPicture;
                }
            }
            else
            {
                log.Warn("Facebook Error", fbResult.State, fbResult.Error, result.RawResult);
            }

            return fbUserPicture;
        }

        /// <summary>
        /// The response is keyed by user id, so its values form the list; any failure yields an
        /// empty list.
        /// </summary>
        private List<FBUser> ProcessAppUserInfoCallback(IGraphResult result)
        {
            FBResult fbResult = new FBResult(result);

            if (fbResult.State == FBResult.ResultState.SUCCESS)
            {
                if (result.ResultDictionary != null)
                {
                    var dict = jsonParser.ToObject<Dictionary<string, FBUser>>(result.RawResult);
                    return dict.Values.ToList();
                }
            }
            else
            {
                log.Warn("Facebook Error", fbResult.State, fbResult.Error, result.RawResult);
            }

            return new List<FBUser>();
        }

        public Wooroutine<List<FBUser>> GetInvitableFriendsList()
        {
            // A single request limited to MAX_INVITABLES, with no paging.
            string graphCall = string.Format(GRAPH_INVITABLE_FRIENDS, FacebookUser.id, MAX_INVITABLES);
            return wooroutineRunner.StartWooroutine<List<FBUser>>(GetInvitablesListRoutine(graphCall));
        }

        private IEnumerator GetInvitablesListRoutine(string graphCall)
        {
            WaitForFacebookApiCall<FBUserContainer> apiCall = new WaitForFacebookApiCall<FBUserContainer>(facebookApiHelper,
                                                                                                          graphCall, HttpMethod.GET,
                                                                                                          ProcessFriendsListCallback);
            yield return apiCall;

            // A failed request's container has no data, which becomes an empty list here.
            List<FBUser> fbList = apiCall.Result.data.IsNullOrEmptyCollection() ? new List<FBUser>()
                                                                                : apiCall.Result.data;
            yield return fbList;
        }

        /// <summary>
        /// Besides parsing, it stores the silhouette sprite for each friend without a real picture,
        /// so later DownloadPictureRoutine calls for those friends skip the request. On failure it
        /// returns a container whose data is left unset.
        /// </summary>
        private FBUserContainer ProcessFriendsListCallback(IGraphResult result)
        {
            FBResult fbResult = new FBResult(result);

            if (fbResult.State == FBResult.ResultState.SUCCESS)
            {
                if (result.ResultDictionary != null)
                {
                    FBUserContainer container = jsonParser.ToObject<FBUserContainer>(result.RawResult);

                    foreach (var user in container.data)
                    {
                        if (user.picture == null || user.picture.data == null || user.picture.data.is_silhouette)
                        {
                            spriteCacheDict[user.id] = GetFacebookSilhouetteSprite();
                        }
                    }

                    return container;
                }
            }
            else
            {
                log.Warn("Facebook Error", fbResult.State, fbResult.Error, result.RawResult);
            }

            return new FBUserContainer();
        }

        public Wooroutine<FBResult> AskPublishPermissions()
        {
            return wooroutineRunner.StartWooroutine<FBResult>(AskPublishPermissionsRoutine());
        }

        /// <summary>
        /// On success, the token's permissions join the cache, and the declined flag is saved if
        /// publish_actions is still missing. A cancel also saves the flag, while an error changes
        /// nothing.
        /// </summary>
        private IEnumerator AskPublishPermissionsRoutine()
        {
            FBResult fbResult = null;
            FB.LogInWithPublishPermissions(requiredPublishPermissions, result => fbResult = new FBResult(result));

            while (fbResult == null)
                yield return null;

            if (fbResult.State == FBResult.ResultState.SUCCESS)
            {
                AddFacebookPermissions(AccessToken.CurrentAccessToken.Permissions);

                if (!HasRequiredPublishPermissions())
                    SetUserDeclinedFacebookPublishPermissions();
            }
            else if (fbResult.State == FBResult.ResultState.CANCELLED)
            {
                SetUserDeclinedFacebookPublishPermissions();
            }

            yield return fbResult;
        }

        /// <summary>
        /// No callback is passed, so the raw result becomes an FBResult. On success the body is
        /// parsed and its granted entries join the cache.
        /// </summary>
        private IEnumerator GetUserPermissionsRoutine()
        {
            WaitForFacebookApiCall<FBResult> apiCall = new WaitForFacebookApiCall<FBResult>(facebookApiHelper, GRAPH_PERMISSIONS, HttpMethod.GET);
            yield return apiCall;

            if (apiCall.Result.State == FBResult.ResultState.SUCCESS)
            {
                var result = jsonParser.ToObject<FBPermissionResult>(apiCall.Result.RawResult);
                AddFacebookPermissions(result);
            }

            yield return apiCall.Result;
        }

        /// <summary>
        /// Only entries whose status is "granted" are added; a "declined" user_friends entry, for
        /// example, is skipped.
        /// </summary>
        private void AddFacebookPermissions(FBPermissionResult permissions)
        {
            grantedPermissionsCache.AddRangeElementsIfNotAlreadyPresent(
                permissions.data.Where(p => p.status.Equals("granted")).Select(p => p.permission).ToList()
            );
        }

        private void AddFacebookPermissions(IEnumerable<string> permissions)
        {
            grantedPermissionsCache.AddRangeElementsIfNotAlreadyPresent(permissions);
        }

        /// <summary>
        /// Intersect yields distinct items, so the count equals the required count only when every
        /// required permission is cached. Example: a cache of {email, public_profile} gives 1 of 2,
        /// so the result is false.
        /// </summary>
        private bool HasRequiredReadPermissions()
        {
            var result = grantedPermissionsCache.Intersect(requiredReadPermissions);
            return result.Count() == requiredReadPermissions.Count;
        }

        private bool HasRequiredPublishPermissions()
        {
            var result = grantedPermissionsCache.Intersect(requiredPublishPermissions);
            return result.Count() == requiredPublishPermissions.Count;
        }

        private void SetUserDeclinedFacebookPublishPermissions()
        {
            playerPrefsService.Save(data => data.playerData.hasDeclinedFacebookPublishPermissions = true,
                                    false);
        }

        public enum TRACKING_KEYS
        {
            friends_bar,
            home,
            auto,
            save_progress,
            settings,
            mfs
        }
    }
}
