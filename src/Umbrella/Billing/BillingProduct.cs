using System;
using System.Collections.Generic;

namespace Umbrella.Billing
{
    /// <summary>
    /// One entry of the product table; prices and descriptions are filled in by the game when the
    /// manager requires them, and purchased is kept for non-consumables.
    /// </summary>
    public class BillingProduct
    {
        public string id, name, currency, localizedPrice, description;
        public float price;
        public bool consumable, purchased;
        public Action<BillingProduct> handler;
        public Dictionary<BillingStore, string> keys;

        public BillingProduct(string id, string name, bool consumable, Action<BillingProduct> handler,
            Dictionary<BillingStore, string> keys = null)
        {
            this.id = id;
            this.name = name;
            this.consumable = consumable;
            this.handler = handler;
            this.keys = keys;
        }

        /// <summary>
        /// The product id sent to the current store: its own key for that store, else the id.
        /// </summary>
        public string storeID
        {
            get
            {
                if (keys != null && keys.ContainsKey(BillingManager.store))
                    return keys[BillingManager.store];
                return id;
            }
        }
    }
}
