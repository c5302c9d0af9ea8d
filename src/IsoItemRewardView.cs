/*
 * Shows one item reward: SetIcon draws a sprite pair into the main and first-frame images, and
 * SetPrestige writes the amount after a plus sign, so 5 becomes "+ 5".
 */
using PearlsPeril.Island;
using Shared.Scripts.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class IsoItemRewardView : MonoBehaviour
{
    [SerializeField]
    Image icon;
    [SerializeField]
    Image iconFirstFrame;
    [SerializeField]
    TextMeshProUGUI prestige;
    
    public void SetIcon(SpritePair spritePair)
    {
        icon.SetSpritePair(spritePair, iconFirstFrame);
    }

    public void SetPrestige(int amount)
    {
        prestige.text = "+ " + amount;
    }
}
