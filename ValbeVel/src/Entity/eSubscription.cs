/*
 * Holds the store data for one subscription product: its identifier, localized display texts and
 * the expiry date that cSubscriptions compares with the current time.
 */
using System;

namespace ValbeVel.Entity
{
    // Represents the internal model of a subscription. 
    public class eSubscription
    {
        public DateTime ExpiryDate { get; set; }
        public string Price { get; set; } // Property is used for the display only and has to be localized
        public string ProductId { get; set; }
        public string Title { get; set; } // Property is used for the display only and has to be localized
        public string Description { get; set; } // Property is used for the display only and has to be localized

        /// <summary>
        /// Only the product id is set here, and an expiry of DateTime.MinValue reads as not
        /// subscribed until a later value is assigned.
        /// </summary>
        public eSubscription(string ProductIdentifier)
        {
            ProductId = ProductIdentifier;
            ExpiryDate = DateTime.MinValue; // Since a subscription might be able to updated repeatedly, it is not suitable to determine e.g. a year since the purchase date
        }
    }
}
