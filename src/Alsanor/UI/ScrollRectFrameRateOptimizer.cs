/*
 * Raises the frame-rate setting to High while the user drags this ScrollRect and keeps it there
 * until the content settles. OnBeginDrag activates a Framerate modifier keyed by this component's
 * instance ID and restarts the polling coroutine. The coroutine releases that key, and OnDestroy
 * releases it too if the object goes away mid-scroll.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections;

namespace Alsanor.UI
{
    [RequireComponent(typeof(ScrollRect))]
    public class ScrollRectFrameRateOptimizer : MonoBehaviour, IBeginDragHandler
    {
        ScrollRect scrollRect;
        Coroutine scrollRoutine;
        Vector2 currentScrollPosition;

        void OnDestroy()
        {
            Common.Framerate.DeactivateModifier ( GetInstanceID() );
        }

        void Awake()
        {
            scrollRect = GetComponent<ScrollRect>();
        }

        public void OnBeginDrag(PointerEventData data)
        {
            Common.Framerate.ActivateModifier(Common.Framerate.Setting.High, GetInstanceID());
            if (scrollRoutine != null)
                StopCoroutine(scrollRoutine);
            
            scrollRoutine = StartCoroutine(CheckForScrollingRoutine());
        }

        IEnumerator CheckForScrollingRoutine()
        {
            int matches = 0;
            while (matches < 3)
            {
                currentScrollPosition = scrollRect.content.anchoredPosition;
                yield return null;
                // Any frame with movement resets the count to zero, so inertia after release keeps
                // High active until three still frames pass.
                matches = (scrollRect.content.anchoredPosition == currentScrollPosition) ? matches + 1 : 0;
            }
            Common.Framerate.DeactivateModifier(GetInstanceID());
        }
    }
}
