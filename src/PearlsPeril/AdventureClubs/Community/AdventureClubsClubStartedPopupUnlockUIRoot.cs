/*
 * Shows a popup after a club is created, displaying the crest and the name of the club passed to
 * Init.
 */
using PearlsPeril.AdventureClubs.Components;
using UnityEngine;
using UnityEngine.UI;

namespace PearlsPeril.AdventureClubs.Community
{
    public class AdventureClubsClubStartedPopupUnlockUIRoot : ABaseSceneRoot
    {
        [SerializeField]
        private AdventureClubsCrestView crestImage;
        [SerializeField]
        private Text clubNameTextField;

        public void Init(AdventureClubModel myClub)
        {
            crestImage.SetCrest(myClub.CrestId);
            clubNameTextField.text = myClub.Name;
        }
    }
}
