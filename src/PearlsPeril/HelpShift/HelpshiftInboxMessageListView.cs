using System;
using System.Collections;
using System.Runtime.CompilerServices;
using Helpshift;
using PearlsPeril.MultiFriendSelector;
using PearlsPeril.Shared;
using UnityEngine;
using UnityEngine.UI;
using Alsanor.Coroutines;
using Alsanor.MinMVC;
using Alsanor.Services.Tracking.LifeCycle;
using Alsanor.UnityFramework;

namespace PearlsPeril.HelpShift
{
	public class HelpshiftInboxMessageListView : ContextBehaviour
	{
		[Inject]
		public IHelpshiftService helpshiftService;
		[Inject]
		public IWooroutineRunner wooroutineRunner;
		[Inject]
		public ISceneManager sceneManager;

		[SerializeField]
		private Text title;

		[SerializeField]
		private Text bodyShort;

		[SerializeField]
		private Text bodyExpanded;

		[SerializeField]
		private Image messageIcon;

		[SerializeField]
		private Image unreadIcon;

		[SerializeField]
		private Button toggleExpandButton;

		[SerializeField]
		private Image toggleExpandArrow;

		[SerializeField]
		private GameObject bodyExpandedContainer;

		[SerializeField]
		private HelpshiftActionButton helpshiftActionButton;

		private const int MAX_CHARS_BEFORE_TRUNCATE = 55;

		private HelpshiftInboxMessage message;

		public Action<HelpshiftInboxMessageListView, bool> onToggleExpand;

		private void Awake()
		{
			Context.Inject(this);
			toggleExpandButton.onClick.AddListener(OnExpand);
			bodyShort.gameObject.SetActive(true);
			bodyExpandedContainer.gameObject.SetActive(false);
		}

		private void OnDisable()
		{
			if (!IsTruncated())
			{
				helpshiftService.MarkMessageAsSeenAndRead(message);
			}
		}

		private void OnExpand()
		{
			helpshiftService.MarkMessageAsSeenAndRead(message);
			toggleExpandArrow.transform.Rotate(Vector3.forward, 180f);
			bodyShort.gameObject.SetActive(!bodyShort.gameObject.activeSelf);
			bodyExpandedContainer.gameObject.SetActive(!bodyExpandedContainer.gameObject.activeSelf);

			if (onToggleExpand != null)
			{
				onToggleExpand(this, bodyExpandedContainer.gameObject.activeSelf);
			}

			unreadIcon.gameObject.SetActive(false);
		}

		public void SetMessage(HelpshiftInboxMessage message)
		{
			this.message = message;

			title.text = message.GetTitle().FilterSurrogates();
			string body = message.GetBody().FilterSurrogates();
			bodyShort.text = FormatMessageBody(body);
			bodyExpanded.text = body;

			toggleExpandButton.gameObject.SetActive(IsTruncated());
			unreadIcon.gameObject.SetActive(!message.GetReadStatus());

			Sprite icon = HelpshiftInboxHelper.LoadSpriteFromMessage(message.GetIconImageFilePath());
			if (icon != null)
			{
				messageIcon.sprite = icon;
			}

			if (message.GetCountOfActions() > 0)
			{
				helpshiftActionButton.SetMessageAction(0, message, new Action(HandleActionButtonClick));
			}
			else
			{
				helpshiftActionButton.gameObject.SetActive(false);
			}
		}

		private void HandleActionButtonClick()
		{
			sceneManager.Unload<NotificationsInboxPopupRoot>();
			wooroutineRunner.StartCoroutine(CheckAppLinksDelayed());
		}

		private IEnumerator CheckAppLinksDelayed()
		{
			yield return new WaitForSecondsRealtime(0.5f);
			TrackingLifeCycleDispatcher.CheckAppLinks();
		}

		private string FormatMessageBody(string messageBody)
		{
			return messageBody.Length > MAX_CHARS_BEFORE_TRUNCATE ? string.Format("{0}...", messageBody.Substring(0, MAX_CHARS_BEFORE_TRUNCATE)) : messageBody;
		}

		private bool IsTruncated()
		{
			return message.GetBody().Length > MAX_CHARS_BEFORE_TRUNCATE;
		}
	}
}
