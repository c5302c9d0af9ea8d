/*
 * Holds a set of account identifiers and a password as five string properties, any of which may
 * stay null; the one-argument constructor fills only sbs_id.
 */
using System;
namespace Alsanor.Services.Core {
    public class SbsCredentials {
        public SbsCredentials() {
        }

        public SbsCredentials(string sbsId) {
            this.sbs_id = sbsId;
        }

        public string sbs_id { get; set; }

        public string user_id { get; set; }

        public string device_id { get; set; }

        public string password { get; set; }

        public string facebook_id { get; set; }

        public override string ToString() {
            // All five values go into one line in declaration order, nulls printing as empty.
            return String.Format("sbs_id: {0}, user_id: {1}, device_id: {2}, password: {3}, facebook_id: {4}", new object[] {
                this.sbs_id,
                this.user_id,
                this.device_id,
                this.password,
                this.facebook_id
            });
        }
    }
}
