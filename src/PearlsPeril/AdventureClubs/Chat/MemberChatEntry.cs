/*
 * Fills a member row with the sender's name, text and picture, and wires its delete button to the
 * message's DeleteHandler.
 */
using System;
using PearlsPeril.Shared;
using UnityEngine;
using UnityEngine.UI;

namespace PearlsPeril.AdventureClubs.Chat
{
    public class MemberChatEntry : MonoBehaviour, IChatEntry
    {
        [SerializeField] Text header;
        [SerializeField] Text content;
        [SerializeField] Button optionsButton;
        [SerializeField] Button deleteButton;
        [SerializeField] GameObject optionsContainer;
        [SerializeField] FacebookUserPicture picture;

        Action onDelete;

        void Start()
        {
            deleteButton.onClick.AddListener(OnDelete);
            optionsButton.onClick.AddListener(OnOptions);
        }

        void OnDelete()
        {
            // The handler is set by Init, so a click before Init has no handler to call.
            onDelete();
        }

        public void Init(IChatMessage message)
        {
            var memberMessage = message as MemberMessage;
            header.text = memberMessage.Name;
            content.text = memberMessage.Message;
            onDelete = memberMessage.DeleteHandler;
            picture.LoadUserImage(memberMessage.FbId);
            // Options appear on the player's own messages (CanDelete) or on any message when the
            // player is head.
            var showOptionsButton = memberMessage.CanDelete || memberMessage.IsHead;
            optionsButton.gameObject.SetActive(showOptionsButton);
            // The options panel starts closed on every Init, including re-inits of an existing
            // row.
            ShowOptions(false);
        }

        void OnOptions()
        {
            var showOptions = !optionsContainer.gameObject.activeSelf;
            ShowOptions(showOptions);
        }

        void ShowOptions(bool show)
        {
            optionsContainer.SetActive(show);
        }
    }
}
