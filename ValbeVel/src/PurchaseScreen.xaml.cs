/*
 * Shows a subscription offer and drives purchase and restore through a subscription controller.
 * The constructor that takes a controller subscribes to its five events, asks it to refresh, then
 * fills the labels from its current state. Each event handler re-renders the labels through
 * UpdateSubscriptionDetails, and may also show a message or an alert. Purchase and restore taps
 * show a busy indicator, which UpdateSubscriptionDetails and DisplayMessage hide again. When an
 * update reports an active subscription, the page pops itself off the navigation stack.
 */
using System;

using Xamarin.Forms;

using ValbeVel.Translation;
using ValbeVel.Control;

namespace ValbeVel
{
    public partial class PurchaseScreen : ContentPage
    {
        /// <summary>
        /// Set only by the controller-taking constructor. The purchase, restore and failure
        /// handlers dereference it, so a page built with the parameterless constructor cannot use
        /// them.
        /// </summary>
        private cSubscriptions _subscriptionController;
    
        public PurchaseScreen()
        {
            Initialise();
        }

        /// <summary>
        /// Initialise runs first because the handlers and UpdateSubscriptionDetails use the labels
        /// created by InitializeComponent. Handlers are attached before Refresh, so any event
        /// Refresh raises reaches this page.
        /// </summary>
        public PurchaseScreen(cSubscriptions SubscriptionController)
        {
            Initialise();
            _subscriptionController = SubscriptionController;
            _subscriptionController.SubscriptionsUpdated += _subscriptionController_SubscriptionsUpdated;
            _subscriptionController.PurchaseFailed += _subscriptionController_PurchaseFailed;
            _subscriptionController.PurchaseCancelled += _subscriptionController_PurchaseCancelled;
            _subscriptionController.PurchaseAwaitingParentalApproval += _subscriptionController_PurchaseAwaitingParentalApproval;
            _subscriptionController.NoInternetConnection += _subscriptionController_NoInternetConnection;
            _subscriptionController.Refresh();
            // Renders whatever data the controller already holds, without waiting for an update
            // event.
            UpdateSubscriptionDetails(_subscriptionController);
        }

        /// <summary>
        /// Puts the subscribe-button string in the title and shows the disconnected message in the
        /// description area.
        /// </summary>
        private void _subscriptionController_NoInternetConnection(cSubscriptions subscriptions)
        {
            DescriptionLabel.IsVisible = true;
            TitleLabel.Text = Strings.StartPage_SubscribeButton;
            DisplayMessage(Strings.Purchase_Disconnected);
        }

        private void _subscriptionController_PurchaseAwaitingParentalApproval(cSubscriptions subscriptions)
        {
            UpdateSubscriptionDetails(subscriptions);
            DisplayMessage(Strings.Purchase_AwaitingParentalApproval);
        }

        private void _subscriptionController_PurchaseCancelled(cSubscriptions subscriptions)
        {
            UpdateSubscriptionDetails(subscriptions);
        }

        /// <summary>
        /// This event carries only the message, so the subscription details are read from the
        /// stored controller.
        /// </summary>
        private void _subscriptionController_PurchaseFailed(string ErrorMessage)
        {
            UpdateSubscriptionDetails(_subscriptionController);
            DisplayAlert(Strings.Subscription_Name, String.Format(Strings.Purchase_Failed, ErrorMessage), Strings.Purchase_ButtonOk);
        }

        /// <summary>
        /// After re-rendering, a subscribed state closes the page with an animated pop.
        /// </summary>
        private async void _subscriptionController_SubscriptionsUpdated(cSubscriptions subscriptions)
        {
            UpdateSubscriptionDetails(subscriptions);
            if (subscriptions.IsSubscribed)
            {
                await Navigation.PopAsync(true);
            }
        }

        private void Initialise()
        {
            InitializeComponent();

            NavigationPage.SetHasNavigationBar(this, false);

            TapGestureRecognizer CancelButtonTapRecognizer = new TapGestureRecognizer();
            CancelButtonTapRecognizer.Tapped += CancelButtonTapRecognizer_Tapped;
            BackButton.GestureRecognizers.Add(CancelButtonTapRecognizer);

            TapGestureRecognizer TermsButtonTapRecognizer = new TapGestureRecognizer();
            TermsButtonTapRecognizer.Tapped += TermsButtonTapRecognizer_Tapped;
            TermsLink.GestureRecognizers.Add(TermsButtonTapRecognizer);
        }

        private void TermsButtonTapRecognizer_Tapped(object sender, EventArgs e)
        {
            Device.OpenUri(new Uri("https://quizhost.example/privacyterms.php"));
        }

        /// <summary>
        /// A null or empty price or title leaves the label's existing text unchanged. An expiry
        /// date later than now counts as active, and the price is hidden. Otherwise the price and
        /// title are shown. The busy indicator is hidden on every path, which ends any wait started
        /// by a tap.
        /// </summary>
        private void UpdateSubscriptionDetails(cSubscriptions subscription)
        {
            if(!String.IsNullOrEmpty(subscription.Price_Localized))
            {
                PriceLabel.Text = subscription.Price_Localized;
            }
            if(!String.IsNullOrEmpty(subscription.Title_Localized))
            {
                TitleLabel.Text = subscription.Title_Localized;
            }
            if(subscription.ExpiryDate > DateTime.Now)
            {
                DescriptionLabel.Text = String.Format(Strings.Purchase_ExpiryDate, subscription.ExpiryDate);
                PriceLabel.IsVisible = false;
                DescriptionLabel.IsVisible = false;
            } 
            else
            {
                PriceLabel.IsVisible = true;
                TitleLabel.IsVisible = true;
            }
            busyIndicator.IsVisible = false;
        }

        /// <summary>
        /// The indicator stays visible until a controller event leads to UpdateSubscriptionDetails
        /// or DisplayMessage.
        /// </summary>
        void PurchaseButtonTapRecognizer_Tapped(object sender, EventArgs e)
        {
            busyIndicator.IsVisible = true;
            _subscriptionController.Purchase();
        }

        void RestoreButtonTapRecognizer_Tapped(object sender, EventArgs e)
        {
            busyIndicator.IsVisible = true;
            _subscriptionController.Restore();
        }

        /// <summary>
        /// Hides the indicator in case a purchase or restore is still pending when the page is
        /// left.
        /// </summary>
        void CancelButtonTapRecognizer_Tapped(object sender, EventArgs e) 
        {
            busyIndicator.IsVisible = false;
            Navigation.PopAsync();
        }

        /// <summary>
        /// Shows the message in place of the price and clears the busy indicator.
        /// </summary>
        private void DisplayMessage(string message)
        {
            DescriptionLabel.Text = message;
            DescriptionLabel.IsVisible = true;
            PriceLabel.IsVisible = false;
            DescriptionLabel.IsVisible = true;
            busyIndicator.IsVisible = false;
        }
    }
}
