/*
 * Chat entry from a club member, carrying the sender's Facebook id, name and text, a delete
 * permission and the handler to call for deletion.
 */
using System;
using Alsanor.MinMVC;
using PearlsPeril.Shared;

namespace PearlsPeril.AdventureClubs.Chat
{
    public class MemberMessage : ChatMessage
    {
        public string FbId { get; set; }
        public string Name { get; set; }
        public string Message { get; set; }
        public bool CanDelete { get; set; }

        public Action DeleteHandler { get; set; }
    }
}
