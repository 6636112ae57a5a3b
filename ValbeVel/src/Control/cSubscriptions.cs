/*
 * Wraps the platform store implementation for the single yearly subscription product. It exposes
 * whether the user is subscribed, the product's localized price, title, description and expiry,
 * and the purchase, restore and refresh actions. The constructor resolves the store through
 * DependencyService, subscribes to its events and hands it the localized dialog strings.
 * Initialize must then be called so the store loads the product with the per-installation key.
 * Store events are re-raised with this wrapper as the argument, except the failure event, which
 * passes its message through.
 */
using Xamarin.Forms;
using System;
using System.Collections.Generic;
using ValbeVel.Translation;
using System.Dynamic;
using ValbeVel.Entity;

namespace ValbeVel.Control
{
    /// <summary>
    /// The model regarding the current subscriptions. Acts as nothing else than a proxy for the cAppStore. Used to not have the cAppStore directly available in the control class.
    /// </summary>
    public class cSubscriptions
    {
        public delegate void SelfPassingEvent(cSubscriptions subscription);
        public event SelfPassingEvent SubscriptionsUpdated;
        public event PurchaseFailedEvent PurchaseFailed;
        public event SelfPassingEvent PurchaseCancelled;
        public event SelfPassingEvent PurchaseAwaitingParentalApproval;
        public event SelfPassingEvent NoInternetConnection;

        private const string SUBSCRIPTION_PRODUCT_ID = "com.velroza.valbevel.purchases.subscription.duration1year";
        private cAppStore _appStore;
        private bool _initialised;
        
        public cSubscriptions()
        {
            // DependencyService.Get returns the registered platform implementation, or null when
            // none is registered, in which case the next line throws; the handlers attached below
            // stay attached for the wrapper's lifetime.
            _appStore = DependencyService.Get<cAppStore>();
            _appStore.SubscriptionsUpdated += _appStore_SubscriptionsUpdated;
            _appStore.PurchaseFailed += _appStore_PurchaseFailed;
            _appStore.PurchaseCancelled += _appStore_PurchaseCancelled;
            _appStore.PurchaseAwaitingParentalApproval += _appStore_PurchaseAwaitingParentalApproval;
            _appStore.NoInternetConnection += _appStore_NoInternetConnection;

            // The keys repeat the resource names of the localized dialog texts for the buy,
            // cancel, ok, disconnected and restore-prompt texts.
            var Localization = new Dictionary<string, string>();
            Localization.Add("Purchase_ButtonBuy", Strings.Purchase_ButtonBuy);
            Localization.Add("Purchase_ButtonCancel", Strings.Purchase_ButtonCancel);
            Localization.Add("Purchase_ButtonOk", Strings.Purchase_ButtonOk);
            Localization.Add("Purchase_Disconnected", Strings.Purchase_Disconnected);
            Localization.Add("Purchase_RestorePrompt", Strings.Purchase_RestorePrompt);
            _appStore.Localize(Localization);
        }

        public bool IsSubscribed
        {
            get
            {
                bool subscribed = false;

                // The grace check runs first, so qualifying users count as subscribed even with no
                // store data.
                if(GracePeriodForVersion1Users())
                {
                    // Grace period for new version
                    return true;
                }
                else
                {
                    eSubscription subscription = null;
                    if (_appStore.Subscriptions.TryGetValue(SUBSCRIPTION_PRODUCT_ID, out subscription))
                    {
                        // Expiry is compared inclusively with the local current time; a product
                        // missing from the dictionary, or one still at DateTime.MinValue, gives
                        // false.
                        subscribed = subscription.ExpiryDate >= DateTime.Now;
                    }
                }
                return subscribed;
            }
        }

        public string Price_Localized
        {
            get
            {
                // Returns an empty string until the store dictionary holds any entry; the same
                // pattern backs the title, description and expiry getters.
                if (_appStore.Subscriptions.Count > 0)
                {
                    return _appStore.Subscriptions[SUBSCRIPTION_PRODUCT_ID].Price;
                }
                return "";
            }
        }

        public string Title_Localized
        {
            get
            {
                if (_appStore.Subscriptions.Count > 0)
                {
                    return _appStore.Subscriptions[SUBSCRIPTION_PRODUCT_ID].Title;
                }
                return "";
            }
        }

        public string Description_Localized
        {
            get
            {
                if (_appStore.Subscriptions.Count > 0)
                {
                    return _appStore.Subscriptions[SUBSCRIPTION_PRODUCT_ID].Description;
                }
                return "";
            }
        }

        public DateTime ExpiryDate
        {
            get
            {
                if(_appStore.Subscriptions.Count > 0)
                {
                    return _appStore.Subscriptions[SUBSCRIPTION_PRODUCT_ID].ExpiryDate;
                }
                // MinValue here matches the default expiry of a new eSubscription.
                return DateTime.MinValue;
            }
        }

        public void Initialize()
        {
            // The flag is set before the store is called, so only the first call reaches
            // Initialise, even if that call throws.
            if (!_initialised)
            {
                _initialised = true;
                // The key comes from aEncryption.GetKey, which depends on this installation's id.
                _appStore.Initialise(new List<string> { SUBSCRIPTION_PRODUCT_ID }, Association.aEncryption.GetKey());
            }
        }

        public void Purchase()
        {
            _appStore.PurchaseSubscription(SUBSCRIPTION_PRODUCT_ID);
        }

        public void Restore()
        {
            _appStore.Restore();
        }

        public void Refresh()
        {
            _appStore.Refresh();
        }

        private void _appStore_SubscriptionsUpdated(object sender, EventArgs e)
        {
            if (SubscriptionsUpdated != null)
            {
                // Handlers receive this wrapper rather than the store, so they can read
                // IsSubscribed and ExpiryDate directly.
                SubscriptionsUpdated.Invoke(this);
            }
        }

        private void _appStore_PurchaseCancelled(object sender, EventArgs e)
        {
            if (PurchaseCancelled != null)
            {
                PurchaseCancelled.Invoke(this);
            }
        }

        private void _appStore_PurchaseFailed(string ErrorMessage)
        {
            if (PurchaseFailed != null)
            {
                // The failure message is forwarded unchanged.
                PurchaseFailed.Invoke(ErrorMessage);
            }
        }

        private void _appStore_PurchaseAwaitingParentalApproval(object sender, EventArgs e)
        {
            if (PurchaseAwaitingParentalApproval != null)
            {
                PurchaseAwaitingParentalApproval.Invoke(this);
            }
        }

        private void _appStore_NoInternetConnection(object sender, EventArgs e)
        {
            if (NoInternetConnection != null)
            {
                NoInternetConnection.Invoke(this);
            }
        }

        /// <summary>
        /// During the first month of deploying the new version, there is a
        /// grace period for people owning at least one game. Since we do not have the list
        /// of customers owning the old version, we treat is as if the customer would be subscribed
        /// until the 1st of December 2018 (3 weeks)
        /// </summary>
        /// <returns>True if subscribed due to first grace period ending at the 1st of December 2018</returns>
        private bool GracePeriodForVersion1Users()
        {
            // True only before the fixed cutoff and when storage reports version 1 games; after
            // the cutoff, && short-circuits and the storage lookup is skipped.
            return DateTime.Now < new DateTime(2018, 12, 01) && DependencyService.Get<iStorage>().HasVersion1Games();
        }
    }
}
