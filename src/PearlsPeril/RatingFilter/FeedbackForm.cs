/*
 * Clicking submit closes the nearest RatingUIRoot on this object or its ancestors, passing false
 * for all three flags, and then opens a conversation through the context's IHelpshiftService.
 */
using PearlsPeril.HelpShift;
using PearlsPeril.Shared;
using UnityEngine;
using UnityEngine.UI;

namespace PearlsPeril.RatingFilter
{
    public class FeedbackForm : ContextBehaviour
    {
        [SerializeField]
        private Button buttonSubmit;

        void Start()
        {
            buttonSubmit.onClick.AddListener(HandleButtonSubmit);
        }

        private void HandleButtonSubmit()
        {
            GetComponentInParent<RatingUIRoot>().CloseWithParamaters(false, false, false);
            Context.Get<IHelpshiftService>().ShowConversation();
        }
    }
}
