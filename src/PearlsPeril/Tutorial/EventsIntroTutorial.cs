/*
 * Walks the player through the events popup in two steps, each lighting one area with a mask and a
 * speech bubble from the popup, then waits for the action button and loads the scene browser. The
 * blocker panel catches the first tap, the action button is disabled until the second step, and
 * the coroutine's order decides which mask shows. StartPopupTutorial stores the popup and bundle
 * in fields before starting the routine, which reads them.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

using PearlsPeril.Events;
using PearlsPeril.Island;
using PearlsPeril.SceneBrowser;
using static PearlsPeril.Shared.PPAdapters;
using Alsanor.Signals;

namespace PearlsPeril.Tutorial
{
    public class EventsIntroTutorial : MonoBehaviour
    {
        [SerializeField] private Image itemsMask;
        [SerializeField] private Image rewardsMask;
        [SerializeField] private Image buttonMask;
    
        [SerializeField] private Button blockerPanel;
        [SerializeField] private Button actionButton;
        
        private EventsMainPopupRoot eventsPopup;
        private EventBundle bundle;
        
        public void StartPopupTutorial(EventsMainPopupRoot eventsMainPopupRoot, EventBundle bundle)
        {
            this.bundle = bundle;
            eventsPopup = eventsMainPopupRoot;

            StartCoroutine(StartPopupTutorialRoutine());
        }

        IEnumerator StartPopupTutorialRoutine()
        {
            // Disabling the Button component stops it reacting while the items step waits on the
            // blocker panel.
            actionButton.enabled = false;
            blockerPanel.gameObject.SetActive(true);

            DeactivateAllMasks();

            itemsMask.gameObject.SetActive(true);
            eventsPopup.ShowIntroSpeechBubble(bundle.GetText("items_intro"), TutorialCharacterController.BubblePosition.UPPER);
            // The first step ends on any tap on the blocker panel.
            yield return new ButtonClickAwaitSignal(blockerPanel).Await();
            itemsMask.gameObject.SetActive(false);

            rewardsMask.gameObject.SetActive(true);
            eventsPopup.ShowIntroSpeechBubble(bundle.GetText("rewards_intro"), TutorialCharacterController.BubblePosition.UPPER);
            actionButton.enabled = true;
    
            // Moving the button to the last sibling draws it above its siblings, so it sits over
            // the masks sharing its parent and can be tapped.
            actionButton.GetComponent<RectTransform>().SetAsLastSibling();
            buttonMask.gameObject.SetActive(true);

            yield return new ButtonClickAwaitSignal(actionButton).Await();
            // Turning interactable off before the load stops further clicks on the button.
            actionButton.interactable = false;
            DeactivateAllMasks();

            // Start SceneBrowser
            SceneManager.LoadScene<SceneBrowserRoot>(false, null, true);
        }
    
        /// <summary>
        /// Turns off all three masks whichever one was on.
        /// </summary>
        void DeactivateAllMasks()
        {
            rewardsMask.gameObject.SetActive(false);
            itemsMask.gameObject.SetActive(false);
            buttonMask.gameObject.SetActive(false);
        }
    }
}
