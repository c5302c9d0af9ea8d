/*
 * Lays out a speech bubble made of a label, an arrow and an outer container, every frame and also
 * in the editor. Update forces the container width to bubbleWidth, then picks a fixed or
 * content-driven height. It keeps the arrow at x 0 and moves the outer container around it.
 * generalAlignment chooses the side of the arrow the bubble sits on and the arrow's rotation, and
 * edgeAlignment then slides the bubble along that side. Transforms are written only when the
 * computed value differs from the current one.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

//manually adjusts the height of a tmprointrectransform
//we need this to make the height of the bubbles BG change with the height of the label

namespace PearlsPeril.Shared
{
    [
        ExecuteInEditMode
    ]
    public class BubbleLayout : MonoBehaviour
    {
        [SerializeField]
        private TextMeshProUGUI speechLabel;
        [SerializeField]
        private RectTransform arrow;
        [SerializeField]
        private RectTransform outerContainer;
        [SerializeField]
        private ContentSizeFitter outerContainerSizeFitter;
        [SerializeField]
        private RectTransform innerContainer;

        public const int HEIGHT_OFFSET = 30;

        //space between edge of bubble and side of screen or edge of island
        public const int ARROW_PADDING_TOP = -6;
        private const int ARROW_PADDING_BOTTOM = 6;
        private const int ARROW_PADDING_LEFT = -43;
        private const int ARROW_PADDING_RIGHT = 43;
        private const int ARROW_PADDING_EDGE_RIGHT = -70;
        private const int ARROW_PADDING_EDGE_LEFT = -70;

        public BubbleGeneralAlignment generalAlignment;
        public BubbleEdgeAlignment edgeAlignment;
        [Range(100, 2048)]
        public int bubbleWidth = 400;
        [Range(0, 1536)]
        public float bubbleMinHeight;
        [Range(0, 1536)]
        public float bubbleMaxHeight;

        /// <summary>
        /// A fixed minimum applies only when it is positive, above bubbleMaxHeight and above the
        /// content's preferred height. Example: min 200, max 0 and preferred 150 give a fixed 200.
        /// With min 200 and max 300 the minimum never applies, so preferred 150 stays 150.
        /// </summary>
        private bool ShouldSetMinHeight {
            get {
                return
                    bubbleMinHeight > 0 &&
                    bubbleMinHeight > bubbleMaxHeight &&
                    bubbleMinHeight > LayoutUtility.GetPreferredHeight(outerContainer);
            }
        }

        /// <summary>
        /// Checked only when the minimum did not apply. Example: max 300, min 200 and preferred 400
        /// give a fixed 300; with preferred 250 neither limit applies and the fitter keeps 250.
        /// </summary>
        private bool ShouldSetMaxHeight {
            get {
                return
                    bubbleMaxHeight > 0 &&
                    bubbleMaxHeight >= bubbleMinHeight &&
                    bubbleMaxHeight < LayoutUtility.GetPreferredHeight(outerContainer);
            }
        }

        public float ActualWidth {
            get {
                return innerContainer.rect.width;
            }
        }

        public Image BackgroundImage {
            get {
                return innerContainer.GetComponent<Image>();
            }
        }

        public Image ArrowImage {
            get {
                return arrow.GetComponent<Image>();
            }
        }

        public float ArrowHeight {
            get {
                return arrow.sizeDelta.y;
            }
        }

        public RectTransform ContentRect {
            get {
                return outerContainer.GetComponent<RectTransform>();
            }
        }

        public GameObject LabelText {
            get {
                return speechLabel.gameObject;
            }
        }

        public GameObject Arrow {
            get {
                return arrow.gameObject;
            }
        }

        public enum BubbleGeneralAlignment
        {
            Top, Bottom, Left, Right
        }

        public enum BubbleEdgeAlignment
        {
            Left, Right, Center
        }

        public void SetText(string text)
        {
            speechLabel.text = text;
        }

        /// <summary>
        /// Running Update once on wake applies the layout before the first frame is drawn.
        /// </summary>
        void Awake()
        {
            Update();
        }

        /// <summary>
        /// True when the arrow is above or below the bubble, so edge alignment moves the bubble
        /// along x; otherwise it moves it along y.
        /// </summary>
        private bool ArrowAtHorizontalEdge {
            get {
                return generalAlignment == BubbleGeneralAlignment.Top || generalAlignment == BubbleGeneralAlignment.Bottom;
            }
        }

        void Update()
        {
            // innerContainerPosition holds outerContainer's position, not innerContainer's. The
            // arrow's x is reset to 0 on every pass and its y is kept unless Top or Bottom sets
            // it, so the arrow is the fixed point the bubble moves around.
            Vector3 arrowPosition = arrow.localPosition;
            Vector3 innerContainerPosition = outerContainer.localPosition;

            arrowPosition.x = 0;

            if (outerContainer.sizeDelta.x != bubbleWidth)
            {
                outerContainer.sizeDelta = outerContainer.sizeDelta.NewVectorWithX(bubbleWidth);
            }

            // Unconstrained stops the ContentSizeFitter from overwriting the fixed height set
            // next; PreferredSize hands the height back to the text content.
            if (ShouldSetMinHeight)
            {
                outerContainerSizeFitter.verticalFit = ContentSizeFitter.FitMode.Unconstrained;
                outerContainer.sizeDelta = outerContainer.sizeDelta.NewVectorWithY(bubbleMinHeight);
            }
            else if (ShouldSetMaxHeight)
            {
                outerContainerSizeFitter.verticalFit = ContentSizeFitter.FitMode.Unconstrained;
                outerContainer.sizeDelta = outerContainer.sizeDelta.NewVectorWithY(bubbleMaxHeight);
            }
            else
            {
                outerContainerSizeFitter.verticalFit = ContentSizeFitter.FitMode.PreferredSize;
            }

            switch (generalAlignment)
            {
                case BubbleGeneralAlignment.Top:
                    arrowPosition.y = 0;
                    innerContainerPosition.y = ARROW_PADDING_TOP;
                    arrow.transform.rotation = Quaternion.Euler(0, 0, 180);
                    break;

                case BubbleGeneralAlignment.Bottom:
                    arrowPosition.y = 0;
                    // Example: a 120-high inner container puts the outer container at y 126.
                    innerContainerPosition.y = innerContainer.rect.height + ARROW_PADDING_BOTTOM;     //innerContainer.rect.height == the size the container would have if it weren't dynamic//
                    arrow.transform.rotation = Quaternion.Euler(Vector3.zero);
                    break;

                case BubbleGeneralAlignment.Left:
                    innerContainerPosition.x = arrow.rect.width + ARROW_PADDING_LEFT;
                    arrow.transform.rotation = Quaternion.Euler(0, 0, -90);
                    break;

                case BubbleGeneralAlignment.Right:
                    // Example: inner width 400 and arrow width 60 give x = -400 - 60 + 43 = -417.
                    innerContainerPosition.x = -innerContainer.rect.width - arrow.rect.width + ARROW_PADDING_RIGHT;
                    arrow.transform.rotation = Quaternion.Euler(0, 0, 90);
                    break;

                default:
                    break;
            }

            // Overrides one coordinate the side switch set: x for Top and Bottom, y for Left and
            // Right. With inner width 400, Left gives x -70, Right gives -400 + 70 = -330 and
            // Center gives -200. For Left or Right sides with height 120, Left gives y 50, Right
            // gives 70 and Center gives 60.
            switch (edgeAlignment)
            {
                case BubbleEdgeAlignment.Left:
                    if (ArrowAtHorizontalEdge)
                    {
                        innerContainerPosition.x = ARROW_PADDING_EDGE_LEFT;
                    }
                    else
                    {
                        innerContainerPosition.y = innerContainer.rect.height + ARROW_PADDING_EDGE_LEFT;
                    }
                    break;

                case BubbleEdgeAlignment.Right:
                    if (ArrowAtHorizontalEdge)
                    {
                        innerContainerPosition.x = -innerContainer.rect.width - ARROW_PADDING_EDGE_RIGHT;
                    }
                    else
                    {
                        innerContainerPosition.y = -ARROW_PADDING_EDGE_RIGHT;
                    }
                    break;

                case BubbleEdgeAlignment.Center:
                    if (ArrowAtHorizontalEdge)
                    {
                        innerContainerPosition.x = -innerContainer.rect.width / 2;
                    }
                    else
                    {
                        innerContainerPosition.y = innerContainer.rect.height / 2;
                    }
                    break;

                default:
                    break;
            }

            // Skipping unchanged values keeps Update, which also runs every frame in edit mode,
            // from reassigning positions that have not moved.
            if (arrow.localPosition != arrowPosition)
            {
                arrow.localPosition = arrowPosition;
            }

            if (outerContainer.localPosition != innerContainerPosition)
            {
                outerContainer.localPosition = innerContainerPosition;
            }
        }
    }
}
