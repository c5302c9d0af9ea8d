// Stand-in for the Helpshift SDK: the in-app inbox and campaigns, which hold no messages here.
using System.Collections.Generic;

namespace Helpshift
{
	public enum HelpshiftInboxMessageActionType
	{
		UNKNOWN
	}

	public interface HelpshiftInboxMessage
	{
		string GetIdentifier();

		string GetIconImageFilePath();

		string GetTitle();

		string GetBody();

		bool GetReadStatus();

		int GetCountOfActions();

		string GetActionTitle(int index);

		void ExecuteAction(int index, object activity);
	}

	public class HelpshiftInbox
	{
		static readonly HelpshiftInbox instance = new HelpshiftInbox();

		public static HelpshiftInbox getInstance() { return instance; }

		public List<HelpshiftInboxMessage> GetAllInboxMessages() { return new List<HelpshiftInboxMessage>(); }

		public void MarkInboxMessageAsSeen(string identifier) { }

		public void MarkInboxMessageAsRead(string identifier) { }
	}
}

namespace Helpshift.Campaigns
{
	public interface IHelpshiftCampaignsDelegate
	{
		void didReceiveUnreadMessagesCount(int count);
	}

	public class HelpshiftCampaigns
	{
		static readonly HelpshiftCampaigns instance = new HelpshiftCampaigns();
		IHelpshiftCampaignsDelegate campaignsDelegate;

		public static HelpshiftCampaigns getInstance() { return instance; }

		public void SetCampaignsDelegate(IHelpshiftCampaignsDelegate campaignsDelegate) { this.campaignsDelegate = campaignsDelegate; }

		// No campaign messages arrive here, so the unread count is always 0.
		public void RequestUnreadMessagesCount() { campaignsDelegate?.didReceiveUnreadMessagesCount(0); }

		public void AddProperties(Dictionary<string, object> addProperties) { }

		public void ShowInbox(Dictionary<string, object> configMap) { }
	}
}
