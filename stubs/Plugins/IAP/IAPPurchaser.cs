// Stand-in for the in-app purchase client over the platform's store (Chiji.IAP.IAPPurchaser): there is no store
// here, so every real-money purchase is answered unpaid and credits nothing. It lists no store products, so the
// recharge list shows the server's prices.
using System.Collections.Generic;
using UnityEngine;

namespace Chiji.IAP
{
    public class IAPPurchaser
    {
        // Store product ids, and their prices as the store formats them, index for index: none here.
        public static readonly string[] kProductIDs = new string[0];
        public static readonly string[] productPrices = new string[0];

        private static readonly IAPPurchaser s_Instance = new IAPPurchaser();

        private readonly object m_Lock = new object();
        private readonly List<string> m_Requested = new List<string>();

        public static IAPPurchaser instance
        {
            get { return s_Instance; }
        }

        // Every product id asked for so far, oldest first (a copy); each was answered unpaid.
        public List<string> requestedProductIDs
        {
            get { lock (m_Lock) return new List<string>(m_Requested); }
        }

        public void BuyConsumable(string productId)
        {
            lock (m_Lock) m_Requested.Add(productId);
            Debug.LogWarning("[IAP] purchase of " + productId + " not paid: no store is available");
        }
    }
}
