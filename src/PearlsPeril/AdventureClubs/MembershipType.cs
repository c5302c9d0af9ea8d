/*
 * Two fixed membership values, each holding the string sent to the backend: ApprovalNeeded is sent
 * as "open" and Open as "auto_open". FromString maps a backend string back to the shared instance
 * and returns null for any other string.
 */
namespace PearlsPeril.AdventureClubs
{
    public class MembershipType
    {
        public readonly string BackendCallValue;

        public static readonly MembershipType ApprovalNeeded = new MembershipType("open");
        public static readonly MembershipType Open = new MembershipType("auto_open");

        MembershipType(string backendCallValue)
        {
            BackendCallValue = backendCallValue;
        }

        public override string ToString()
        {
            return BackendCallValue;
        }

        public static MembershipType FromString(string membershipType)
        {
            if (ApprovalNeeded.BackendCallValue == membershipType)
            {
                return ApprovalNeeded;
            }

            if (Open.BackendCallValue == membershipType)
            {
                return Open;
            }

            return null;
        }
    }
}
