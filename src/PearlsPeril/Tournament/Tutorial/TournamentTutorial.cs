/*
 * Shows one of three tutorial steps over a dark layer on the tournament screen and dispatches
 * ClickSignal when the dark layer's button is pressed. Each step first hides every step object, so
 * calls can move from one step to the next. The third step also lifts the play button out of its
 * layout and marks the tutorial completed when that button is clicked.
 */
using Newtonsoft.Json;
using PearlsPeril.Island;
using PearlsPeril.Shared;
using PearlsPeril.Tournament.Service;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using Alsanor.Coroutines;
using Alsanor.MinMVC;
using Alsanor.Signals;

namespace PearlsPeril.Tournament.Tutorial {

    public class TournamentTutorial : ContextBehaviour
    {
        [Inject] public TournamentService tournamentService;
        [SerializeField] private GameObject darkLayer;
        [SerializeField] private GameObject characterImage;
        [SerializeField] private GameObject characterStep1;
        [SerializeField] private GameObject maskStep1;
        [SerializeField] private GameObject characterStep2;
        [SerializeField] private GameObject maskStep2;
        [SerializeField] private GameObject characterStep3;
        [SerializeField] private Button playButton;

        /// <summary>
        /// Dispatched once per step, after the dark layer's button is clicked; callers await it.
        /// </summary>
        public AwaitSignal ClickSignal { get; private set; }

        /// <summary>
        /// Injects this component from its Context and creates ClickSignal, which every step needs.
        /// If the object starts inactive, this runs only on its first activation.
        /// </summary>
        private void Awake()
        {
            Context.Inject(this);
            ClickSignal = new AwaitSignal();
        }

        public void ShowTutorialStep1()
        {
            ShowTutorialStep(1);
        }

        public void ShowTutorialStep2()
        {
            ShowTutorialStep(2);
        }

        public void ShowTutorialStep3()
        {
            ShowTutorialStep(3);
        }

        private void ShowTutorialStep(int step)
        {
            // Reset first, so a dispatch from an earlier step does not end the new wait at once.
            ClickSignal.Reset();
          
            darkLayer.SetActive(true);
            characterStep1.SetActive(false);
            characterStep2.SetActive(false);
            characterStep3.SetActive(false);
            characterImage.SetActive(false);
            maskStep1.SetActive(false);
            maskStep2.SetActive(false);
            
            Button darkLayerButton = darkLayer.GetComponent<Button>();
            // Steps other than 1 to 3 show only the dark layer, but they still wait for its click.
            switch(step)
            {
                case 1:
                    characterStep1.SetActive(true);
                    maskStep1.SetActive(true);
                    break;

                case 2:
                    characterStep2.SetActive(true);
                    maskStep2.SetActive(true);
                    break;
                
                case 3:
                {
                    characterStep3.SetActive(true);

                    // The placeholder must take the button's sibling index before the button is
                    // moved away.
                    CreatePlaceholderObject();
                    // SetParent keeps the world position by default, so the button stays where it
                    // was on screen.
                    playButton.transform.SetParent(transform);
                    // This listener is the only place that marks the tutorial completed, so the
                    // trigger stays pending until the play button is clicked.
                    playButton.onClick.AddListener(() =>
                    {
                        tournamentService.MarkTournamentTutorialCompleted();
                    });
                    break;
                }
            }
            
            this.StartCoroutine(AwaitButtonClickRoutine(darkLayerButton));
        }

        /// <summary>
        /// Fills the play button's slot in its layout group with an empty object that carries the
        /// same LayoutElement values, so the surrounding layout does not shift when the button is
        /// reparented. The play button must have a LayoutElement.
        /// </summary>
        private void CreatePlaceholderObject()
        {
            // Creating a placeholder
            GameObject placeholder = new GameObject("Placeholder Object", typeof(RectTransform), typeof(LayoutElement));
            placeholder.transform.SetParent(playButton.transform.parent);
            placeholder.transform.SetSiblingIndex(playButton.transform.GetSiblingIndex());
            
            // Get the source button's LayoutElement
            LayoutElement sourceLayoutElement = playButton.GetComponent<LayoutElement>();
            
            // Get the placeholder's LayoutElement
            LayoutElement placeholderLayoutElement = placeholder.GetComponent<LayoutElement>();
            
            // Copy properties from source LayoutElement to placeholder
            placeholderLayoutElement.layoutPriority = sourceLayoutElement.layoutPriority;
            placeholderLayoutElement.preferredWidth = sourceLayoutElement.preferredWidth;
            placeholderLayoutElement.preferredHeight = sourceLayoutElement.preferredHeight;
            placeholderLayoutElement.flexibleWidth = sourceLayoutElement.flexibleWidth;
            placeholderLayoutElement.flexibleHeight = sourceLayoutElement.flexibleHeight;
            placeholderLayoutElement.minWidth = sourceLayoutElement.minWidth;
            placeholderLayoutElement.minHeight = sourceLayoutElement.minHeight;
            placeholderLayoutElement.ignoreLayout = sourceLayoutElement.ignoreLayout;
        }

        /// <summary>
        /// Waits for one click on the given button and then dispatches ClickSignal; nothing here
        /// hides the dark layer afterwards.
        /// </summary>
        private IEnumerator AwaitButtonClickRoutine(Button button)
        {
            yield return new ButtonClickAwaitSignal(button).Await();
            ClickSignal.Dispatch();
        }
    }
}
