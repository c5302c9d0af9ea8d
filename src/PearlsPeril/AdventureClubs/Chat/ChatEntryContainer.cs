/*
 * Holds one chat row's content instance and its message type. SetContent instantiates a prefab
 * under the row, and RemoveContent detaches and destroys it so that another prefab can replace it.
 */
using UnityEngine;

namespace PearlsPeril.AdventureClubs.Chat
{
    public class ChatEntryContainer : MonoBehaviour
    {
        public ChatMessageType Type { get; private set; }
        public Transform Content { get; private set; }

        public void RemoveContent()
        {
            Content.SetParent(null);
            Destroy(Content.gameObject);
            Content = null;
        }

        public void SetContent(GameObject contentPrefab, ChatMessageType contentType)
        {
            Content = Instantiate(contentPrefab).transform;
            Content.SetParent(transform, false);
            Type = contentType;
        }
    }
}
