/*
 * One row in the language list, holding its language and label and showing selection through the
 * label colour and a marker image. The controller can call SetSelected before Start, so Start
 * reapplies the stored selection colour and sets the label text.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
namespace PearlsPeril.Island
{
    public class LanguagePannelOptionItem : MonoBehaviour
    {

        [SerializeField]
        public Image selectedLanguageMarkerComponent;

        [SerializeField]
        public Button clickArea;
        Color32 selectedColor = new Color32(51, 151, 13, 255);
        Color32 idleColor = new Color32(80, 50, 10, 255);

        public AlsanorSystemLanguage language;
        public string label;
        public TextMeshProUGUI labelComponent;
        bool selected;



        public void SetLanguage(AlsanorSystemLanguage lang)
        {
            language = lang;
        }
        public void SetLabel(string langLabel)
        {
            label = langLabel;
        }

        public void SetSelected(bool value)
        {
            selected = value;
            // Needs Awake to have run, since labelComponent is looked up there.
            labelComponent.color = value == true ? selectedColor : idleColor;
            this.selectedLanguageMarkerComponent.gameObject.SetActive(value);
        }
        void Awake()
        {
            labelComponent = GetComponentInChildren<TextMeshProUGUI>();
        }

        // Use this for initialization
        void Start()
        {
            labelComponent.color = selected == true ? selectedColor : idleColor;
            // The label is copied to the text only here, so calling SetLabel after Start does not
            // update the display.
            labelComponent.text = label;
        }
    }

}
