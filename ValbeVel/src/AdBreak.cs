using ValbeVel.Control;
using ValbeVel.Entity;
using Xamarin.Forms;

namespace ValbeVel
{
    /// <summary>
    /// Shows an advertisement to players without a subscription after every fifth answered question:
    /// a full page ad when the platform has one, else the house video DefaultAd.
    /// </summary>
    public class AdBreak
    {
        private const int QUESTIONS_BETWEEN_ADS = 5;

        private INavigation _navigation;
        private cSubscriptions _subscriptions;

        public AdBreak(INavigation Navigation, aState State, cSubscriptions Subscriptions)
        {
            _navigation = Navigation;
            _subscriptions = Subscriptions;
        }

        public async void ShowAdIfRequired(aState State)
        {
            if (_subscriptions.IsSubscribed)
                return;

            int answered = 0;
            foreach (eCategory c in State.Game.Categories)
                foreach (bool available in c._questionsAvailable)
                    if (!available)
                        answered++;

            if (answered > 0 && answered % QUESTIONS_BETWEEN_ADS == 0)
            {
                if (!await DependencyService.Get<iAdvertisement>().Show())
                    await _navigation.PushAsync(new DefaultAd());
            }
        }
    }
}
