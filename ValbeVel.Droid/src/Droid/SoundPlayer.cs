/*
 * Caches one MediaPlayer per sound name, built on first use from the asset of that name plus .mp3
 * and prepared before it is stored. PlaySound goes through PrepareSound and then StopSound, so a
 * sound that is already playing restarts from the beginning.
 */
using System.Collections.Generic;
using Android.Media;
using Xamarin.Forms;

[assembly: Dependency(typeof(ValbeVel.Droid.SoundPlayer))]

namespace ValbeVel.Droid
{
    /// <summary>
    /// Plays the sounds in Assets/, one player a sound; a sound whose name ends in Loop repeats until stopped.
    /// </summary>
    class SoundPlayer : iSoundPlayer
    {
        private Dictionary<string, MediaPlayer> _players = new Dictionary<string, MediaPlayer>();

        public void PrepareSound(string soundName)
        {
            if (_players.ContainsKey(soundName))
                return;

            var player = new MediaPlayer();
            // A missing asset throws here, before Add runs, so nothing is cached and the next call
            // tries again.
            player.SetDataSource(Android.App.Application.Context.Assets.OpenFd(soundName + ".mp3"));
            player.Looping = soundName.EndsWith("Loop");
            player.Prepare();
            _players.Add(soundName, player);
        }

        public void PlaySound(string soundName)
        {
            PrepareSound(soundName);
            StopSound(soundName);
            _players[soundName].Start();
        }

        public void StopSound(string soundName)
        {
            MediaPlayer player;
            if (_players.TryGetValue(soundName, out player) && player.IsPlaying)
            {
                player.Stop();
                // Android needs a stopped player to be prepared again before Start, so this leaves
                // the player ready for the next PlaySound.
                player.Prepare();
            }
        }

        public void StopAllSounds()
        {
            foreach (string soundName in _players.Keys)
                StopSound(soundName);
        }
    }
}
