/*
 * Writes an already formatted amount string into a single text label.
 */
using TMPro;
using UnityEngine;

public class RewardAmountView : MonoBehaviour
{
    [SerializeField]
    TextMeshProUGUI amountLabel;

    public void SetAmount(string amount)
    {
        amountLabel.text = amount;
    }
}
