/*
 * Acts as a table cell that holds one crest for the club creation carousel. Awake creates the
 * inner crest view once. Init can then be called again on reused cells to change the crest and
 * index. Each frame in which the cell's x position has moved, it rescales itself from a curve, and
 * a click reports its index through OnClicked.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using Alsanor.UI;
using PearlsPeril.AdventureClubs.Components;

namespace PearlsPeril.AdventureClubs.ClubCreation
{
    public class AdventureClubsClubCreatorCrestContainerView : ATableViewDataCell, IPointerClickHandler
    {
        [SerializeField]
        private AdventureClubsCrestView crestPrefab;
        [SerializeField]
        private AnimationCurve sizeChangeWhileScrollingCurve;
        [SerializeField]
        private RectTransform rectTransform;

        public Action<int> OnClicked;

        private int crestIndex;
        private AdventureClubsCrestView innerCrest;
        private float currentScale;
        private const float EPSILON = 0.0001f;
        /// <summary>
        /// Starts at float.MinValue, so the first Update always computes a scale.
        /// </summary>
        private float xPos = float.MinValue;

        private void Awake()
        {
            innerCrest = Instantiate(crestPrefab);
            innerCrest.transform.SetParent(transform, false);            
        }

        private void Update()
        {
            // Recomputes only after a real horizontal move, so cells that stay still cost nothing.
            if (Math.Abs(xPos - transform.position.x) > EPSILON)
            {
                xPos = transform.position.x;
                var width = xPos + rectTransform.rect.width / 2;
                // Example: with xPos 100, a rect width of 200 and a screen width of 1000, width is
                // 200 and the curve input is (100 + 200 + 500) / 1000 = 0.8.
                var totalScreenSize = (xPos + width + Screen.width / 2) / Screen.width;
                var scale = sizeChangeWhileScrollingCurve.Evaluate(totalScreenSize);

                // The scale is only written when it actually changes.
                if (Math.Abs(currentScale - scale) > EPSILON)
                {
                    currentScale = scale;
                    transform.localScale = new Vector3(currentScale, currentScale, 1);
                }
            }
        }

        public void Init(int index, string crestId)
        {
            innerCrest.SetCrest(crestId);
            // The index is what OnClicked passes back to the creation view, which snaps to it.
            crestIndex = index;
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            if (OnClicked != null)
            {
                OnClicked(crestIndex);
            }
        }
    }
}
