/*
 * In Start, hands the extra close buttons, the close button and the background button to the base
 * class as click targets. It makes this GameObject the object they affect and passes on the
 * inspector's destroy setting, which defaults to true.
 */
using System.Collections.Generic;
using PearlsPeril.Shared;
using UnityEngine;
using UnityEngine.UI;

namespace PearlsPeril.Shared
{
    public class ClosePopupView : ClosePopupAbstract
    {
        [SerializeField]
        private Button backgroundBtn;

        [SerializeField]
        private Button closeBtn;
        
        [SerializeField]
        private List<Button> additionalCloseBtns;
        
        [SerializeField]
        private bool destroy = true;

        private void Start()
        {
            foreach (var btn in additionalCloseBtns)
            {
                AddClickTarget(btn);
            }
            AddClickTarget(closeBtn);
            AddClickTarget(backgroundBtn);
            AddAffectedObject(gameObject);
            SetDestroyOnClose(destroy);
        }
    }
}
