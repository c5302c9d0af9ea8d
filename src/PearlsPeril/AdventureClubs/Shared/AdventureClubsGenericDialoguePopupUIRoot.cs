/*
 * A generic dialogue popup whose optional parts are hidden at Start and turned on by the public
 * setters. Those parts are the confirmation button, description, club name, request image and
 * crest. The header is never hidden at Start and is shown by SetTitleText. Setters that show an
 * element must run after Start, or Start hides that element again. The crest object is created
 * lazily on the first SetCrest call, and the preloader is shown inside its own container.
 */
using PearlsPeril.AdventureClubs.Components;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace PearlsPeril.AdventureClubs.Shared
{
    public class AdventureClubsGenericDialoguePopupUIRoot : ABaseSceneRoot
    {
        [SerializeField] private Button confirmationButton;

        [SerializeField] private Image requestImage;

        [SerializeField] private TMP_Text headerLabel;

        [SerializeField] private TMP_Text descriptionLabel;
        
        [SerializeField] private Text clubNameLabel;

        [SerializeField] private TMP_Text buttonLabel;
        
        [SerializeField] private RectTransform crestContainer;
        [SerializeField] private RectTransform preloaderContainer;
        [SerializeField] private GameObject crestPrefab;
        
        [SerializeField] private AdventureClubsPreloader preloader;

        private AdventureClubsCrestView crest;

        /// <summary>
        /// Creates the crest object on first access and parents it to the crest container without
        /// keeping world position; later accesses return the same view.
        /// </summary>
        private AdventureClubsCrestView Crest
        {
            get
            {
                if (crest == null)
                {
                    GameObject crestGO = Instantiate(crestPrefab);
                    crest = crestGO.GetComponent<AdventureClubsCrestView>();
                    crest.transform.SetParent(crestContainer, false);
                }

                return crest;
            }
        }

        public void Start()
        {
            confirmationButton.gameObject.SetActive(false);
            descriptionLabel.gameObject.SetActive(false);
            clubNameLabel.gameObject.SetActive(false);
            requestImage.gameObject.SetActive(false);
            crestContainer.gameObject.SetActive(false);
        }

        public void SetTitleText(string text)
        {
            headerLabel.gameObject.SetActive(true);
            headerLabel.text = text;
        }

        public void SetDescription(string text)
        {
            descriptionLabel.gameObject.SetActive(true);
            descriptionLabel.text = text;
        }

        /// <summary>
        /// Club name text and its visibility are set separately, so callers must also call this
        /// with true for the name to appear, because Start hides it.
        /// </summary>
        public void SetClubNameVisibility(bool isVisible)
        {
            clubNameLabel.gameObject.SetActive(isVisible);
        }
        
        public void SetClubName(string cluName)
        {
            clubNameLabel.text = cluName;
        }

        public void SetRequestImageVisibility(bool isVisible)
        {
            requestImage.gameObject.SetActive(isVisible);
        }

        public void SetButtonVisibility(bool isVisible)
        {
            confirmationButton.gameObject.SetActive(isVisible);
        }

        public void SetButtonText(string text)
        {
            buttonLabel.text = text;
        }

        /// <summary>
        /// Showing passes the preloader container as the parent to show in, and hiding needs no
        /// target.
        /// </summary>
        public void SetPreloaderVisibility(bool isVisible)
        {
            if (isVisible)
            {
                preloader.Show(preloaderContainer.transform);
            }
            else
            {
                preloader.Hide();
            }
        }

        /// <summary>
        /// Activates the container that Start hid before updating the crest, which builds the crest
        /// object on its first use.
        /// </summary>
        public void SetCrest(string crestId)
        {
            crestContainer.gameObject.SetActive(true);
            Crest.SetCrest(crestId);
        }
    }
}
