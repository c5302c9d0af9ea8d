/*
 * Declares a callback that receives the identifier of a clicked inbox push message.
 */
namespace Helpshift
{
	public interface IHelpshiftInboxPushNotificationDelegate
	{
		void OnInboxMessagePushNotificationClicked(string messageIdentifier);
	}
}
