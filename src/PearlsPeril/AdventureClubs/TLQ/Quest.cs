/*
 * Declares an empty Quest type with only a parameterless constructor; triggers carry instances as
 * arguments.
 */
using UnityEngine;

namespace PearlsPeril.AdventureClubs.TLQ
{
    public class Quest
    {
        public Quest()
        {}
    }
}
