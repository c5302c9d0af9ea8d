/*
 * Shows either the default or the themed reward art, chosen by the theme string, and sets the
 * theme icon from that string.
 */
using UnityEngine;
using PearlsPeril.Shared;

namespace PearlsPeril.AdventureClubs.Scripts.TLQ.Components.Tasks
{
    public class AdventureClubsTLQTaskThemeView : ContextBehaviour
    {
        [SerializeField] private GameObject rewardDefault;
        [SerializeField] private GameObject rewardThemed;
        [SerializeField] private AdventureClubsTLQTaskIconView themeIcon;        

        /// <summary>
        /// Only the exact string "default" shows the default reward. Any other value, including an
        /// empty one, shows the themed reward, and the icon is always set from the theme.
        /// </summary>
        public void ShowTheme(string theme)
        {
            ActivateReward(rewardDefault, theme == "default");
            ActivateReward(rewardThemed, theme != "default");

            themeIcon.SetIcon(theme);
        }

        private void ActivateReward(GameObject reward, bool isActive)
        {
            reward.SetActive(isActive);
        }
    }
}
