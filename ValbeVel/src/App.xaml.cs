/*
 * Builds the application's root page and hands one subscriptions object and one quiz exchange
 * client to the start page; any failure while building is rethrown with context.
 */
using ValbeVel.QuizExchange;
using ValbeVel.Control;

namespace ValbeVel
{
	public partial class App : Xamarin.Forms.Application
	{
        cSubscriptions _subscriptions;

		QuizExchangeClient _quizExchange = new QuizExchangeClient();

		public App()
		{
			InitializeComponent();

            try
            {
                _subscriptions = new cSubscriptions();

                MainPage = new TitleScreen();

                // This replaces the title screen as MainPage before the constructor returns.
                MainPage = new Xamarin.Forms.NavigationPage(new StartPage(_subscriptions, _quizExchange));
            }
            catch (System.Exception e)
            {
                // The original exception stays attached as the inner exception.
                throw new System.Exception("App Initialisation Failed: " + e.Message, e);
            }
		}

		protected override void OnStart()
		{
			// Handle when your app starts
		}

		protected override void OnSleep()
		{
			// Handle when your app sleeps
		}

		protected override void OnResume()
		{
			// Handle when your app resumes
		}

        void InitializeAppStore()
        {

        }
	}
}
