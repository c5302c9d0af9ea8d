/*
 * Manages a fixed set of slots listing the objects still to find. DisplayFindableObjects diffs the
 * requested items against the names in the slots: slots whose name is not requested are cleared,
 * new items take free slots, and each slot is dimmed unless its item is in visibleItems. The panel
 * also shows the clue text and shows the new or old hint button according to the hints feature
 * flag.
 */
using UnityEngine;
using System.Collections.Generic;
using TMPro;
using System.Linq;
using Alsanor.MinMVC;
using PearlsPeril.Shared;
using PearlsPeril.GameScenes;

namespace PearlsPeril.HOScene
{
    public class HiddenObjectsToFindPanel : ContextBehaviour
    {
        public TextMeshProUGUI clueText;
		[SerializeField]
		private HOHintButton hintButton;
		[SerializeField]
		private HOHintButton oldHintButton;
		[Inject]
		public IHintsService hintsService;

        [SerializeField]
        private HiddenObjectToFindElement[] elements;
        
		/// <summary>
		/// Injecting here fills hintsService before Start reads it.
		/// </summary>
		void Awake() {
			Context.Inject<HiddenObjectsToFindPanel>(this);
		}

		void Start(){
			hintButton.gameObject.SetActive (hintsService.IsFeatureEnabled);
			oldHintButton.gameObject.SetActive (!hintsService.IsFeatureEnabled);
		}

		/// <summary>
		/// Injects on demand if read before Awake, and returns the same button that Start made
		/// visible.
		/// </summary>
		public HOHintButton HintButton {
			get {
				if (hintsService == null) {
					Context.Inject<HiddenObjectsToFindPanel> (this);
				}
				return hintsService.IsFeatureEnabled ? hintButton : oldHintButton;	
			}
		}

        public int NumElements
        {
            get
            {
                return elements.Length;
            }
        }

        private HiddenObjectToFindElement GetNextFreeElement()
        {       
            return elements.FirstOrDefault(e => e.hiddenObjectName.IsNullOrEmpty());
        }

        private HiddenObjectToFindElement ElementForHOItemName(string itemName)
        {
            return elements.FirstOrDefault(e => e.hiddenObjectName == itemName);
        }

        public void DisplayFindableClue(bool isFindable)
        {
            clueText.alpha = isFindable ? 1.0f : 0.5f;
        }

        public void DisplayFindableObjects(List<AssetBundleHOItem> items, List<AssetBundleHOItem> visibleItems)
        {
            // This check guarantees a free slot for each new item, since kept slots and new items
            // together never exceed the slot count.
            if (items.Count > NumElements)
            {
                throw new UnityException("Trying to display " + items.Count + " elements, but only " + NumElements + " slots.");
            }

            var elementsToDisplay = GetElementsToDisplay(items);

            var displayedElementsToRemove = GetDisplayedElementsToRemove(items);

            // Except also drops duplicate items, so one item name is never placed in two slots.
            var hoItemsToNewlyDisplay = items.Except(elementsToDisplay.AsEnumerable()).ToList();

            // Clearing before filling lets new items reuse freed slots: with A, B and C shown and
            // items B, C and D, A's slot is cleared, and D takes the first empty slot in array
            // order.
            RemoveElements(displayedElementsToRemove);

            DisplayItems(hoItemsToNewlyDisplay);

            SetVisibility(visibleItems);
        }        

        /// <summary>
        /// A slot is listed when no item shares its name, which also includes empty slots unless
        /// some item name is empty.
        /// </summary>
        private List<HiddenObjectToFindElement> GetDisplayedElementsToRemove(List<AssetBundleHOItem> items)
        {
            var result = new List<HiddenObjectToFindElement>();
            foreach (HiddenObjectToFindElement element in elements)
            {
                AssetBundleHOItem item = items.Find(i => i.itemName == element.hiddenObjectName);
                if (item == null)
                {
                    result.Add(element);
                }
            }
            return result;
        }

        /// <summary>
        /// Returns the requested items that already occupy a slot; those slots are left untouched.
        /// </summary>
        private List<AssetBundleHOItem> GetElementsToDisplay(List<AssetBundleHOItem> items)
        {
            List<AssetBundleHOItem> elementsToDisplay = new List<AssetBundleHOItem>();
            foreach (AssetBundleHOItem item in items)
            {
                if (ElementForHOItemName(item.itemName) != null)
                {
                    elementsToDisplay.Add(item);
                }
            }
            return elementsToDisplay;
        }

        private void RemoveElements(List<HiddenObjectToFindElement> displayedElementsToRemove)
        {
            foreach(HiddenObjectToFindElement element in displayedElementsToRemove)
            {
                element.SetText(string.Empty);
                element.hiddenObjectName = string.Empty;
                element.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// GetNextFreeElement returns the first slot with an empty name, and naming the slot at
        /// once marks it as taken for the next item.
        /// </summary>
        private void DisplayItems(List<AssetBundleHOItem> hoItemsToNewlyDisplay)
        {
            foreach (AssetBundleHOItem item in hoItemsToNewlyDisplay)
            {
                HiddenObjectToFindElement element = GetNextFreeElement();
                element.hiddenObjectName = item.itemName;

                element.SetText(item.itemName);

                element.ActivateAndScaleUp();
            }
        }

        /// <summary>
        /// Slots whose item is not in visibleItems, including empty ones, fade toward half alpha.
        /// </summary>
        private void SetVisibility(List<AssetBundleHOItem> visibleItems)
        {
            foreach (HiddenObjectToFindElement element in elements)
            {
                var isVisible = visibleItems.Find(item => item.itemName == element.hiddenObjectName) != null;
                element.targetAlpha = isVisible ? 1.0f : 0.5f;
            }
        }

        public void ShowClueText(string clueItemName)
        {
            clueText.text = clueItemName;
        }
    }
}
