/*
 * Lets a legacy InputField handle editing while a TextMeshPro label shows the text. Start swaps in
 * a hidden, zero-size Text as the field's text component and copies each value change to tmp.
 * Selecting the field hides the placeholder.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

[RequireComponent(typeof(InputField))]
public class TMPInputField : MonoBehaviour, ISelectHandler
{
    public TextMeshProUGUI tmp;
    public Graphic placeholder;

    private Text dummyText;
    private InputField inputField;

    private void Start() {
        inputField = GetComponent<InputField>();
        CreateDummyText();
        inputField.textComponent = dummyText;
        inputField.onValueChanged.AddListener(HandleValueChanged);
        inputField.lineType = InputField.LineType.MultiLineNewline;
        // Updates the canvases once while the dummy text is still enabled, then hides it so only
        // the TMP label is visible.
        Canvas.ForceUpdateCanvases();
        dummyText.enabled = false;
    }

    private void CreateDummyText() {
        dummyText = new GameObject("DummyText", typeof(Text)).GetComponent<Text>();
        dummyText.transform.SetParent(transform.parent);
        dummyText.transform.SetAsFirstSibling();
        dummyText.supportRichText = false;
        dummyText.font = Resources.GetBuiltinResource<Font>("Arial.ttf");
        dummyText.fontSize = 0;
        dummyText.rectTransform.anchoredPosition = Vector2.zero;
    }

    private void HandleValueChanged(string text) {
        tmp.text = text;
    }

    public void OnSelect(BaseEventData eventData) {
        placeholder.gameObject.SetActive(false);
    }
}
