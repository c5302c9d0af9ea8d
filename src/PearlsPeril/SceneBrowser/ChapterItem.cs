/*
 * Renders one chapter entry in the scene browser. Init receives the owning SceneBrowserView and a
 * ChapterItemDisplayData, then sets the number text, the lock and progress visuals and the tap
 * behaviour, and restyles the last-chapter or thank-you entry. A tap either snaps the browser to
 * this chapter through SceneBrowserView.SnapChapter or, for a locked or preview last chapter, asks
 * the view for a tooltip. The Button and SnapItem are fetched in Awake, so Init must run after
 * Awake.
 */
using PearlsPeril.Localization;
using PearlsPeril.Shared;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace PearlsPeril.SceneBrowser
{
    public class ChapterItem : MonoBehaviour
    {
        public Image chapterPlate;
        public Image padlock;
        public TextMeshProUGUI chapterNumber;
        public Image progressionPanelImage;
        public Image progressionFill;
        public GameObject dashedLine;
        public Image heart;

        public Sprite redHeartSprite;
        public Sprite goldenHeartSprite;

        public Color goldenProgressionBg;
        public Color goldenChapterTextColor;
        public Sprite goldenLockSprite;
        public Sprite goldenChapterPlateSprite;

        public Image eventsIcon;

        private Button tapButton;

        private SceneBrowserView viewController;

        /// <summary>
        /// Kept after Init because the tap handlers read the chapter number and lock flag when they
        /// are clicked.
        /// </summary>
        private ChapterItemDisplayData displayData;
        public ChapterItemDisplayData DisplayData { get => displayData; private set => displayData = value; }

        private SnapItem snapItem = null;

        private void Awake()
        {
            // Both components must sit on this GameObject, because SetupButtonBehaviour uses them
            // without checks.
            tapButton = GetComponent<Button>();
            snapItem = GetComponent<SnapItem>();
        }

        public void Init(SceneBrowserView viewController, ChapterItemDisplayData displayData, bool isLastItem = false)
        {
            this.viewController = viewController;
            this.displayData = displayData;

            chapterNumber.text = displayData.number.ToString();

            SetupLockDisplay();

            SetupButtonBehaviour();

            // The two special styles exclude each other: when isLastChapterItem is set,
            // isThankYouItem is ignored here.
            if (displayData.isLastChapterItem) {
                InitLastChapterItem();
            }
            else if (displayData.isThankYouItem) {
                InitThankyouChapterItem();
            }

            // The final entry in the list shows no dashed line.
            if (isLastItem) {
                dashedLine.SetActive(false);
            }
        }

        private void SetupLockDisplay()
        {
            // Locked entries show only the padlock. Unlocked ones show the number and a fill from
            // progression, which Image.fillAmount treats as a 0 to 1 value.
            if (displayData.isSelectLocked) {
                chapterNumber.gameObject.SetActive(false);
                progressionPanelImage.gameObject.SetActive(false);
            }
            else {
                padlock.gameObject.SetActive(false);
                progressionFill.fillAmount = displayData.progression;
            }
        }

        private void SetupButtonBehaviour()
        {
            // A locked entry can't be tapped or snapped to. Only unlocked entries get the Snap
            // listener.
            if (displayData.isSelectLocked) {
                tapButton.interactable = false;
                snapItem.isSnappable = false;
            }
            else {
                tapButton.onClick.AddListener(Snap);
            }

            // The last chapter turns the button back on when it is locked or in preview, so a tap
            // shows the teaser. An unlocked preview then runs both Snap and the teaser.
            if (displayData.isLastChapterItem) {
                if (displayData.isSelectLocked || displayData.isPreview) {
                    tapButton.interactable = true;
                    tapButton.onClick.AddListener(DisplayLastChapterTeaser);
                }
            }
        }

        private void InitLastChapterItem()
        {
            chapterNumber.color = goldenChapterTextColor;
            progressionPanelImage.color = goldenProgressionBg;
            chapterPlate.SetSprite(goldenChapterPlateSprite);
            padlock.SetSprite(goldenLockSprite);
        }

        private void InitThankyouChapterItem()
        {
            padlock.gameObject.SetActive(false);
            chapterPlate.SetSprite(goldenChapterPlateSprite);
            chapterNumber.gameObject.SetActive(false);
            progressionPanelImage.gameObject.SetActive(false);

            // The heart follows the lock state: golden while locked, red once the entry is
            // selectable.
            if (displayData.isSelectLocked) {
                heart.SetSprite(goldenHeartSprite);
            }
            else {
                heart.SetSprite(redHeartSprite);
            }
            heart.gameObject.SetActive(true);
        }

        private void DisplayLastChapterTeaser()
        {
            viewController.DisplayTooptip(displayData.isSelectLocked);
        }

        private void Snap()
        {
            viewController.SnapChapter(displayData.number);
        }
    }
}
