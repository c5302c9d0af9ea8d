/*
 * Cell contract: Init with a LeaderboardEntry and an odd flag defaulting to false, a visibility
 * notice, and a reuse identifier.
 */
using UnityEngine;
using Alsanor.UnityFramework;

namespace PearlsPeril.Leaderboard
{
	public interface ILeaderboardItemCell
	{
		void Init(LeaderboardEntry entry, bool odd = false);

		void NotifyBecameVisible();

		string GetReuseIdentifier();
	}
}
