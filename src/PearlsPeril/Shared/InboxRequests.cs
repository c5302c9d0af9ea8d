/*
 * Data holders for inbox and send requests. InboxRequests groups active and expired InboxRequest
 * entries, each pairing a friend with an app request. SendRequest marks a friend as selected or
 * not, and is selected by default.
 */
using System.Collections.Generic;
using PearlsPeril.Backend;

namespace PearlsPeril.Shared
{
    public class InboxRequests
    {
        public List<InboxRequest> requests;
        public List<InboxRequest> expiredRequests;

        public InboxRequests()
        {
            requests = new List<InboxRequest>();
            expiredRequests = new List<InboxRequest>();
        }

        public bool HasRequests()
        {
            return Amount() > 0;
        }

        /// <summary>
        /// Counts both lists, so expired requests alone make HasRequests true.
        /// </summary>
        public int Amount()
        {
            return requests.Count + expiredRequests.Count;
        }
    }
    
    public class InboxRequest
    {
        public FbAppRequest request;
        public FBUser friend;

        /// <summary>
        /// Not set by the constructor.
        /// </summary>
        public string message;

        public InboxRequest(FBUser friend,FbAppRequest request)
        {
            this.friend = friend;
            this.request = request;
        }
    }

    public class SendRequest
    {
        public FBUser friend;
        public bool selected;
        
        public SendRequest(FBUser friend, bool selected = true)
        {
            this.friend = friend;
            this.selected = selected;
        }
    }
}
