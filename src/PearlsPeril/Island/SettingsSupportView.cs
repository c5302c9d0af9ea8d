/*
 * Wires the support buttons to help screens and shows a different set for VIP buyers. The click
 * listeners are added once in Awake. Which buttons are visible is worked out again each time the
 * view is enabled, so a change in VIP status shows on the next opening. VIP players see the FAQ
 * and contact buttons; other players see only the help button, which also opens the FAQ.
 */
using PearlsPeril.HelpShift;
using PearlsPeril.GameState;
using PearlsPeril.Shared;
using UnityEngine;
using UnityEngine.UI;
using Alsanor.MinMVC;

namespace PearlsPeril.Island
{
    public class SettingsSupportView : ContextBehaviour
    {
        [SerializeField] private Button faqButton;
        [SerializeField] private Button helpButton;
        [SerializeField] private Button contactUsButton;

        [Inject] public IHelpshiftService helpshiftService;
        [Inject] public IBuyerSegmentationService buyerSegmentationService;

        private void Awake()
        {
            // Injection happens in Awake, which Unity runs before the first OnEnable, so
            // buyerSegmentationService is set when OnEnable reads it.
            Context.Inject(this);

            faqButton.onClick.AddListener(helpshiftService.ShowFaqs);
            helpButton.onClick.AddListener(helpshiftService.ShowFaqs);
            contactUsButton.onClick.AddListener(helpshiftService.ShowConversation);
        }

        private void OnEnable()
        {
            bool isVip = buyerSegmentationService.IsVip();

            contactUsButton.gameObject.SetActive(isVip);
            faqButton.gameObject.SetActive(isVip);
            helpButton.gameObject.SetActive(!isVip);
        }    
    }
}
