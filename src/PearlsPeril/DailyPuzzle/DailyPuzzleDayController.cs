/*
 * Drives one day slot of the daily puzzle calendar: its label, reward icon, lock or completed
 * overlay and selection highlight, and it forwards clicks. Awake caches the Button and AudioButton
 * and hides all overlays, so it must run before Init or AddButtonAction. Init derives every visual
 * from the day's state and reward entry.
 */
using PearlsPeril.Shared;
using Alsanor.UguiExtensions.SpriteLibrary;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using TMPro;
using Shared.Audio;
using PearlsPeril.Config;

namespace PearlsPeril.DailyPuzzle
{
    public class DailyPuzzleDayController : MonoBehaviour
    {
        [SerializeField]
        int slotId;
        public int SlotId
        {
            get { return slotId; }
        }

        [SerializeField]
        TextMeshProUGUI dayLabel;
        [SerializeField]
        Image rewardIcon;
        [SerializeField]
        Image specialLockedImage;
        [SerializeField]
        Image lockedImage;
        [SerializeField]
        RectTransform highlightBackground;
        [SerializeField]
        SpriteLibrary rewardSpriteLibrary;
        [SerializeField]
        SpriteLibrary generalIconsSpriteLibrary;

        DailyPuzzleDayVO data;
        public DailyPuzzleDayVO Data
        {
            get { return data; }
        }

        /// <summary>
        /// The reward type fills the placeholder, for example type "coins" gives "SHARED-coins".
        /// </summary>
        const string SPRITE_NAME_BASE = "SHARED-{0}";

        Button button;
        AudioButton audioButton;
        UnityAction buttonAction;

        void Awake()
        {
            highlightBackground.gameObject.SetActive(false);
            specialLockedImage.gameObject.SetActive(false);
            lockedImage.gameObject.SetActive(false);
            button = GetComponent<Button>();
            audioButton = GetComponent<AudioButton>();
        }

        public void Init(DailyPuzzleDayVO data, string label)
        {
            dayLabel.text = label;
            // When locked, rewards of type "big_random" get the special lock image instead of the
            // plain one.
            SetLocked(data.state == DailyPuzzleModel.DayState.LOCKED, data.reward.type == "big_random" );
            // Must run after SetLocked. For played days, lockedImage is reused with a checkpoint
            // sprite and shown. Otherwise only its sprite is reset to the lock icon, so the
            // visibility chosen by SetLocked stays.
            SetCompleted(data.state == DailyPuzzleModel.DayState.PLAYED);
            SetIcon(RewardIconName(data.reward));
            this.data = data;
            // Locked days have their button sound muted, and all other days have it unmuted.
            if (data.state != DailyPuzzleModel.DayState.LOCKED) 
            {
                audioButton.MuteAudioButton(false);
            }
            else
            {
                audioButton.MuteAudioButton(true);
            }
        }

        /// <summary>
        /// Write-only. It just toggles the highlight background.
        /// </summary>
        public bool Selected
        {
            set { SetBackground(value); }
        }

        void SetBackground(bool active)
        {
            highlightBackground.gameObject.SetActive(active);
        }

        /// <summary>
        /// Locking shows only one of the two lock images. Unlocking hides both.
        /// </summary>
        void SetLocked(bool isLocked, bool isSpecial)
        {
            if (isLocked)
            {
                if (isSpecial)
                {
                    specialLockedImage.gameObject.SetActive(true);
                }
                else
                {
                    lockedImage.gameObject.SetActive(true);
                }
            }
            else
            {
                specialLockedImage.gameObject.SetActive(false);
                lockedImage.gameObject.SetActive(false);
            }
        }

        void SetCompleted(bool isCompleted)
        {
            if (isCompleted)
            {
                lockedImage.SetSprite(generalIconsSpriteLibrary["SHARED-checkpoint"]);
                lockedImage.gameObject.SetActive(true);
            }
            else
            {
                lockedImage.SetSprite(generalIconsSpriteLibrary["SHARED-lock-icon"]);
            }
        }

        void SetIcon(string iconName)
        {
            rewardIcon.SetSprite(rewardSpriteLibrary[iconName]);
        }

        /// <summary>
        /// A special reward overrides the type-based name: "big_random" becomes "SHARED-gift" and
        /// any other type becomes "SHARED-diamond-chest".
        /// </summary>
        public static string RewardIconName(DailyPuzzleRewardEntry reward)
        {
            string rewardSpriteName = string.Format(SPRITE_NAME_BASE, reward.type);
            if (reward.specialReward != null)
            {
                rewardSpriteName = reward.type == "big_random" ? "SHARED-gift" : "SHARED-diamond-chest";
            }
            return rewardSpriteName;
        }

        /// <summary>
        /// Only the latest action is stored, so RemoveButtonAction detaches that one.
        /// </summary>
        public void AddButtonAction(UnityAction newbuttonAction)
        {
            buttonAction = newbuttonAction;
            button.onClick.AddListener(newbuttonAction);
        }

        public void RemoveButtonAction()
        {
            if(buttonAction != null)
            {
                button.onClick.RemoveListener(buttonAction);
                buttonAction = null;
            }
        }

    }
}
