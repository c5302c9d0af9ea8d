/*
 * Extends IsoGameData with a friend's action list and per-object action counts.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace PearlsPeril.GameState
{
    public class FriendGameData : IsoGameData
    {
        public List<string> friend_actions;
        public Dictionary<string, int> object_actions;
    }
}
