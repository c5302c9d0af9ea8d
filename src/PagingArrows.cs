/*
 * Pages a HorizontalScrollRectSnap one item forward or back through SnapBy. Awake hides the arrow
 * buttons, and OnDestroy disposes the subscribers list.
 */
using Shared.Scripts.DataStructures;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(HorizontalScrollRectSnap))]
public class PagingArrows : MonoBehaviour
{
    [SerializeField]
    Button clickForward;
    [SerializeField]
    Button clickBack;

    HorizontalScrollRectSnap horizontalScrollRectSnap;

    int currentIndex;

    readonly DisposableList subscribers = new DisposableList();

    void Awake()
    {
        // Because this constant is false, both arrow buttons are deactivated on every Awake.
        const bool allowClickingArrows = false;
        clickBack.gameObject.SetActive(allowClickingArrows);
        clickForward.gameObject.SetActive(allowClickingArrows);
    }

    void GoToNextPage()
    {
        horizontalScrollRectSnap.SnapBy(1);
    }

    void GoToPreviousPage()
    {
        horizontalScrollRectSnap.SnapBy(-1);
    }

    void OnDestroy()
    {
        subscribers.Dispose();
    }
}
