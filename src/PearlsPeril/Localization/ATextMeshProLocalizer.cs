/*
 * Writes a localized string into whichever text holder the GameObject has, checking in a fixed
 * priority order and caching each component lookup. An explicit ALocalizableComponent target comes
 * first. Then come a TextMeshProUGUI on this object, the first TextMeshProUGUI label under a
 * Button or Toggle, and a legacy UI Text. A warning is logged if none exists.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace PearlsPeril.Localization
{
    public abstract class ATextMeshProLocalizer : ATextLocalizer
    {
        public ALocalizableComponent target;

        private TextMeshProUGUI _textComponent;

        private Button _buttonComponent;
        private Toggle _toggleComponent;

        private Text _nativeTextComponent;

        private TextMeshProUGUI textComponent
        {
            get
            {
                // The bool cast uses Unity's object test, which treats destroyed components as
                // false, so a stale cached reference is fetched again; a component that is absent
                // stays null and is looked up on every access.
                if (!(bool)_textComponent)
                {
                    _textComponent = GetComponent<TextMeshProUGUI>();
                }
                return _textComponent;
            }
        }

        private Button buttonComponent
        {
            get
            {
                if (!(bool)_buttonComponent)
                {
                    _buttonComponent = GetComponent<Button>();
                }
                return _buttonComponent;
            }
        }

        private Toggle toggleComponent
        {
            get
            {
                if (!(bool)_toggleComponent)
                {
                    _toggleComponent = GetComponent<Toggle>();
                }
                return _toggleComponent;
            }
        }

        private Text nativeTextComponent
        {
            get
            {
                if (!(bool)_nativeTextComponent)
                {
                    _nativeTextComponent = GetComponent<Text>();
                }
                return _nativeTextComponent;
            }
        }

        protected override void SetLocalizedText(string text)
        {
            // ALocalizableComponent is a Unity object, so this comparison uses Unity's overloaded
            // inequality and a destroyed target falls through to the component checks.
            if (target != null)
            {
                target.Text = text;
            }
            else if (textComponent)
            {
                textComponent.text = text;
            }
            else if (buttonComponent)
            {
                GetLabel(buttonComponent).text = text;
            }
            else if (toggleComponent)
            {
                GetLabel(toggleComponent).text = text;
            }
            else if (nativeTextComponent)
            {
                nativeTextComponent.text = text;
            }
            else
            {
                Debug.LogWarning(string.Format("There is no TextMeshProUGUI or Text component to update with Text '{0}' on GameObject '{1}'!", text, name));
            }
        }

        public static TextMeshProUGUI GetLabel(Button component)
        {
            // Passing true includes inactive children, and the search also covers the component's
            // own GameObject; index 0 throws if no TextMeshProUGUI exists there.
            return component.GetComponentsInChildren<TextMeshProUGUI>(true)[0];
        }

        public static TextMeshProUGUI GetLabel(Toggle component)
        {
            return component.GetComponentsInChildren<TextMeshProUGUI>(true)[0];
        }
    }
}
