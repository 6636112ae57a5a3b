using System;
using System.IO;
using System.Linq;
using Android.Host;
using ValbeVel.Droid;
using Xamarin.InAppBilling;

namespace ValbeVel.Tests
{
    /// <summary>
    /// The app started through MainActivity on the device stand-in, with a HOME of its own, driven by
    /// touch commands.
    /// </summary>
    sealed class AppOnDevice : IDisposable
    {
        readonly string _home = Directory.CreateTempSubdirectory("valbevel").FullName;
        readonly string _previousHome = Environment.GetEnvironmentVariable("HOME");
        AndroidDevice _device;
        readonly Purchase _subscription;

        /// <summary>
        /// Subscribed: the store holds a yearly subscription bought today (only tests can add one).
        /// </summary>
        public AppOnDevice(bool subscribed = false)
        {
            if (subscribed)
            {
                _subscription = new Purchase { ProductId = "com.velroza.valbevel.purchases.subscription.duration1year", PurchaseTime = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() };
                InAppBillingHandler.Owned.Add(_subscription);
            }
            Environment.SetEnvironmentVariable("HOME", _home);
            Start();
        }

        void Start()
        {
            var output = new StringWriter();
            _device = AndroidDevice.Launch(typeof(MainActivity), output, 0.3);
            Screen = output.ToString();
        }

        /// <summary>
        /// Ends the app and starts it again on the same files.
        /// </summary>
        public string Restart()
        {
            _device.Dispose();
            Start();
            return Screen;
        }

        /// <summary>
        /// The number of the first element on the screen whose line holds the text.
        /// </summary>
        public string Number(string text)
        {
            string line = Screen.Split('\n').First(l => l.Contains(text) && l.TrimStart().Length > 0 && char.IsDigit(l.TrimStart()[0]));
            return line.Trim().Split(' ')[0];
        }

        /// <summary>What the device printed for the last command, ending with the screen.</summary>
        public string Screen { get; private set; }

        public string Files => Path.Combine(_home, "ClassesAndGames");

        public string Do(params string[] commands)
        {
            foreach (string command in commands)
                Screen = _device.Run(command);
            return Screen;
        }

        /// <summary>
        /// Lets the app run until the screen shows the text, such as after a request to the exchange.
        /// </summary>
        public string WaitFor(string text)
        {
            for (int i = 0; i < 50 && !Screen.Contains(text); i++)
                Do("wait 0.2");
            return Screen;
        }

        public void Dispose()
        {
            InAppBillingHandler.Owned.Remove(_subscription);
            _device.Dispose();
            Environment.SetEnvironmentVariable("HOME", _previousHome);
            Directory.Delete(_home, true);
        }
    }
}
