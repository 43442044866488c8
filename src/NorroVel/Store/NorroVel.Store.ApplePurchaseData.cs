/*
 * Reads a store receipt given as JSON and copies its Store, TransactionID and Payload fields. On
 * any parse error it logs a warning and leaves those fields null.
 */
using Newtonsoft.Json;
using UnityEngine;

namespace NorroVel.Store
{
    public class ApplePurchaseData
    {
        public string Store;
        public string TransactionID;
        public string Payload;

        public ApplePurchaseData(string receipt)
        {
            try
            {
                var appreceipt = JsonConvert.DeserializeObject<ApplePurchaseData>(receipt);

                Store = appreceipt.Store;
                TransactionID = appreceipt.TransactionID;
                Payload = appreceipt.Payload;
            }
            catch
            {
                // This branch is also reached when the JSON deserialises to null, because reading
                // appreceipt then throws.
                Debug.LogWarning("Could not parse receipt: " + receipt);
            }
        }
    }
}
