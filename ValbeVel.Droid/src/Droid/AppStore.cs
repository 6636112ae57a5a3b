/*
 * Implements the shared cAppStore contract on Android with Xamarin.InAppBilling and registers it
 * with the Xamarin.Forms DependencyService. Initialise stores the product IDs, creates the
 * Subscriptions dictionary and connects. When the connection succeeds, the billing handler's
 * events are wired, and PopulateSubscriptions queries the store's products and the user's
 * purchases to fill Subscriptions with prices, titles and expiry dates. PurchaseSubscription
 * starts a purchase from the cached product list. The result comes back through MainActivity's
 * ActivityResult event and the handler's callbacks, which either refresh Subscriptions or turn
 * failures into the PurchaseFailed, PurchaseCancelled and NoInternetConnection events.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using ValbeVel.Entity;
using Plugin.CurrentActivity;
using Xamarin.Forms;
using Result = Android.App.Result;
using Xamarin.InAppBilling;

[assembly: Dependency(typeof(ValbeVel.Droid.AppStore))]

namespace ValbeVel.Droid
{
    class AppStore : cAppStore
    {
        //Class Constants
        const int BILLING_RESPONSE_RESULT_OK = 0;
        /// <summary>
        /// These values, with OK above, are the Google Play billing response codes that the
        /// purchase-error handler switches on.
        /// </summary>
        const int BILLING_RESPONSE_RESULT_USER_CANCELED = 1;
        const int BILLING_RESPONSE_RESULT_SERVICE_UNAVAILABLE = 2;
        const int BILLING_RESPONSE_RESULT_BILLING_UNAVAILABLE = 3;
        const int BILLING_RESPONSE_RESULT_ITEM_UNAVAILABLE = 4;
        const int BILLING_RESPONSE_RESULT_DEVELOPER_ERROR = 5;
        const int BILLING_RESPONSE_RESULT_ERROR = 6;
        const int BILLING_RESPONSE_RESULT_ITEM_ALREADY_OWNED = 7;
        const int BILLING_RESPONSE_RESULT_ITEM_NOT_OWNED = 8;

        //Class Variables
        InAppBillingServiceConnection _appStoreConnection;
        /// <summary>
        /// Stays null until the connection reports OnConnected, so a PopulateSubscriptions call
        /// made earlier throws inside its own try and is only logged.
        /// </summary>
        InAppBillingHandler _purchaseManager;
        /// <summary>
        /// The current activity, which must be a MainActivity; it forwards the activity results
        /// that complete purchases.
        /// </summary>
        MainActivity _context;

        /// <summary>
        /// Product IDs queried from the store; Initialise replaces this list.
        /// </summary>
        private List<string> _productIDs = new List<string>();
        /// <summary>
        /// The constructor joins the three key fields in the order 1, 3, 2 to form the public key
        /// it passes to the billing connection.
        /// </summary>
        private string _appStorePublicKey2 = "GOOGLE_PLAY_PUBLIC_KEY_PART3";
        private string _appStorePublicKey1 = "GOOGLE_PLAY_PUBLIC_KEY_PART1";
        private string _appStorePublicKey3 = "GOOGLE_PLAY_PUBLIC_KEY_PART2";
        /// <summary>
        /// The last product list returned by the store; PurchaseSubscription looks products up here
        /// and treats null as no connection.
        /// </summary>
        List<Product> _storeItems;

        /// <summary>
        /// Raised only after PopulateSubscriptions finds at least one subscription product.
        /// </summary>
        public event EventHandler SubscriptionsUpdated;
        public event PurchaseFailedEvent PurchaseFailed;
        public event EventHandler PurchaseCancelled;
        public event EventHandler PurchaseAwaitingParentalApproval;
        /// <summary>
        /// Raised for an unreachable store, and also for several billing error codes, product query
        /// errors and failed purchase validation.
        /// </summary>
        public event EventHandler NoInternetConnection;

        /// <summary>
        /// Keyed by product ID, ignoring case; created in Initialise, so it is null before that
        /// call.
        /// </summary>
        public Dictionary<string, eSubscription> Subscriptions { get; set; }

        public AppStore()
        {
            // The connection needs the current Android activity and the public key assembled from
            // the three fields.
            _appStoreConnection = new InAppBillingServiceConnection(global::Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity, _appStorePublicKey1 + _appStorePublicKey3 + _appStorePublicKey2);
            _appStoreConnection.OnConnected += () => { _appStoreConnection_OnConnected(); };
            _context = (MainActivity)CrossCurrentActivity.Current.Activity;
            // Removing the handler before adding it keeps this instance's handler attached to the
            // activity at most once.
            _context.ActivityResult -= _context_ActivityResult;
            _context.ActivityResult += _context_ActivityResult;
        }
        
        /// <summary>
        /// Handlers can only be wired here, because BillingHandler comes from the live connection;
        /// the subscriptions are then loaded straight away.
        /// </summary>
        void _appStoreConnection_OnConnected()
        {
            _purchaseManager = _appStoreConnection.BillingHandler;
            _appStoreConnection.OnInAppBillingError += _appStoreConnection_OnInAppBillingError;
            _purchaseManager.OnProductPurchaseCompleted += _purchaseManager_InAppProductPurchased;
            _purchaseManager.OnProductPurchasedError += _purchaseManager_InAppPurchaseProcessingError;
            _purchaseManager.OnInvalidOwnedItemsBundleReturned += _purchaseManager_ReceivedInvalidProducts;
            _purchaseManager.OnPurchaseFailedValidation += _purchaseManager_OnPurchaseFailedValidation;
            _purchaseManager.InAppBillingProcesingError += _purchaseManager_InAppBillingProcesingError;
            _purchaseManager.OnGetProductsError += _purchaseManager_OnGetProductsError;
            PopulateSubscriptions();
        }

        /// <summary>
        /// Connection-level errors are only logged, and no event reaches callers.
        /// </summary>
        void _appStoreConnection_OnInAppBillingError(InAppBillingErrorType error, string message)
        {

            Log("ValbeVel.Subscribe", "BILLING ERROR: " + message);
        }

        #region Startup
        /// <summary>
        /// Must run first. Subscriptions has to exist before Connect, because a successful
        /// connection calls PopulateSubscriptions, which reads and fills it.
        /// </summary>
        public void Initialise(List<string> productIDs, string Key)
        {
            _productIDs = productIDs;

            Subscriptions = new Dictionary<string, eSubscription>(StringComparer.OrdinalIgnoreCase);
            _appStoreConnection.Connect();
        }
        #endregion

        /// <summary>
        /// Re-queries store products and purchases; errors inside PopulateSubscriptions are logged
        /// there, because that method catches them itself.
        /// </summary>
        public void Refresh()
        {
            try
            {
                PopulateSubscriptions();
            }
            catch (System.Exception ex)
            {
                Debugger.Log(0, "AppStore", ex.ToString());
            }
        }

        public void Localize(Dictionary<string, string> Localization)
        {
        }

        #region Restore
        /// <summary>
        /// Restoring needs no separate store call: the purchases the store reports are re-read, and
        /// their expiry dates are applied to Subscriptions.
        /// </summary>
        public void Restore()
        {
            PopulateSubscriptions();
        }

        /// <summary>
        /// Runs as async void, so callers cannot await it. The outcome is signalled only through
        /// SubscriptionsUpdated or NoInternetConnection, and any exception is logged and swallowed.
        /// </summary>
        private async void PopulateSubscriptions()
        {
            try
            {
                var StoreItems = await _purchaseManager.QueryInventoryAsync(_productIDs, ItemType.Subscription);
                // A null query result is taken to mean there is no connection to the store.
                if (StoreItems == null)
                {
                    NoInternetConnection(this, new EventArgs());
                    return;
                }

                // Cached for PurchaseSubscription, which buys from this list.
                _storeItems = new List<Product>(StoreItems);
                Log("ValbeVel.Subscribe", "StoreItems: " + _storeItems.Count);

                // Purchases come from the handler's owned-items call, separate from the product
                // query above.
                List<Purchase> PurchasedItems = new List<Purchase>(_purchaseManager.GetPurchases(ItemType.Subscription));
                Log("ValbeVel.Subscribe", "PuchasedItems: " + PurchasedItems.Count);

                bool SubscriptionsAvailable = false;
                foreach (var StoreItem in _storeItems)
                {
                    if (StoreItem.Type == ItemType.Subscription)
                    {
                        //Add to Subscription list (if not already there)
                        var ProductId = StoreItem.ProductId;
                        // Existing entries are kept as they are, so repeat calls do not refresh
                        // price, description or title; only the expiry below can change.
                        if (!Subscriptions.ContainsKey(ProductId))
                        {
                            var sub = new eSubscription(ProductId);
                            sub.Price = StoreItem.Price;
                            sub.Description = StoreItem.Description;
                            sub.Title = StoreItem.Title;
                            Log("ValbeVel.Subscribe", "AvailableSubscription: " + sub.Title);
                            Subscriptions.Add(ProductId, sub);
                        }

                        //Flag expiry date from purchases
                        foreach (Purchase Purchased in PurchasedItems)
                        {
                            if (Purchased.ProductId == StoreItem.ProductId)
                            {
                                // PurchaseTime counts milliseconds from the Unix epoch; the expiry
                                // is set to one year after the purchase.
                                DateTime dtDateTime = new DateTime(1970, 1, 1);
                                dtDateTime = dtDateTime.AddMilliseconds(Purchased.PurchaseTime);
                                var dtExpiry = dtDateTime.AddYears(1);

                                Log("ValbeVel.Subscribe", "Current subscription expired: " + dtExpiry.ToString("yyyy-MM-dd"));

                                // Only a later expiry replaces the stored one. With two purchases
                                // of the same product, the later one wins whatever order they are
                                // listed in, and this loop never moves an expiry back.
                                if (dtExpiry > Subscriptions[ProductId].ExpiryDate)
                                {
                                    Subscriptions[ProductId].ExpiryDate = dtExpiry;
                                }
                            }
                        }
                        // Set for any subscription product, even one that has no purchase.
                        SubscriptionsAvailable = true;
                    }
                }
                // Nothing is raised when the store returned no subscription products.
                if (SubscriptionsAvailable && SubscriptionsUpdated != null)
                {
                    SubscriptionsUpdated(this, new EventArgs());
                }
            }
            catch (System.Exception ex)
            {
                Log("ValbeVel.Subscribe", "Failed Getting Subscriptions: " + ex.ToString());
            }
        }
        #endregion

        #region Purchase
        /// <summary>
        /// A product ID not in the cached list is ignored without any event. A null cache means
        /// products were never loaded, and that is reported as NoInternetConnection.
        /// </summary>
        public void PurchaseSubscription(String ProductId)
        {
            if (_storeItems != null)
            {
                foreach (var product in _storeItems)
                {
                    if (product.ProductId == ProductId)
                    {
                        // BuyProduct is sent to the UI thread because the purchase flow starts an
                        // activity, whose result returns through _context_ActivityResult.
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            Log("ValbeVel.Subscribe", "Purchase request submitted");
                            _purchaseManager.BuyProduct(product);
                        });
                    }
                }
            }
            else
            {
                NoInternetConnection(this, new EventArgs());
            }
        }

        /// <summary>
        /// Only request code 1001 is handled. A cancelled result is reported directly; any other
        /// result goes to the billing handler, which then raises its purchase-completed or error
        /// callbacks.
        /// </summary>
        void _context_ActivityResult(object sender, ActivityResultEventArgs e)
        {
            if (e.RequestCode == 1001)
            {
                if (e.ResultCode == Result.Canceled)
                {
                    Log("ValbeVel.Subscribe", "Cancelled");
                    PurchaseCancelled(this, new EventArgs());
                }
                else
                {
                    _purchaseManager.HandleActivityResult(e.RequestCode, e.ResultCode, e.Data);
                }
            }
        }

        /// <summary>
        /// A failure to fetch products is reported as no connection; the response code and bundle
        /// are not examined.
        /// </summary>
        void _purchaseManager_OnGetProductsError(int responseCode, Bundle ownedItems)
        {
            NoInternetConnection(this, new EventArgs());
        }

        /// <summary>
        /// Passes the handler's message straight to PurchaseFailed.
        /// </summary>
        void _purchaseManager_InAppBillingProcesingError(string message)
        {
            PurchaseFailed(message);
        }
          
        /// <summary>
        /// An owned-items bundle the handler cannot read is reported as a failed purchase.
        /// </summary>
        void _purchaseManager_ReceivedInvalidProducts(Bundle ownedItems)
        {
            Log("ValbeVel.Subscribe", "Received invalid product from app store.");
            PurchaseFailed("Invalid Product");
        }

        /// <summary>
        /// Maps Google Play response codes to events. Code 1 raises PurchaseCancelled, codes 2 to 5
        /// raise NoInternetConnection, and 6 and 8 raise PurchaseFailed with an empty message. Code
        /// 7 triggers a refresh so the owned subscription shows its expiry. Codes outside 0 to 8
        /// are only logged.
        /// </summary>
        void _purchaseManager_InAppPurchaseProcessingError(int responseCode, string sku)
        {
            Log("ValbeVel.Subscribe", "PurchasingError: " + responseCode.ToString());

            switch (responseCode)
            {
                case BILLING_RESPONSE_RESULT_OK:
                    //Success
                    break;
                case BILLING_RESPONSE_RESULT_USER_CANCELED:
                    if (PurchaseCancelled != null) { 
                        Log("ValbeVel.Subscribe", "Purchase cancelled");
                        PurchaseCancelled(this, new EventArgs());
                    }
                    break;
                case BILLING_RESPONSE_RESULT_SERVICE_UNAVAILABLE:
                    if (NoInternetConnection != null)
                    {
                        Log("ValbeVel.Subscribe", "Service Unavailable");
                        NoInternetConnection(this, new EventArgs());
                    }
                    break;
                case BILLING_RESPONSE_RESULT_BILLING_UNAVAILABLE:
                    if (NoInternetConnection != null)
                    {
                        Log("ValbeVel.Subscribe", "Billing Unavailable");
                        NoInternetConnection(this, new EventArgs());
                    }
                    break;
                case BILLING_RESPONSE_RESULT_ITEM_UNAVAILABLE:
                    if (NoInternetConnection != null)
                    {
                        Log("ValbeVel.Subscribe", "Item Unavailable");
                        NoInternetConnection(this, new EventArgs());
                    }
                    break;
                case BILLING_RESPONSE_RESULT_DEVELOPER_ERROR:
                    if (NoInternetConnection != null)
                    {
                        Log("ValbeVel.Subscribe", "Developer Error");
                        NoInternetConnection(this, new EventArgs());
                    }
                    break;
                case BILLING_RESPONSE_RESULT_ERROR:
                    Log("ValbeVel.Subscribe", "Result Error");
                    PurchaseFailed("");
                    break;
                case BILLING_RESPONSE_RESULT_ITEM_ALREADY_OWNED:
                    Log("ValbeVel.Subscribe", "Already Owned");
                    PopulateSubscriptions();
                    break;
                case BILLING_RESPONSE_RESULT_ITEM_NOT_OWNED:
                    Log("ValbeVel.Subscribe", "Consumption Failed - Not owned");
                    PurchaseFailed("");
                    break;
            }
        }

        /// <summary>
        /// Refreshes Subscriptions after a purchase, but is skipped when nothing listens to
        /// SubscriptionsUpdated, so the dictionary is not updated in that case.
        /// </summary>
        void _purchaseManager_InAppProductPurchased(int response, Purchase purchase)
        {
            if (SubscriptionsUpdated != null)
            {
                Log("ValbeVel.Subscribe", "Purchase successful");
                PopulateSubscriptions();
            }
        }

        /// <summary>
        /// A purchase that fails the handler's validation is reported as NoInternetConnection, not
        /// PurchaseFailed.
        /// </summary>
        void _purchaseManager_OnPurchaseFailedValidation(Purchase purchase)
        {
            if (NoInternetConnection != null)
            {
                Log("ValbeVel.Subscribe", "Purchase failed validation");
                NoInternetConnection(this, new EventArgs());
            }
        }
        #endregion

        #region Destroy
        /// <summary>
        /// Disconnects from the billing service when the instance is finalized; errors are logged
        /// rather than thrown out of the finalizer.
        /// </summary>
        ~AppStore()
        {
            if (_appStoreConnection != null)
            {
                try
                {
                    _appStoreConnection.Disconnect();
                }
                catch (System.Exception ex)
                {
                    Debugger.Log(0, "AppStore", "Failed disconnecting from Google Play: " + ex.ToString());
                }
            }
        }
        #endregion

        #region Utility
        /// <summary>
        /// Writes at Android info level under the given tag.
        /// </summary>
        private void Log(string Tag, string Message)
        {
            Android.Util.Log.Info(Tag, Message);
        }
        #endregion
    }

    /// <summary>
    /// Carries the request code, result code and intent of an activity result from MainActivity's
    /// ActivityResult event to _context_ActivityResult.
    /// </summary>
    public class ActivityResultEventArgs : EventArgs
    {
        public int RequestCode { get; set; }
        public Result ResultCode { get; set; }
        public Intent Data { get; set; }
    }
}
