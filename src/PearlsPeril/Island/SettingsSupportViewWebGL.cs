/*
 * The WebGL form of the support section. It opens the FAQ from either the FAQ or the help button,
 * and it always hides the contact button. The press listeners are attached in Start through a
 * PressHandler component on each button. Visibility is recomputed in each OnEnable from the
 * buyer's VIP status: VIP players get the FAQ button, others get the help button.
 */
using PearlsPeril.HelpShift;
using PearlsPeril.Shared;
using UnityEngine;
using UnityEngine.UI;
using Alsanor.MinMVC;
using PearlsPeril.GameState;

namespace PearlsPeril.Island
{
    public class SettingsSupportViewWebGL : ContextBehaviour
    {
        [SerializeField] private Button faqButton;
        [SerializeField] private Button helpButton;
        [SerializeField] private Button contactUsButton;

        [Inject] public IHelpshiftService helpshiftService;
        [Inject] public IBuyerSegmentationService segmentationService;

        private void Awake()
        {
            Context.Inject(this);
        }
        
        /// <summary>
        /// Listeners are attached in Start, which runs after the first OnEnable and only once. They
        /// are attached through PressHandler.OnPress rather than the button's onClick.
        /// </summary>
        private void Start()
        {
            faqButton.GetComponent<PressHandler>().OnPress.AddListener(helpshiftService.ShowFaqs);
            helpButton.GetComponent<PressHandler>().OnPress.AddListener(helpshiftService.ShowFaqs);
        }

        private void OnEnable()
        {
            var vip = segmentationService.IsVip();
            contactUsButton.gameObject.SetActive(false); // contact us no longer works as device ids no longer exist on webGL
            faqButton.gameObject.SetActive(vip);
            helpButton.gameObject.SetActive(!vip);
        }    
    }
}
