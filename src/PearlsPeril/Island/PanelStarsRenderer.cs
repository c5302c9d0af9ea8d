/*
 * Shows an item's level as stars: the first Level images get the filled sprite, the rest the empty
 * one, so Level 2 with five images gives two filled and three empty.
 */
using UnityEngine;
using UnityEngine.UI;

namespace PearlsPeril.Island
{
    public class PanelStarsRenderer : IsoPanelRenderer
    {
        [SerializeField] private Image[] stars;
        [SerializeField] private Sprite star;
        [SerializeField] private Sprite starEmpty;

        public override void Render()
        {
            int iconCount = IsoPanel.Item.Level;

            for (int i = 0; i < stars.Length; i++)
            {
                stars[i].SetSprite(i < iconCount ? star : starEmpty);
            }
        }
    }
}
