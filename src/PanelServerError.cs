/*
 * Shows a parsed exception's class, message, stack trace and metadata in four text fields. The
 * restart button destroys the enclosing ErrorUIRoot object. Metadata is turned into a string with
 * DictToString, formatted by JsonFormatter, then clipped the same way as the stack trace.
 */
using PearlsPeril.Shared;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Alsanor.Services.ErrorAnalytics;
using Alsanor.Services.ErrorAnalytics.Internal;

public class PanelServerError : MonoBehaviour
{
	[SerializeField] Button buttonRestart;
	[SerializeField] TMP_Text type;
	[SerializeField] TMP_Text message;
	[SerializeField] TMP_Text stackTrace;
	[SerializeField] TMP_Text metaData;
	
	const int MAX_TEXT_SIZE = 1500;

	void Start()
	{
		buttonRestart.onClick.AddListener(Restart);
	}

	public void Show(ParsedException ex)
	{
		type.text = ex.errorClass;
		message.text = ex.errorMessage;
		stackTrace.text = ClipLongText(ex.stackTrace);
		metaData.text = GetMetaAsText(ex.meta);
	}

	public static string GetMetaAsText(System.Collections.Generic.Dictionary<string, object> dict, int maxLength = MAX_TEXT_SIZE)
	{
		var str = dict.DictToString();
		str = JsonFormatter.FormatJson(str);
		return ClipLongText(str, maxLength);
	}
	
	/// <summary>
	/// Text longer than maxLength keeps its first maxLength characters plus "...", and a maxLength
	/// of zero or less turns clipping off. For example, 1600 characters become 1500 plus "...",
	/// 1503 in all.
	/// </summary>
	static string ClipLongText(string longText, int maxLength = MAX_TEXT_SIZE)
	{
		if (maxLength > 0 && longText.Length > maxLength)
		{
			longText = longText.Substring(0, maxLength) + "...";
		}
		return longText;
	}
	
	void Restart()
	{
		Destroy(GetComponentInParent<ErrorUIRoot>().gameObject);
	}
}
