using System;
using System.Collections.Generic;

namespace Umbrella.Billing
{
    using UnityEngine;

    /// <summary>
    /// Keeps the game's product table and pays for its products through StoreBridge; a product is
    /// delivered only on the store's positive answer.
    /// </summary>
    public static class BillingManager
    {
        public static Dictionary<string, BillingProduct> products { get; private set; }
        public static bool isInitializing { get; private set; }
        public static bool isInitialized { get; private set; }
        public static Action ShowSpinner, HideSpinner;

        public static BillingStore store
        {
            get { return Application.isEditor ? BillingStore.EDITOR : BillingStore.STOREBRIDGE; }
        }

        /// <summary>
        /// StoreBridge.doPay takes the price, name and description from the game.
        /// </summary>
        public static bool requiresPrices { get { return store == BillingStore.STOREBRIDGE; } }
        public static bool requiresDescriptions { get { return store == BillingStore.STOREBRIDGE; } }

        static string PurchasedKey(BillingProduct product)
        {
            return "Umbrella.Billing.Purchased." + product.id;
        }

        /// <summary>
        /// Keeps this same table, so edits the game makes to it later reach the manager.
        /// </summary>
        public static void Initialize(string appKey, Dictionary<string, BillingProduct> products, Action<bool> callback)
        {
            BillingManager.products = products;
            foreach (var product in products.Values)
            {
                if (!product.consumable)
                    product.purchased = PlayerPrefs.GetInt(PurchasedKey(product), 0) == 1;
            }

            isInitializing = true;
            StoreBridge.Initialize((result, message) =>
            {
                isInitializing = false;
                isInitialized = result > 0;
                if (isInitialized)
                    StoreBridge.setKey(appKey);
                if (callback != null)
                    callback(isInitialized);
            });
        }

        public static void Purchase(string key, Action<bool> callback)
        {
            BillingProduct product = products[key];
            if (ShowSpinner != null)
                ShowSpinner();

            StoreBridge.doPay(Guid.NewGuid().ToString("N"), product.storeID, (double)(decimal)product.price,
                product.name, product.description, (result, message) =>
            {
                if (HideSpinner != null)
                    HideSpinner();

                bool paid = result > 0;
                if (paid)
                {
                    if (!product.consumable)
                    {
                        product.purchased = true;
                        PlayerPrefs.SetInt(PurchasedKey(product), 1);
                    }
                    if (product.handler != null)
                        product.handler(product);
                }
                else
                {
                    Debug.Log("Purchase of " + product.name + " not completed: " + message);
                }

                if (callback != null)
                    callback(paid);
            });
        }
    }
}
