using System;
using System.IO;
using Android.Host;
using ValbeVel.Droid;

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
        readonly AndroidDevice _device;

        public AppOnDevice()
        {
            Environment.SetEnvironmentVariable("HOME", _home);
            var output = new StringWriter();
            _device = AndroidDevice.Launch(typeof(MainActivity), output, 0.3);
            Screen = output.ToString();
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

        public void Dispose()
        {
            _device.Dispose();
            Environment.SetEnvironmentVariable("HOME", _previousHome);
            Directory.Delete(_home, true);
        }
    }
}
