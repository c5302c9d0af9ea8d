// Stand-in for the Unity engine: InputField, which keeps its text, validates it and raises its events; no keyboard opens.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class InputField : Selectable, IPointerClickHandler, ISubmitHandler
	{
		public enum ContentType
		{
			Standard,
			Autocorrected,
			IntegerNumber,
			DecimalNumber,
			Alphanumeric,
			Name,
			EmailAddress,
			Password,
			Pin,
			Custom
		}

		public enum LineType
		{
			SingleLine,
			MultiLineSubmit,
			MultiLineNewline
		}

		public delegate char OnValidateInput(string text, int charIndex, char addedChar);

		[Serializable]
		public class SubmitEvent : UnityEvent<string> { }

		[Serializable]
		public class OnChangeEvent : UnityEvent<string> { }

		[SerializeField]
		protected Text m_TextComponent;

		[SerializeField]
		protected Graphic m_Placeholder;

		[SerializeField]
		private ContentType m_ContentType = ContentType.Standard;

		[SerializeField]
		private LineType m_LineType = LineType.SingleLine;

		[SerializeField]
		private int m_CharacterLimit;

		[SerializeField]
		private SubmitEvent m_OnEndEdit = new SubmitEvent();

		[SerializeField]
		private OnChangeEvent m_OnValueChanged = new OnChangeEvent();

		private OnValidateInput m_OnValidateInput;

		[SerializeField]
		protected string m_Text = string.Empty;

		private bool m_AllowInput;

		public Text textComponent { get { return m_TextComponent; } set { m_TextComponent = value; UpdateLabel(); } }

		public Graphic placeholder { get { return m_Placeholder; } set { m_Placeholder = value; UpdateLabel(); } }

		public ContentType contentType { get { return m_ContentType; } set { m_ContentType = value; } }

		public LineType lineType { get { return m_LineType; } set { m_LineType = value; } }

		public bool multiLine { get { return m_LineType != LineType.SingleLine; } }

		public TouchScreenKeyboardType keyboardType { get; set; }

		public int characterLimit
		{
			get { return m_CharacterLimit; }
			set
			{
				m_CharacterLimit = Math.Max(0, value);
				if (m_CharacterLimit > 0 && m_Text.Length > m_CharacterLimit)
					SetText(m_Text, true);
			}
		}

		public SubmitEvent onEndEdit { get { return m_OnEndEdit; } set { m_OnEndEdit = value; } }

		public OnChangeEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }

		public OnValidateInput onValidateInput { get { return m_OnValidateInput; } set { m_OnValidateInput = value; } }

		public bool isFocused { get { return m_AllowInput; } }

		public string text { get { return m_Text; } set { SetText(value, true); } }

		public void SetTextWithoutNotify(string input) { SetText(input, false); }

		// Each character goes through the validator as if typed; the limit cuts the rest.
		protected virtual void SetText(string value, bool sendCallback)
		{
			value = value ?? string.Empty;
			if (!multiLine)
				value = value.Replace("\n", "").Replace("\t", "");
			string result = value;
			// Without a validator nothing is filtered: contentType only masks the label, while
			// Unity also filters characters by content type, such as digits only for
			// IntegerNumber.
			if (m_OnValidateInput != null)
			{
				result = string.Empty;
				foreach (char c in value)
				{
					char validated = m_OnValidateInput(result, result.Length, c);
					if (validated != 0)
						result += validated;
				}
			}
			if (m_CharacterLimit > 0 && result.Length > m_CharacterLimit)
				result = result.Substring(0, m_CharacterLimit);
			if (m_Text == result)
				return;
			m_Text = result;
			UpdateLabel();
			if (sendCallback)
				m_OnValueChanged.Invoke(m_Text);
		}

		protected void UpdateLabel()
		{
			if (m_TextComponent != null)
				m_TextComponent.text = m_ContentType == ContentType.Password || m_ContentType == ContentType.Pin ? new string('*', m_Text.Length) : m_Text;
			if (m_Placeholder != null)
				m_Placeholder.enabled = string.IsNullOrEmpty(m_Text);
		}

		/// <summary>
		/// Focus is taken at once, with no check for a text component or font; Unity needs both and
		/// activates only on its next LateUpdate.
		/// </summary>
		public void ActivateInputField()
		{
			if (!IsActive() || !IsInteractable())
				return;
			m_AllowInput = true;
		}

		public void DeactivateInputField()
		{
			if (!m_AllowInput)
				return;
			m_AllowInput = false;
			m_OnEndEdit.Invoke(m_Text);
		}

		protected override void OnEnable()
		{
			base.OnEnable();
			UpdateLabel();
		}

		protected override void OnDisable()
		{
			DeactivateInputField();
			base.OnDisable();
		}

		public override void OnSelect(BaseEventData eventData)
		{
			base.OnSelect(eventData);
			ActivateInputField();
		}

		public override void OnDeselect(BaseEventData eventData)
		{
			DeactivateInputField();
			base.OnDeselect(eventData);
		}

		public virtual void OnPointerClick(PointerEventData eventData)
		{
			if (eventData.button != PointerEventData.InputButton.Left)
				return;
			ActivateInputField();
		}

		public virtual void OnSubmit(BaseEventData eventData) { ActivateInputField(); }
	}
}
