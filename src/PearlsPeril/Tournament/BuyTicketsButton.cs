/*
 * Keeps a label showing the player's ticket count and opens the ticket shop scene on click. The
 * click listener is added in OnEnable and removed in OnDisable. The ticket-change subscription
 * lives from Start to OnDestroy, so the label keeps updating while the object is disabled.
 */
using DG.Tweening;
using PearlsPeril.GameState;
using PearlsPeril.Shared;
using PearlsPeril.Tracking;
using PearlsPeril.Tournament.Shop;
using UnityEngine;
using UnityEngine.UI;
using Alsanor.MinMVC;
using Alsanor.UnityFramework;

namespace PearlsPeril.Tournament
{
    public class BuyTicketsButton : ContextBehaviour
    {
        [Inject] public IResourceManager resourceManager;
        [Inject] public ISceneManager sceneManager;

        [SerializeField] private Button button = null;
        [SerializeField] private TMPro.TextMeshProUGUI label= null;

        private void Awake()
        {
            Context.Inject(this);
        }

        private void OnEnable()
        {
            button.onClick.AddListener(HandleButtonClick);
        }

        void Start()
        {
            // Runs in Start, after Awake has injected resourceManager, so the label shows the
            // current count before any change event arrives.
            label.text = resourceManager.Tickets.ToString();
            resourceManager.TicketsChanged += HandleTicketsChanged;
        }

        private void OnDisable()
        {
            button.onClick.RemoveListener(HandleButtonClick);
        }

        private void OnDestroy()
        {
            resourceManager.TicketsChanged -= HandleTicketsChanged;
        }

        private void HandleButtonClick()
        {
            sceneManager.LoadScene<TicketShopUIRoot>(true, null, true);
        }

        /// <summary>
        /// Only the new absolute count is shown; delta is ignored.
        /// </summary>
        private void HandleTicketsChanged(int newValue, int delta)
        {
            label.text = newValue.ToString();
        }
    }
}
