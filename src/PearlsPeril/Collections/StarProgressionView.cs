/*
 * Sets each star image's fill from the list, matched by index, so the list needs at least as many
 * entries as there are stars.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace PearlsPeril.Collections
{
    public class StarProgressionView : MonoBehaviour
    {
        [SerializeField]
        Image[] stars;
        
        public Image[] Stars => stars;

        public void SetStars(List<float> fillAmounts)
        {
            for (var i = 0; i < stars.Length; i++)
            {
                var star = stars[i];
                star.fillAmount = fillAmounts[i];
            }
        }
    }
}
