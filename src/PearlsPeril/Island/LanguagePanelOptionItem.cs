/*
 * One language entry in a list: SetLanguage stores the language and picks its flag by ISO code,
 * SetLabel sets the shown name, and SetSelected drives this object's Toggle.
 */
namespace PearlsPeril.Island
{
    using TMPro;
    using UnityEngine;
    using UnityEngine.UI;
    using Alsanor.UguiExtensions.SpriteLibrary;

    public class LanguagePanelOptionItem : MonoBehaviour
    {
        public AlsanorSystemLanguage language;

        [SerializeField] private TextMeshProUGUI labelComponent;
        [SerializeField] private ASpriteLibrary languageFlags;
        [SerializeField] private Image flagImage;
        
        public void SetLanguage(AlsanorSystemLanguage lang)
        {
            language = lang;
            flagImage.SetSprite(languageFlags[language.ToIsoCode()]);
        }

        public void SetLabel(string langLabel)
        {
            labelComponent.text = langLabel;
        }

        public void SetSelected(bool value)
        {
            // Needs a Toggle component on the same object; it is looked up on every call.
            GetComponent<Toggle>().isOn = value;
        }
    }
}
