/*
 * Abstract base for chat entries, holding the type, id, creation time, force-scroll flag and
 * IsHead flag shared by every message kind.
 */
using System;
using Alsanor.MinMVC;

namespace PearlsPeril.AdventureClubs.Chat
{
    public abstract class ChatMessage: IChatMessage
    {
        public ChatMessageType Type { get; set; }
        public int Id { get; set; }
        public int CreatedAt { get; set; }
        public bool ForceScrolling { get; set; }
        public bool IsHead { get; set; }
    }
}
