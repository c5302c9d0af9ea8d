/*
 * Shows one leaderboard entry's rank, first name, localized score and picture. Awake injects the
 * component's dependencies into itself, and this must happen before Show runs, because Show uses
 * the injected localization service and coroutine runner. The picture comes either from an image
 * loaded by a coroutine or from a sprite library, depending on the entry type.
 */
using System;
using PearlsPeril.Leaderboard;
using PearlsPeril.Localization;
using PearlsPeril.Shared;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Alsanor.Coroutines;
using Alsanor.MinMVC;
using Alsanor.UguiExtensions.SpriteLibrary;

namespace PearlsPeril.HOScene
{
    public class PanelOvertakeUser : ContextBehaviour
    {
        [SerializeField]
        private TextMeshProUGUI labelRank;
        [SerializeField]
        private TextMeshProUGUI labelName;
        [SerializeField]
        private TextMeshProUGUI labelScore;
        [SerializeField]
        private FacebookUserPicture userPicture;
        [SerializeField]
        private Image imageUser;
        [SerializeField]
        private SpriteLibrary fakeFriendsLibrary;

        [Inject]
        public IWooroutineRunner wooroutineRunner;

        [Inject]
        public ILocalizationService localizationService;

        private void Awake()
        {
            ((IContextInjector)Context).Inject(this);
        }

        public void Show(LeaderboardEntry userEntry)
        {
            labelRank.text = userEntry.index.ToString();
            labelName.text = userEntry.user.first_name;
            labelScore.text = localizationService.FormatNumber(userEntry.highscore);
            SetPicture(userEntry);
        }

        /// <summary>
        /// Friends load their picture by user id. The player loads theirs only when a picture is
        /// set, otherwise a fixed placeholder sprite is shown. Fake entries build the sprite key
        /// from fakePictureName. Any other type leaves the previous picture in place.
        /// </summary>
        private void SetPicture(LeaderboardEntry entry)
        {
            if (entry.type == LeaderboardEntry.Type.Friend)
            {
                wooroutineRunner.StartCoroutine(userPicture.LoadUserImageRoutine(entry.user.id));
            }
            else if (entry.type == LeaderboardEntry.Type.User)
            {
                if (entry.user.picture == null)
                {
                    imageUser.SetSprite(fakeFriendsLibrary["friendsbar-fake-friend-you"]);
                }
                else
                {
                    wooroutineRunner.StartCoroutine(userPicture.LoadUserImageRoutine(entry.user.id));
                }
            }
            else if (entry.type == LeaderboardEntry.Type.Fake)
            {
                string spriteName = string.Format("friendsbar-fake-friend-{0}", entry.fakePictureName);
                imageUser.SetSprite(fakeFriendsLibrary[spriteName]);
            }
        }
    }
}
