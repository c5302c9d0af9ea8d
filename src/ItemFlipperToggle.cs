/*
 * Tracks which item in the group shows its secondary panel. When another item finishes flipping to
 * its secondary panel, the previously tracked item is flipped back. ResetItems flips each active
 * item that is showing its secondary panel, and OnDestroy detaches the listeners.
 */
using UnityEngine;
using UnityEngine.UI;

public class ItemFlipperToggle : MonoBehaviour
{
    [SerializeField]
    private ItemFlipper[] itemGroup;

    private ItemFlipper currentFlippedItem;

    void Start()
    {
        foreach (var item in itemGroup)
        {
             item.SignalFlipped.AddListener(HandleItemFlipped);
        }
    }

    private void HandleItemFlipped(ItemFlipper flippedItem)
    {
        if(!flippedItem.DisplayingPrimaryPanel())
        {
            if(currentFlippedItem && flippedItem != currentFlippedItem)
            {
                currentFlippedItem.Flipp();
            }

            currentFlippedItem = flippedItem;
        }
        else
        {
            // The reference is cleared only when the tracked item itself returns to its primary
            // panel, so a flip-back started above does not erase the newly tracked item.
            if(flippedItem == currentFlippedItem)
            {
                currentFlippedItem = null;
            }
        }
    }

    public void ResetItems()
    {
        foreach (var item in itemGroup)
        {
            if (!item.DisplayingPrimaryPanel() && item.isActiveAndEnabled)
                item.Flipp();
        }
    }

    void OnDestroy()
    {
        foreach (var item in itemGroup)
        {
            if (item)
            {
                item.SignalFlipped.RemoveListener(HandleItemFlipped);
            }
        }
    }
}
