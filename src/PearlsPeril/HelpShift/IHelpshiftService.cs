/*
 * Declares a wrapper around the Helpshift SDK: setup from StartResponseData, FAQ and conversation
 * screens, and an inbox whose message count changes are sent through a PPSignal<int>.
 */
namespace PearlsPeril.HelpShift {

    using System.Collections.Generic;
    using GameState;
    using Alsanor.Signals;

    public interface IHelpshiftService {
        void Init(StartResponseData startResponseData);
        void ShowFaqs();
        void ShowConversation();

        PPSignal<int> OnMessageCountChanged { get; }
        int GetInboxMessageCount();

        List<Helpshift.HelpshiftInboxMessage> GetInboxMessages();

        /// <summary>
        /// Takes a HelpshiftInboxMessage, the same type that GetInboxMessages returns.
        /// </summary>
        void MarkMessageAsSeenAndRead(Helpshift.HelpshiftInboxMessage message);

        void ShowSingleFaq(string questionPublishId);
        void ShowFaqLink(string faqUrl);
    }
}
