/*
 * Shows a Facebook profile picture in the Image on the same object, either by user id directly or
 * after finding that id in the friends list. Every public entry point first stops the object's
 * running coroutines, so only the latest request can set the sprite. Failed picture loads are
 * logged as warnings with the exception's data attached.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Alsanor.MinMVC;
using Alsanor.Services.ErrorAnalytics;
using ErrorLog = Alsanor.Services.ErrorAnalytics.Log;
using Alsanor.Coroutines;

namespace PearlsPeril.Shared {
    [RequireComponent(typeof(Image))]
    public class FacebookUserPicture : ContextBehaviour
    {
        [Inject] public FacebookService facebookService;
        [Inject] public FriendsService friendsService;

        private Image image;

        private void Awake() {
            Context.Inject(this);
            image = GetComponent<Image>();
        }

        public Coroutine GetOrLoadFriendImage(string userId) {
            StopAllCoroutines();
            return StartCoroutine(GetOrLoadFriendImageRoutine(userId));
        }

        IEnumerator GetOrLoadFriendImageRoutine(string userId) {
            // The image stays hidden until a friend's picture has loaded, and it stays hidden if
            // no friend matches.
            image.enabled = false;
            var pictureDataRoutine = friendsService.GetFacebookFriends(true);
            yield return pictureDataRoutine;

            var friend =
                pictureDataRoutine.ReturnValue.SingleOrDefault(x => x.id == userId);

            if (friend != null) {
                yield return LoadUserImageRoutine(friend.id);
                image.enabled = true;
            } else {
                ErrorLog.Warning("Failed to get Facebook friend for id: " + userId);
            }
        }

        public Coroutine LoadUserImage(string fbUserId) {
            StopAllCoroutines();
            // The silhouette shows while the real picture loads and remains if loading fails.
            image.SetSprite(facebookService.GetFacebookSilhouetteSprite());
            return StartCoroutine(LoadUserImageRoutine(fbUserId));
        }

        /// <summary>
        /// Public so other coroutines can yield it directly; unlike the other entry points, it does
        /// not stop running coroutines.
        /// </summary>
        public IEnumerator LoadUserImageRoutine(string fbUserId) {
            var co = facebookService.GetFacebookUserPicture(fbUserId, true);

            yield return co;
            if (co.HasError) {
                // The id is added to the exception data, and then every data entry is copied under
                // a string key into the log context.
                co.Exception.Data["fbUserId"] = fbUserId;
                var context = new Dictionary<string, object>();
                foreach (var key in co.Exception.Data.Keys) {
                    context[key.ToString()] = co.Exception.Data[key];
                }
                ErrorLog.Warning(co.Exception, "Error while getting FB Picture: " + co.Exception.Message, context);
            } else {
                image.SetSprite(co.ReturnValue);
            }
        }

        public void SetSprite(Sprite sprite) {
            StopAllCoroutines();
            image.SetSprite(sprite);
        }
    }
}
