// Stand-in for Unosquare FFME (FFME.Windows, not served by the NuGet registry here): Unosquare.FFME.MediaElement, the
// signage video player of DittoMainWindow, with the members and events it uses. FFmpeg decoding is not rebuilt: the
// playing is handed on to WPF's own System.Windows.Controls.MediaElement (Media Foundation, which picks its own hardware
// decoder, so MediaOpening offers no FFmpeg stream information).
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using Unosquare.FFME.Common;
using WpfMediaElement = System.Windows.Controls.MediaElement;
using WpfMediaState = System.Windows.Controls.MediaState;

namespace Unosquare.FFME
{
    public class MediaElement : FrameworkElement
    {
        private readonly WpfMediaElement Player;
        private readonly DispatcherTimer PositionTimer;
        private Uri Source;
        private bool HasMedia;
        private TimeSpan LastReportedPosition;
        private TaskCompletionSource<bool> PendingOpen;
        private MediaPlaybackState _LoadedBehavior = MediaPlaybackState.Manual;
        private MediaPlaybackState _UnloadedBehavior = MediaPlaybackState.Manual;
        private double _Volume = 1;

        public MediaElement()
        {
            Player = new WpfMediaElement();
            Player.LoadedBehavior = WpfMediaState.Manual;
            Player.UnloadedBehavior = WpfMediaState.Manual;
            Player.MediaOpened += Player_MediaOpened;
            Player.MediaFailed += Player_MediaFailed;
            Player.MediaEnded += Player_MediaEnded;
            Player.BufferingStarted += Player_BufferingStarted;
            Player.BufferingEnded += Player_BufferingEnded;
            AddVisualChild(Player);

            PositionTimer = new DispatcherTimer(DispatcherPriority.Background, Dispatcher);
            PositionTimer.Interval = TimeSpan.FromMilliseconds(250);
            PositionTimer.Tick += PositionTimer_Tick;

            MediaState = MediaPlaybackState.Close;
        }

        public event EventHandler<MediaOpeningEventArgs> MediaOpening;

        public event EventHandler<MediaOpenedEventArgs> MediaOpened;

        /// <summary>Raised once opened media can be played.</summary>
        public event EventHandler MediaReady;

        public event EventHandler<MediaFailedEventArgs> MediaFailed;

        public event EventHandler MediaEnded;

        public event EventHandler MediaClosed;

        public event EventHandler<PositionChangedEventArgs> PositionChanged;

        public event EventHandler<MediaStateChangedEventArgs> MediaStateChanged;

        public event EventHandler<MediaLogMessageEventArgs> MessageLogged;

        /// <summary>What happens to the media when the element is loaded.</summary>
        public MediaPlaybackState LoadedBehavior
        {
            get { return _LoadedBehavior; }
            set
            {
                _LoadedBehavior = value;
                Player.LoadedBehavior = ToWpfState(value);
            }
        }

        /// <summary>What happens to the media when the element is unloaded.</summary>
        public MediaPlaybackState UnloadedBehavior
        {
            get { return _UnloadedBehavior; }
            set
            {
                _UnloadedBehavior = value;
                Player.UnloadedBehavior = ToWpfState(value);
            }
        }

        public MediaPlaybackState MediaState { get; private set; }

        public bool IsPlaying
        {
            get { return MediaState == MediaPlaybackState.Play; }
        }

        public bool IsPaused
        {
            get { return MediaState == MediaPlaybackState.Pause; }
        }

        /// <summary>Length of the open media; null when there is none or it has no fixed length.</summary>
        public Duration? NaturalDuration
        {
            get { return HasMedia && Player.NaturalDuration.HasTimeSpan ? Player.NaturalDuration : (Duration?)null; }
        }

        public TimeSpan Position
        {
            get { return Player.Position; }
        }

        /// <summary>Volume from 0 to 1 (larger values play at full volume).</summary>
        public double Volume
        {
            get { return _Volume; }
            set
            {
                _Volume = value;
                Player.Volume = double.IsNaN(value) ? 0 : Math.Max(0, Math.Min(1, value));
            }
        }

        public bool IsMuted
        {
            get { return Player.IsMuted; }
            set { Player.IsMuted = value; }
        }

        protected override int VisualChildrenCount
        {
            get { return 1; }
        }

        /// <summary>Opens the media (paused at its start). The task gives true once it is open, false when it fails or is closed first.</summary>
        public Task<bool> Open(Uri uri)
        {
            if (uri == null)
            {
                throw new ArgumentNullException(nameof(uri));
            }

            CompletePendingOpen(false);
            MediaOpening?.Invoke(this, new MediaOpeningEventArgs(new MediaOptions()));

            PendingOpen = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            Task<bool> opened = PendingOpen.Task;
            HasMedia = false;
            Source = uri;
            PositionTimer.Stop();
            // Not Close while opening: the app re-opens a player it finds closed.
            SetState(MediaPlaybackState.Stop);
            Log("Opening " + uri);
            // Clear first so that opening the same address again really reopens it.
            Player.Source = null;
            Player.Source = uri;
            // With manual behaviour WPF opens the media on the first Play or Pause; Pause opens it without playing.
            Player.Pause();
            return opened;
        }

        /// <summary>Plays the open (or opening) media. False when no media was opened.</summary>
        public Task<bool> Play()
        {
            if (Source == null)
            {
                return Task.FromResult(false);
            }

            Player.Play();
            SetState(MediaPlaybackState.Play);
            PositionTimer.Start();
            return Task.FromResult(true);
        }

        /// <summary>Moves to the position. False when no media was opened.</summary>
        public Task<bool> Seek(TimeSpan position)
        {
            if (Source == null)
            {
                return Task.FromResult(false);
            }

            Player.Position = position;
            ReportPosition();
            return Task.FromResult(true);
        }

        /// <summary>Stops playing and goes back to the start.</summary>
        public void Stop()
        {
            Player.Stop();
            PositionTimer.Stop();
            if (MediaState != MediaPlaybackState.Close)
            {
                SetState(MediaPlaybackState.Stop);
            }
        }

        /// <summary>Closes the media.</summary>
        public void Close()
        {
            bool wasOpen = Source != null;
            PositionTimer.Stop();
            Player.Close();
            Player.Source = null;
            Source = null;
            HasMedia = false;
            CompletePendingOpen(false);
            SetState(MediaPlaybackState.Close);
            if (wasOpen)
            {
                Log("Closed");
                MediaClosed?.Invoke(this, EventArgs.Empty);
            }
        }

        protected override Visual GetVisualChild(int index)
        {
            if (index != 0)
            {
                throw new ArgumentOutOfRangeException(nameof(index));
            }
            return Player;
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            Player.Measure(availableSize);
            return Player.DesiredSize;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            Player.Arrange(new Rect(finalSize));
            return finalSize;
        }

        private void Player_MediaOpened(object sender, RoutedEventArgs e)
        {
            HasMedia = true;
            if (MediaState != MediaPlaybackState.Play)
            {
                SetState(MediaPlaybackState.Pause);
            }
            Log("Opened " + Source + " (" + Player.NaturalDuration + ")");
            MediaOpened?.Invoke(this, new MediaOpenedEventArgs());
            CompletePendingOpen(true);
            MediaReady?.Invoke(this, EventArgs.Empty);
        }

        private void Player_MediaFailed(object sender, ExceptionRoutedEventArgs e)
        {
            HasMedia = false;
            Source = null;
            PositionTimer.Stop();
            SetState(MediaPlaybackState.Close);
            Exception error = e.ErrorException ?? new InvalidOperationException("The media could not be played.");
            Log("Failed: " + error.Message);
            MediaFailed?.Invoke(this, new MediaFailedEventArgs(error));
            CompletePendingOpen(false);
        }

        private void Player_MediaEnded(object sender, RoutedEventArgs e)
        {
            PositionTimer.Stop();
            ReportPosition();
            // The media stays open at its end, paused, until it is played again from another position.
            SetState(MediaPlaybackState.Pause);
            Log("Ended");
            MediaEnded?.Invoke(this, EventArgs.Empty);
        }

        private void Player_BufferingStarted(object sender, RoutedEventArgs e)
        {
            Log("EVENT START: BufferingStarted");
        }

        private void Player_BufferingEnded(object sender, RoutedEventArgs e)
        {
            Log("EVENT DONE : BufferingEnded");
        }

        private void PositionTimer_Tick(object sender, EventArgs e)
        {
            ReportPosition();
        }

        private void ReportPosition()
        {
            TimeSpan position = Player.Position;
            if (position != LastReportedPosition)
            {
                LastReportedPosition = position;
                PositionChanged?.Invoke(this, new PositionChangedEventArgs());
            }
        }

        private void SetState(MediaPlaybackState state)
        {
            if (MediaState == state)
            {
                return;
            }
            MediaState = state;
            MediaStateChanged?.Invoke(this, new MediaStateChangedEventArgs(state));
        }

        private void CompletePendingOpen(bool opened)
        {
            TaskCompletionSource<bool> pending = PendingOpen;
            PendingOpen = null;
            pending?.TrySetResult(opened);
        }

        private void Log(string message)
        {
            MessageLogged?.Invoke(this, new MediaLogMessageEventArgs(message));
        }

        private static WpfMediaState ToWpfState(MediaPlaybackState state)
        {
            switch (state)
            {
                case MediaPlaybackState.Play:
                    return WpfMediaState.Play;
                case MediaPlaybackState.Close:
                    return WpfMediaState.Close;
                case MediaPlaybackState.Pause:
                    return WpfMediaState.Pause;
                case MediaPlaybackState.Stop:
                    return WpfMediaState.Stop;
                default:
                    return WpfMediaState.Manual;
            }
        }
    }
}
