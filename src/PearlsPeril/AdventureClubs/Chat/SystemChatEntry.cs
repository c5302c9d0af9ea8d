/*
 * Shows a system message's text, with an icon looked up in the sprite library by its Icon string.
 */
using UnityEngine;
using UnityEngine.UI;
using Alsanor.UguiExtensions.SpriteLibrary;

namespace PearlsPeril.AdventureClubs.Chat
{
    public class SystemChatEntry : MonoBehaviour, IChatEntry
    {
        [SerializeField] Text content;
        [SerializeField] Image icon;
        [SerializeField] SpriteLibrary spriteLibrary;

        public void Init(IChatMessage message)
        {
            var systemMessage = message as SystemMessage;
            content.text = systemMessage.Message;
            icon.sprite = spriteLibrary.FindSprite(systemMessage.Icon);
        }
    }
}
