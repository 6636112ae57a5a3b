/*
 * Stand-in for the Xamarin.InAppBilling package and for Google Play's billing service, which are not
 * here. The store lists the app's one yearly subscription with its title, description and price.
 * No purchase is ever owned: BuyProduct opens the purchase activity with request code 1001, which
 * the device cancels, so the store answers unpaid. Only test code can add an owned purchase.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;

namespace Xamarin.InAppBilling
{
    public static class ItemType
    {
        public const string Product = "inapp";
        public const string Subscription = "subs";
    }

    public enum InAppBillingErrorType
    {
        BillingNotSupported,
        PurchaseFailed
    }

    public class Product
    {
        public string ProductId { get; set; }
        public string Type { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public string Price { get; set; }
    }

    public class Purchase
    {
        public string ProductId { get; set; }
        public long PurchaseTime { get; set; }
    }

    public class InAppBillingServiceConnection
    {
        readonly Activity _activity;

        public InAppBillingServiceConnection(Activity activity, string publicKey)
        {
            _activity = activity;
        }

        public event Action OnConnected;
        public event Action<InAppBillingErrorType, string> OnInAppBillingError;

        public InAppBillingHandler BillingHandler { get; private set; }

        /// <summary>
        /// Binds to the billing service; OnConnected follows on the main thread.
        /// </summary>
        public void Connect()
        {
            BillingHandler = new InAppBillingHandler(_activity);
            SynchronizationContext.Current.Post(_ => OnConnected?.Invoke(), null);
        }

        public void Disconnect()
        {
            BillingHandler = null;
        }
    }

    public class InAppBillingHandler
    {
        const int PURCHASE_REQUEST_CODE = 1001;

        static readonly Product[] Listing =
        {
            new Product
            {
                ProductId = "com.velroza.valbevel.purchases.subscription.duration1year",
                Type = ItemType.Subscription,
                Title = "ValbeVel Subscription (1 year)",
                Description = "A year of quizzes from the Quiz Exchange",
                Price = "$4.99"
            }
        };

        /// <summary>
        /// Purchases this user owns; only tests add to it.
        /// </summary>
        internal static readonly List<Purchase> Owned = new List<Purchase>();

        readonly Activity _activity;

        internal InAppBillingHandler(Activity activity)
        {
            _activity = activity;
        }

        public event Action<int, Purchase> OnProductPurchaseCompleted;
        public event Action<int, string> OnProductPurchasedError;
        public event Action<Bundle> OnInvalidOwnedItemsBundleReturned;
        public event Action<Purchase> OnPurchaseFailedValidation;
        public event Action<string> InAppBillingProcesingError;
        public event Action<int, Bundle> OnGetProductsError;

        public Task<IList<Product>> QueryInventoryAsync(IList<string> skuList, string itemType)
        {
            IList<Product> products = Listing.Where(p => p.Type == itemType && skuList.Contains(p.ProductId)).ToList();
            return Task.FromResult(products);
        }

        public IList<Purchase> GetPurchases(string itemType)
        {
            return Owned.Where(p => Listing.Any(l => l.ProductId == p.ProductId && l.Type == itemType)).ToList();
        }

        public void BuyProduct(Product product)
        {
            _activity.StartActivityForResult(new Intent("com.android.vending.billing.PURCHASE " + product.ProductId), PURCHASE_REQUEST_CODE);
        }

        /// <summary>
        /// Reads a finished purchase from the purchase activity's result. The purchase activity here
        /// is always cancelled, and cancellations are the caller's to handle, so there is none.
        /// </summary>
        public void HandleActivityResult(int requestCode, Result resultCode, Intent data)
        {
        }
    }
}
