/*
 * Shows a journal clue slot either as found, with the clue's sprite and caption, or as missing
 * when no clue data is given.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace PearlsPeril.Journal
{
    public class JournalClue : MonoBehaviour
    {
        public GameObject foundPanel;
        public GameObject missingPanel;
        public Image clueFoundImage;
        public TextMeshProUGUI clueFoundCaption;

        public void Init(ClueData clueData)
        {
            // Null marks an undiscovered clue. The two panels are toggled opposite ways so only
            // one of them is visible.
            if (clueData == null)
            {
                foundPanel.SetActive(false);
                missingPanel.SetActive(true);
            }
            else
            {
                foundPanel.SetActive(true);
                missingPanel.SetActive(false);

                clueFoundImage.SetSprite(clueData.sprite);
                clueFoundCaption.text = clueData.caption;
            }
        }
    }
}
