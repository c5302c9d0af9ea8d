/*
 * Data sent to the backend to verify a receipt; trackingData is filled in just before
 * verification.
 */
using System.Collections.Generic;
using UnityEngine.Purchasing;

namespace PearlsPeril.Shop
{
    public class Transaction
    {
        public string storeId;
        public string transactionId;
        public string productId;
        public string receiptInBase64;
        public string signature;

        public Dictionary<string, object> trackingData = new Dictionary<string, object>();
    }
}
