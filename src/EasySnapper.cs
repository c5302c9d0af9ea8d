/*
 * Instantly moves a ScrollRect's content horizontally so a chosen child sits half a viewport width
 * in, leaving the vertical position unchanged.
 */
using PearlsPeril.Logging;
using static PearlsPeril.Shared.PPAdapters;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(ScrollRect))]
public class EasySnapper : MonoBehaviour
{
    private ScrollRect scrollRect;
    private readonly ILog log = PearlsPeril.Shared.PPAdapters.Logs.Get<EasySnapper>();

    void Awake()
    {
        scrollRect = GetComponent<ScrollRect>();
    }

    public void Snap(int index)
    {
        // Snap may be called before Awake has run, so the ScrollRect is fetched here if needed.
        if (scrollRect == null)
        {
            scrollRect = GetComponent<ScrollRect>();
        }

        int numChildren = scrollRect.content.childCount;
        if (index >= numChildren)
        {
            var msg = string.Format("Index {0} is out of range. Total content item count is {1}", index, numChildren);
            log.Warn(msg);
            return;
        }

        // Runs layout so child positions are current before they are read.
        Canvas.ForceUpdateCanvases();

        Transform child = scrollRect.content.GetChild(index);
        Vector2 anchoredPosition = scrollRect.content.anchoredPosition;
        // Example: child x 300 and viewport width 800 give content x = -300 + 400 = 100.
        anchoredPosition.x = -child.GetComponent<RectTransform>().anchoredPosition.x;

        float viewportWidth = scrollRect.GetComponent<RectTransform>().rect.width;
        anchoredPosition.x += viewportWidth / 2f;
        scrollRect.content.anchoredPosition = anchoredPosition;
    }
}
