using System.Collections.Generic;
using System.Linq;
using Helpshift;
using PearlsPeril.GameState;
using Alsanor.Signals;

namespace PearlsPeril.HelpShift
{
	public class NullHelpshiftService : IHelpshiftService
	{
		public PPSignal<int> OnMessageCountChanged
		{
			get { return onMessageCountChanged; }
		}

		private readonly PPSignal<int> onMessageCountChanged = new PPSignal<int>();

		private readonly List<HelpshiftInboxMessage> messages = new List<HelpshiftInboxMessage>();

		public void Init(StartResponseData startResponseData)
		{
			messages.Clear();
			DummyHelpshiftInboxMessage dummyMessage = DummyHelpshiftInboxMessage.CreateDummyMessage();
			dummyMessage.title = "URGENT!🎁 " + dummyMessage.title;
			dummyMessage.titleColor = "#000000";
			dummyMessage.backgroundColor = "#CC0000";
			dummyMessage.body = "訃なッ大大ヲロサヘ東車くお紹年ユセシヱ実弊リソハワ会役ぱひ駆掲レくも石白稿チサタミ辺必大5表むラなで現両偉クで。And some english.";
			dummyMessage.bodyColor = "#000000";
			dummyMessage.readStatus = false;
			messages.Add(dummyMessage);

			dummyMessage = DummyHelpshiftInboxMessage.CreateDummyMessage();
			messages.Add(dummyMessage);

			dummyMessage = DummyHelpshiftInboxMessage.CreateDummyMessage();
			messages.Add(dummyMessage);

			dummyMessage = DummyHelpshiftInboxMessage.CreateDummyMessage();
			messages.Add(dummyMessage);

			dummyMessage = DummyHelpshiftInboxMessage.CreateDummyMessage();
			dummyMessage.title += " 2";
			dummyMessage.backgroundColor = "#00CC00";
			dummyMessage.body = "This is another message for testing #2";
			dummyMessage.bodyColor = "#000000";
			dummyMessage.readStatus = true;
			messages.Add(dummyMessage);
		}

		public void ShowFaqs()
		{
		}

		public void ShowSingleFaq(string helpshiftQuestionPublishId)
		{
		}

		public void ShowFaqLink(string url)
		{
		}

		public void ShowConversation()
		{
		}

		public List<HelpshiftInboxMessage> GetInboxMessages()
		{
			return messages;
		}

		public int GetInboxMessageCount()
		{
			return messages.Count(x => x.GetReadStatus() == false);
		}

		public void MarkMessageAsSeenAndRead(HelpshiftInboxMessage message)
		{
			var dummyMessage = (DummyHelpshiftInboxMessage)message;
			dummyMessage.readStatus = true;
			onMessageCountChanged.Dispatch(GetInboxMessageCount());
		}
	}
}
