using System.Collections.Generic;
using Helpshift;
using PearlsPeril.Shared;
using UnityEngine;
using UnityEngine.UI;

namespace PearlsPeril.HelpShift
{
	public class HelpshiftInboxView : ContextBehaviour
	{
		[SerializeField]
		private HelpshiftInboxMessageListView messageListPrefab;

		[SerializeField]
		private ScrollRect scrollRect;

		public void ShowInbox(List<HelpshiftInboxMessage> messages)
		{
			ClearContent();
			AddMessages(messages);
		}

		private void AddMessages(List<HelpshiftInboxMessage> messages)
		{
			foreach (HelpshiftInboxMessage message in messages)
			{
				HelpshiftInboxMessageListView messageListView = Instantiate(messageListPrefab);
				messageListView.SetMessage(message);
				messageListView.onToggleExpand += OnToggleExpand;

				messageListView.transform.SetParent(scrollRect.content);
				messageListView.transform.localScale = Vector3.one;
			}
		}

		private void OnToggleExpand(HelpshiftInboxMessageListView messageView, bool isExpanded)
		{
			Canvas.ForceUpdateCanvases();
			SnappableScrollRect snappableScrollRect = scrollRect.GetComponent<SnappableScrollRect>();
			RectTransform rect = messageView.GetComponent<RectTransform>();
			SnappableScrollRect.ScrollFunction easing = SnappableScrollRect.LerpCubicEaseOut;

			snappableScrollRect.ScrollToStartOf(rect, easing, 0.5f);
		}

		private void ClearContent()
		{
			foreach (Transform child in scrollRect.content.transform)
			{
				Destroy(child.gameObject);
			}
		}
	}
}
