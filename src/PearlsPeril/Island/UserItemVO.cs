/*
 * Holds one row of the friends bar and orders rows by badge count.
 */
using System.Collections;
using System.Collections.Generic;
using PearlsPeril.Backend;
using PearlsPeril.Shared;

namespace PearlsPeril.Island
{
    public class UserItemVO
    {
        public readonly string id;
        public readonly UserType userType;

        public FBUser fbUser;
        public FBBackendUser backendUser;

        public UserItemVO(FBUser fbUser, FBBackendUser backendUser, UserType userType)
        {
            // fbUser must not be null; its id is copied once here, while fbUser and backendUser
            // stay assignable.
            this.id = fbUser.id;
            this.userType = userType ;

            this.fbUser = fbUser;
            this.backendUser = backendUser;
        }

        public enum UserType
        {
            PLAYER,
            FRIEND,
            INVITABLE,
        }
    }

    public class UserItemAscendingHelper : IComparer<UserItemVO>
    {
        /// <summary>
        /// Puts fewer badges first, e.g. 3 before 7; both rows need a backendUser, and equal counts
        /// return 0, so their relative order is not fixed.
        /// </summary>
        public int Compare(UserItemVO vo1, UserItemVO vo2)
        {
            if (vo1.backendUser.badges > vo2.backendUser.badges)
                return 1;

            if (vo1.backendUser.badges < vo2.backendUser.badges)
                return -1;

            return 0;
        }

    }
}
