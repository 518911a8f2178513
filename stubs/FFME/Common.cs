// Stand-in for Unosquare FFME (FFME.Windows, not served by the NuGet registry here): the playback states, event
// arguments and opening options of Unosquare.FFME.MediaElement that DittoMainWindow uses.
using System;
using System.Collections.Generic;
using FFmpeg.AutoGen;

namespace Unosquare.FFME.Common
{
    /// <summary>Playback state of the media element (the same states as WPF's MediaState).</summary>
    public enum MediaPlaybackState
    {
        Manual,
        Play,
        Close,
        Pause,
        Stop
    }

    /// <summary>A hardware decoder that could decode a stream.</summary>
    public class HardwareDeviceInfo
    {
        public AVHWDeviceType DeviceType { get; set; }
    }

    /// <summary>A stream of the media being opened.</summary>
    public class StreamInfo
    {
        /// <summary>Hardware decoders that can decode the stream.</summary>
        public List<HardwareDeviceInfo> HardwareDevices { get; set; } = new List<HardwareDeviceInfo>();
    }

    /// <summary>Options the MediaOpening handler may change before the media is opened.</summary>
    public class MediaOptions
    {
        /// <summary>The video stream that will be decoded; null when it is not known before opening.</summary>
        public StreamInfo VideoStream { get; set; }

        /// <summary>The hardware decoder chosen for the video stream (null: the player's own choice).</summary>
        public HardwareDeviceInfo VideoHardwareDevice { get; set; }
    }

    public class MediaOpeningEventArgs : EventArgs
    {
        public MediaOpeningEventArgs(MediaOptions options)
        {
            Options = options;
        }

        public MediaOptions Options { get; }
    }

    public class MediaInitializingEventArgs : EventArgs
    {
    }

    public class MediaOpenedEventArgs : EventArgs
    {
    }

    public class MediaFailedEventArgs : EventArgs
    {
        public MediaFailedEventArgs(Exception errorException)
        {
            ErrorException = errorException;
        }

        public Exception ErrorException { get; }
    }

    public class MediaStateChangedEventArgs : EventArgs
    {
        public MediaStateChangedEventArgs(MediaPlaybackState mediaState)
        {
            MediaState = mediaState;
        }

        /// <summary>The new state.</summary>
        public MediaPlaybackState MediaState { get; }
    }

    public class MediaLogMessageEventArgs : EventArgs
    {
        public MediaLogMessageEventArgs(string message)
        {
            Message = message;
        }

        public string Message { get; }
    }

    public class PositionChangedEventArgs : EventArgs
    {
    }
}
