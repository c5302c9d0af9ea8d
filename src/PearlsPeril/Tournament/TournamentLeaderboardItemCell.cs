/*
 * Tournament leaderboard cell. It adds gold, silver and bronze backgrounds for the top three
 * positions, and a send-tickets button aimed at the row's user.
 */
using PearlsPeril.Leaderboard;
using PearlsPeril.Tracking;
using UnityEngine;
using UnityEngine.UI;

namespace PearlsPeril.Tournament
{
    public class TournamentLeaderboardItemCell : LeaderboardItemCell
    {
        [SerializeField]
        Image backgroundGold;
        [SerializeField]
        Image backgroundSilver;
        [SerializeField]
        Image backgroundBronze;
        [SerializeField]
        Button sendTicketsBtn;

        SendTicketsButton sendTicketsButton;

        protected override void Awake()
        {
            base.Awake();
            // The SendTicketsButton component sits on the button's own game object, and its
            // tracking source is set once here.
            sendTicketsButton = sendTicketsBtn.gameObject.GetComponent<SendTicketsButton>();
            sendTicketsButton.RequestTrackingSource = TrackingSource.REQUEST_SEND_TICKET_FROM_HIGHSCORE;
        }

        /// <summary>
        /// Positions 1, 2 and 3 each show exactly one background, and other positions show none.
        /// The base medal handling still runs afterwards.
        /// </summary>
        protected override void ApplyMedal(uint position)
        {
            backgroundGold.gameObject.SetActive(position == 1);
            backgroundSilver.gameObject.SetActive(position == 2);
            backgroundBronze.gameObject.SetActive(position == 3);

            base.ApplyMedal(position);
        }

        protected override void EnableSendButton(bool enabled)
        {
            // Returns early if the button component was not found. The receiver id is only updated
            // when enabling, so a hidden button keeps its last id.
            if (sendTicketsButton == null) return;
            if (enabled) sendTicketsButton.ReceiverId = entry.user.id;

            sendTicketsButton.gameObject.SetActive(enabled);
        }
    }
}
