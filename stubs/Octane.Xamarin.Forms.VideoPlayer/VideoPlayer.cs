/*
 * Stand-in for the Octane.Xamarin.Forms.VideoPlayer package, which is not served here. No clip can
 * be decoded on this machine, so the player plays a silent five-second clock: when its page appears
 * with AutoPlay and a source, it reports Prepared and Playing, TimeElapsed every
 * TimeElapsedInterval seconds and Completed after five seconds. Pause() reports Paused and stops
 * the clock, as do a null source and the page disappearing.
 */
using System;
using Xamarin.Forms;
using Octane.Xamarin.Forms.VideoPlayer.Constants;
using Octane.Xamarin.Forms.VideoPlayer.Events;

namespace Octane.Xamarin.Forms.VideoPlayer
{
    public class VideoSource
    {
        public string Resource { get; private set; }

        public static VideoSource FromResource(string resource)
        {
            return new VideoSource { Resource = resource };
        }
    }

    public class VideoPlayer : View
    {
        static readonly TimeSpan ClipLength = TimeSpan.FromSeconds(5);

        public bool AutoPlay { get; set; }
        /// <summary>
        /// DisplayControls, FillMode, Repeat and Volume are stored, but nothing here reads them, so
        /// they change nothing; unlike the package, where Repeat loops the video, Repeat does not
        /// start the clock again after Completed.
        /// </summary>
        public bool DisplayControls { get; set; }
        public FillMode FillMode { get; set; }
        public bool Repeat { get; set; }
        public int Volume { get; set; }
        public int TimeElapsedInterval { get; set; }

        VideoSource _source;
        public VideoSource Source
        {
            get { return _source; }
            set
            {
                _source = value;
                if (value == null) _clock++;
            }
        }

        public event EventHandler<VideoPlayerStateChangedEventArgs> PlayerStateChanged;
        public event EventHandler<VideoPlayerEventArgs> TimeElapsed;

        Page _page;
        int _clock;

        public void Pause()
        {
            _clock++;
            Report(PlayerState.Paused);
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            if (_page != null) return;
            Element parent = Parent;
            while (parent != null && !(parent is Page)) parent = parent.Parent;
            _page = parent as Page;
            if (_page == null) return;
            _page.Appearing += (s, e) => Play();
            _page.Disappearing += (s, e) => _clock++;
        }

        void Play()
        {
            if (!AutoPlay || Source == null) return;
            int clock = ++_clock;
            var elapsed = TimeSpan.Zero;
            Report(PlayerState.Prepared);
            Report(PlayerState.Playing);
            var step = TimeSpan.FromSeconds(TimeElapsedInterval > 0 ? Math.Min(TimeElapsedInterval, ClipLength.TotalSeconds) : ClipLength.TotalSeconds);
            Device.StartTimer(step, () =>
            {
                if (clock != _clock) return false;
                elapsed += step;
                if (elapsed < ClipLength)
                {
                    TimeElapsed?.Invoke(this, new VideoPlayerEventArgs(elapsed, ClipLength));
                    return true;
                }
                Report(PlayerState.Completed);
                return false;
            });
        }

        void Report(PlayerState state)
        {
            PlayerStateChanged?.Invoke(this, new VideoPlayerStateChangedEventArgs(state));
        }
    }
}

namespace Octane.Xamarin.Forms.VideoPlayer.Constants
{
    public enum PlayerState
    {
        Idle,
        Prepared,
        Playing,
        Paused,
        Completed,
        Error
    }

    public enum FillMode
    {
        Resize,
        ResizeAspect,
        ResizeAspectFill
    }
}

namespace Octane.Xamarin.Forms.VideoPlayer.Events
{
    public class VideoPlayerStateChangedEventArgs : EventArgs
    {
        public VideoPlayerStateChangedEventArgs(PlayerState currentState)
        {
            CurrentState = currentState;
        }

        public PlayerState CurrentState { get; private set; }
    }

    public class VideoPlayerEventArgs : EventArgs
    {
        public VideoPlayerEventArgs(TimeSpan currentTime, TimeSpan duration)
        {
            CurrentTime = currentTime;
            Duration = duration;
        }

        public TimeSpan CurrentTime { get; private set; }
        public TimeSpan Duration { get; private set; }
    }
}
