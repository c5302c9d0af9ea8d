/*
 * Chat entry carrying a system message text and an icon name.
 */
using Alsanor.MinMVC;

namespace PearlsPeril.AdventureClubs.Chat
{
    public class SystemMessage : ChatMessage
    {
        public string Message { get; set; }
        public string Icon { get; set; }
    }
}
