/*
 * Chat entry carrying a welcome title and its message text.
 */
using Alsanor.MinMVC;

namespace PearlsPeril.AdventureClubs.Chat
{
    public class WelcomeMessage: ChatMessage
    {
        public string Title { get; set; }
        public string Message { get; set; } 
    }
}
