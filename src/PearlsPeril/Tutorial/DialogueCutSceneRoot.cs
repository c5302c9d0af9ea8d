/*
 * Overlay that shows one dialogue line at a time through a left or right character controller and
 * lets the player advance by tapping a full-screen blocker button. Both canvas groups start
 * invisible in Awake and are revealed only after the chosen controller has finished showing the
 * instruction. Callers run ShowDialogue and then wait on skipNextDialogueSignal, which each tap
 * dispatches, as IslandExpansionTutorial.ShowDialogueItem does.
 */
using PearlsPeril.Shared;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Alsanor.Signals;

namespace PearlsPeril.Tutorial
{

    public class DialogueCutSceneRoot : BaseTutorialOverlayRoot
    {

        [SerializeField]
        private DialogueCharacterController characterControllerLeft;
        [SerializeField]
        private DialogueCharacterController characterControllerRight;
        [SerializeField]
        private Button blockerButton;
        [SerializeField]
        private CanvasGroup mainCanvasGroup;
        [SerializeField]
        private CanvasGroup foregroundCanvasGroup;

        /// <summary>
        /// Reset at the start of every ShowDialogue and dispatched on every blocker tap, so a
        /// waiting caller advances one line per tap.
        /// </summary>
        public readonly AwaitSignal skipNextDialogueSignal = new AwaitSignal();

        public CanvasGroup MainCanvasGroup { get { return mainCanvasGroup; } }
        public CanvasGroup ForegroundCanvasGroup { get { return foregroundCanvasGroup; } }

        protected override void Awake()
        {
            // The alphas are zeroed and both controllers deactivated here, so nothing of the
            // overlay shows until the first ShowDialogue has laid out its line.
            mainCanvasGroup.alpha = 0f;
            foregroundCanvasGroup.alpha = 0f;
            
            base.Awake();

            HideDialogue();
        }

        void Start()
        {
            // The listener is added in Start and never removed in this class.
            blockerButton.onClick.AddListener(SkipTap);
        }

        public IEnumerator ShowDialogue(DialogueCutSceneInstruction instruction, System.Action onCompleteCallback = null)
        {
            // Reset at the beginning, not at the end because dialog can be skipped on request
            HideDialogue();
            // Clearing the signal here drops a tap made before this line started, so it cannot
            // skip the new line.
            skipNextDialogueSignal.Reset();
            // Only ScreenPosition.left picks the left controller; every other value falls to the
            // right one.
            DialogueCharacterController characterController = instruction.CharacterPosition == AnimatedCharacter.ScreenPosition.left
                                                                ? characterControllerLeft
                                                                : characterControllerRight;
            characterController.gameObject.SetActive(true);
            yield return characterController.ShowDialogue(instruction);

            // Show graphics now after layout has been finished
            mainCanvasGroup.alpha = 1f;
            foregroundCanvasGroup.alpha = 1f;

            // Runs after the graphics are visible; IslandExpansionTutorial passes OnDialogueShown
            // here for its first line only.
            if(onCompleteCallback != null)
            {
                onCompleteCallback();
            }
        }

        void SkipTap()
        {
            skipNextDialogueSignal.Dispatch();
        }

        /// <summary>
        /// Called at the start of every ShowDialogue, so only the speaking side's controller is
        /// active afterwards.
        /// </summary>
        public void HideDialogue()
        {
            characterControllerLeft.gameObject.SetActive(false);
            characterControllerRight.gameObject.SetActive(false);
        }
    }
}
