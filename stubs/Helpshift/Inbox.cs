// Stand-in for the Helpshift SDK: the in-app inbox and campaigns. They hold no messages unless a test's own call
// delivers one (HelpshiftInbox.StandIn.Deliver); the unread count is that of the inbox.
using System.Collections.Generic;
using System.Linq;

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
		readonly List<Message> messages = new List<Message>();

		public static HelpshiftInbox getInstance() { return instance; }

		public List<HelpshiftInboxMessage> GetAllInboxMessages() { return messages.Cast<HelpshiftInboxMessage>().ToList(); }

		/// <summary>
		/// No seen state is kept; only the read flag of a delivered message ever changes, through
		/// MarkInboxMessageAsRead.
		/// </summary>
		public void MarkInboxMessageAsSeen(string identifier) { }

		public void MarkInboxMessageAsRead(string identifier)
		{
			foreach (Message message in messages.Where(m => m.identifier == identifier))
				message.read = true;
		}

		internal int UnreadCount { get { return messages.Count(m => !m.read); } }

		/// What the support team sent this player.
		public static class StandIn
		{
			public static void Deliver(string identifier, string title, string body) { instance.messages.Add(new Message { identifier = identifier, title = title, body = body }); }

			public static void Clear() { instance.messages.Clear(); }
		}

		class Message : HelpshiftInboxMessage
		{
			public string identifier, title, body;
			public bool read;

			public string GetIdentifier() { return identifier; }

			public string GetIconImageFilePath() { return null; }

			public string GetTitle() { return title; }

			public string GetBody() { return body; }

			public bool GetReadStatus() { return read; }

			/// <summary>
			/// Delivered messages carry no icon and no actions, so GetActionTitle gives null and
			/// ExecuteAction does nothing for every index, whereas the real SDK's inbox messages
			/// can carry actions.
			/// </summary>
			public int GetCountOfActions() { return 0; }

			public string GetActionTitle(int index) { return null; }

			public void ExecuteAction(int index, object activity) { }
		}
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

		public void RequestUnreadMessagesCount() { campaignsDelegate?.didReceiveUnreadMessagesCount(HelpshiftInbox.getInstance().UnreadCount); }

		public void AddProperties(Dictionary<string, object> addProperties) { }

		public void ShowInbox(Dictionary<string, object> configMap) { }
	}
}
