/*
 * Demonstrates the billing flow in Unity. Start registers four products with purchase callbacks,
 * passes them to BillingManager and, when the store asks, fills in prices and descriptions. OnGUI
 * redraws every frame from BillingManager's state: initialization progress, a retry button, a
 * loading message while the spinner hooks report work, or the purchase buttons. Coin purchases
 * raise a balance kept in PlayerPrefs through the static coins property. A clear button wipes all
 * PlayerPrefs and leaves the screen on a restart message.
 */
using System.Collections.Generic;

namespace Umbrella.Billing
{
    using UnityEngine;

    public class BillingDemo : MonoBehaviour
    {
        /// <summary>
        /// cleared is set after PlayerPrefs.DeleteAll and is never reset while this component
        /// lives. loading is changed only by the spinner hooks set in Start.
        /// </summary>
        private bool cleared, loading;

        void Start()
        {
            // Keys are the local ids that OnGUI and Purchase use. Each product gets a store id, a
            // display title, a flag (true for the coin products, false for the button removals)
            // and a callback that receives the product. Only remove_button_1 also passes a
            // per-store key map, with one entry for BillingStore.EDITOR.
            Dictionary<string, BillingProduct> product_db = new Dictionary<string, BillingProduct>()
            {
                {"remove_button_1", new BillingProduct("com.umbrella.billingtest.remove_button_1", "Remove Button 1", false, (product) => 
                        Debug.Log("Purchased Remove Button 1"),
                new Dictionary<BillingStore, string>() {
                    { BillingStore.EDITOR, "custom.key.for.this.adaptor.as.example" }
                }
                )},
                {"remove_button_2", new BillingProduct("com.umbrella.billingtest.remove_button_2", "Remove Button 2", false, (product) => 
                        Debug.Log("Purchased Remove Button 2")
                )},
                {"1coin", new BillingProduct("com.umbrella.billingtest.1coin", "1 Coin", true, (product) => {
                        Debug.Log("Purchased 1 Coin");
                        // This reads and then writes through the PlayerPrefs-backed property, so a
                        // balance of 3 becomes 4.
                        BillingDemo.coins++;
                    }
                )},
                {"5coins", new BillingProduct("com.umbrella.billingtest.5coins", "5 Coins", true, (product) => { 
                        Debug.Log("Purchased 5 Coins");
                        // Adds five in one write, so a balance of 3 becomes 8.
                        BillingDemo.coins+= 5; 
                    }
                )},
            };

            // The completion callback only logs the state it receives. OnGUI does not wait on it;
            // it polls isInitialized and isInitializing every frame.
            BillingManager.Initialize("YOUR_BILLING_APP_KEY", product_db, (state) => 
            { Debug.Log("BillingManager Initialized " + state); });
            // These hooks only toggle loading, which OnGUI reads to replace the purchase buttons
            // with a loading label.
            BillingManager.ShowSpinner = () => { loading = true; };
            BillingManager.HideSpinner = () => { loading = false; };
               
            // These fields are written into the product_db entries after Initialize has been
            // called, and only when BillingManager reports that the store needs them. The button
            // products get price 10 and the coin products 0.99, all with the same localized text.
            if (BillingManager.requiresPrices)
            {
                product_db["remove_button_1"].price = 10;
                product_db["remove_button_1"].currency = "CNY";
                product_db["remove_button_1"].localizedPrice = "0.99 ¥";
                product_db["remove_button_2"].price = 10;
                product_db["remove_button_2"].currency = "CNY";
                product_db["remove_button_2"].localizedPrice = "0.99 ¥";
                product_db["1coin"].price = 0.99f;
                product_db["1coin"].currency = "CNY";
                product_db["1coin"].localizedPrice = "0.99 ¥";
                product_db["5coins"].price = 0.99f;
                product_db["5coins"].currency = "CNY";
                product_db["5coins"].localizedPrice = "0.99 ¥";
            }

            if (BillingManager.requiresDescriptions)
            {
                product_db["remove_button_1"].description = "Remove Button 1";
                product_db["remove_button_2"].description = "Remove Button 2";
                product_db["1coin"].description = "Purchase 1 Coin";
                product_db["5coins"].description = "Purchase 5 Coins";
            }
        }

        /// <summary>
        /// The balance lives in PlayerPrefs, so it outlasts a restart. A missing key reads as 0,
        /// which is also what it reads after the clear button.
        /// </summary>
        public static int coins
        {
            get
            {
                return PlayerPrefs.GetInt("Umbrella.Billing.Demo.Coins", 0);
            }
            set
            {
                PlayerPrefs.SetInt("Umbrella.Billing.Demo.Coins", value);
            }
        }

        void OnGUI()
        {
            // Scales the GUI uniformly so that a layout sized for 320 pixels fills the screen
            // width. At a width of 960 the factor is 3. z is reset to 1 so depth is not scaled.
            Vector3 scale = Vector3.one * (Screen.width / 320f);
            scale.z = 1;
            // The previous matrix is saved here and restored at the end, so other OnGUI code is
            // not drawn with this scale.
            Matrix4x4 svMat = GUI.matrix;
            GUI.matrix = Matrix4x4.TRS(Vector3.zero, Quaternion.identity, scale);
            // The branch order sets priority: the cleared message overrides everything, then
            // initialization state. The purchase UI appears only once BillingManager is
            // initialized.
            if (cleared)
            {
                GUILayout.Label("PlayerPrefs cleared - Please restart demo");
            }
            else if (!BillingManager.isInitialized)
            {
                if (BillingManager.isInitializing)
                {
                    GUILayout.Label("Initializing...");
                }
                else
                {
                    GUILayout.Label("Initialize failed");
                    if (GUILayout.Button("Try again"))
                    {
                        // The retry reuses the product table BillingManager already holds instead
                        // of rebuilding product_db.
                        BillingManager.Initialize("YOUR_BILLING_APP_KEY", BillingManager.products, (success) => { Debug.Log("BillingManager Initialized"); });
                    }
                }
            }
            else
            {
                if (loading)
                {
                    GUILayout.Label("Loading...");
                }
                else
                {
                    GUILayout.Label("Coins : " + coins);
                    if (GUILayout.Button("Clear PlayerPrefs"))
                    {
                        // DeleteAll removes every PlayerPrefs key, not only the coin balance,
                        // which is why the label asks for a restart.
                        PlayerPrefs.DeleteAll();
                        cleared = true;
                    }

                    // Once a button product reports purchased, its button is replaced by a label,
                    // so it cannot be bought again here. The coin buttons below stay available for
                    // repeat purchases.
                    if (BillingManager.products["remove_button_1"].purchased)
                        GUILayout.Label("Button 1 removed");
                    else if (GUILayout.Button("Remove Button 1 - " + BillingManager.products["remove_button_1"].localizedPrice))
                        BillingManager.Purchase("remove_button_1", null);

                    if (BillingManager.products["remove_button_2"].purchased)
                        GUILayout.Label("Button 2 removed");
                    else if (GUILayout.Button("Remove Button 2 - " + BillingManager.products["remove_button_2"].localizedPrice))
                        BillingManager.Purchase("remove_button_2", null);

                    if (GUILayout.Button("Purchase 1 Coin - " + BillingManager.products["1coin"].localizedPrice))
                        BillingManager.Purchase("1coin", null);
                    
                    // Only this purchase passes a result handler; the other three pass null.
                    if (GUILayout.Button("Purchase 5 Coins - " + BillingManager.products["5coins"].localizedPrice))
                        BillingManager.Purchase("5coins", (success) => { Debug.Log("This one has a handler! Result : " + success); });
                }
            }

            GUI.matrix = svMat;
        }
    }
}
