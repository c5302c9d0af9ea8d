/*
 * Implements IChatEntry with an empty Init; message data is ignored.
 */
using UnityEngine;

namespace PearlsPeril.AdventureClubs.Chat
{
    public class WelcomeChatEntry : MonoBehaviour, IChatEntry
    {
        public void Init(IChatMessage message)
        {
        }
    }
}
