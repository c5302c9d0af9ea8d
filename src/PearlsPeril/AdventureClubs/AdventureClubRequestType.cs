/*
 * Defines a fixed set of nine adventure club request kinds, each a singleton pairing an integer
 * code with a string name, and maps those strings back to their instances. The nested Enum mirrors
 * the integer codes, and RequestTypeForString resolves incoming strings through a dictionary built
 * from the same instances.
 */
#region using
using System;
using System.Collections.Generic;

using PearlsPeril.Shared;
#endregion

namespace PearlsPeril.AdventureClubs
{
    public sealed class AdventureClubRequestType : TypeSafeEnum
    {
        private readonly string requestType;

        #region class Enum
        /// <summary>
        /// These compile-time ints can serve as switch case labels, which the instances cannot;
        /// they run from 0 to 8 without gaps and must match the values passed to the constructors
        /// below.
        /// </summary>
        public class Enum {
          public const int INVITE_REQUEST = 0;
          public const int INVITE_ACCEPT = 1;
          public const int INVITE_FAILURE = 2;
          public const int INVITE_REJECT = 3;
          public const int JOIN_REQUEST = 4;
          public const int JOIN_ACCEPT = 5;
          public const int JOIN_FAILURE = 6;
          public const int JOIN_REJECT = 7;
          public const int DISOWN = 8;
        }
        #endregion

        /// <summary>
        /// The constructor is private, so the static fields below are the only instances that can
        /// exist.
        /// </summary>
        private AdventureClubRequestType(int value, string name) : base(value, name)
        {
        }

        /// <summary>
        /// The lookup is an exact, case-sensitive match on the name; a string missing from
        /// typeByName returns null instead of throwing.
        /// </summary>
        public static AdventureClubRequestType RequestTypeForString(string stringId) {
            return typeByName.GetValueOrDefault(stringId);
        }

        public static readonly AdventureClubRequestType INVITE_REQUEST = new AdventureClubRequestType(Enum.INVITE_REQUEST, "club_invite");
        public static readonly AdventureClubRequestType INVITE_ACCEPT = new AdventureClubRequestType(Enum.INVITE_ACCEPT, "club_invite_accept");
        public static readonly AdventureClubRequestType INVITE_FAILURE = new AdventureClubRequestType(Enum.INVITE_FAILURE, "club_invite_failure");
        public static readonly AdventureClubRequestType INVITE_REJECT = new AdventureClubRequestType(Enum.INVITE_REJECT, "club_invite_reject");

        public static readonly AdventureClubRequestType JOIN_REQUEST = new AdventureClubRequestType(Enum.JOIN_REQUEST, "club_join");
        public static readonly AdventureClubRequestType JOIN_ACCEPT = new AdventureClubRequestType(Enum.JOIN_ACCEPT, "club_join_accept");
        public static readonly AdventureClubRequestType JOIN_FAILURE = new AdventureClubRequestType(Enum.JOIN_FAILURE, "club_join_failure");
        public static readonly AdventureClubRequestType JOIN_REJECT = new AdventureClubRequestType(Enum.JOIN_REJECT, "club_join_reject");

        public static readonly AdventureClubRequestType DISOWN = new AdventureClubRequestType(Enum.DISOWN, "club_disown");

        /// <summary>
        /// This must stay declared after the instance fields, because static initializers run in
        /// textual order and moving it up would store null values. Its keys repeat the constructor
        /// names and must be kept in step with them.
        /// </summary>
        private static readonly Dictionary<string, AdventureClubRequestType> typeByName = new Dictionary<string, AdventureClubRequestType>() {
            { "club_invite", INVITE_REQUEST },
            { "club_invite_accept", INVITE_ACCEPT },
            { "club_invite_failure", INVITE_FAILURE },
            { "club_invite_reject", INVITE_REJECT },
            { "club_join", JOIN_REQUEST },
            { "club_join_accept", JOIN_ACCEPT },
            { "club_join_failure", JOIN_FAILURE },
            { "club_join_reject", JOIN_REJECT },
            { "club_disown", DISOWN }
        };
    }
}
