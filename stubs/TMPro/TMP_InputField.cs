// Stand-in for TextMeshPro: TMP_InputField, which keeps its text and raises its events; no keyboard opens.
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
	public class TMP_InputField : Selectable
	{
		[Serializable]
		public class OnChangeEvent : UnityEvent<string> { }

		[SerializeField]
		protected TMP_Text m_TextComponent;

		[SerializeField]
		protected Graphic m_Placeholder;

		[SerializeField]
		protected string m_Text = string.Empty;

		[SerializeField]
		private OnChangeEvent m_OnValueChanged = new OnChangeEvent();

		public OnChangeEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }

		public string text
		{
			get { return m_Text; }
			set
			{
				// Null becomes empty and the text is stored as given, with no character limit or
				// content validation applied.
				value = value ?? string.Empty;
				if (m_Text == value)
					return;
				m_Text = value;
				if (m_TextComponent != null)
					m_TextComponent.text = m_Text;
				if (m_Placeholder != null)
					m_Placeholder.enabled = m_Text.Length == 0;
				m_OnValueChanged.Invoke(m_Text);
			}
		}
	}
}
