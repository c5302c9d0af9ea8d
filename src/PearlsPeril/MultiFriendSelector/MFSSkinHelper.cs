namespace PearlsPeril.MultiFriendSelector
{
	using System;
	using System.Collections.Generic;
	using PearlsPeril.Shared;
	using UnityEngine;

	// Shows the header art of the open tab: the inbox's, or the one of the send tab's request type.
	public class MFSSkinHelper : MonoBehaviour
	{
		[Serializable]
		public class Skin
		{
			public FacebookRequestService.RequestType requestType;
			public GameObject content;
		}

		[SerializeField] private GameObject inboxSkin;
		[SerializeField] private List<Skin> skins = new List<Skin>();

		public void SetTypeInbox()
		{
			inboxSkin.SetActive(true);
			ShowSkinsOf(null);
		}

		public void SetType(FacebookRequestService.RequestType requestType)
		{
			inboxSkin.SetActive(false);
			ShowSkinsOf(requestType);
		}

		private void ShowSkinsOf(FacebookRequestService.RequestType? requestType)
		{
			foreach (Skin skin in skins)
			{
				skin.content.SetActive(skin.requestType == requestType);
			}
		}
	}
}
