// Stand-in for Plugin.SimpleAudioPlayer, which no registry serves here. The speaker is a device:
// a loaded sound "plays" at once and reports that it ended.
using System;
using System.IO;

namespace Plugin.SimpleAudioPlayer
{
    public static class CrossSimpleAudioPlayer
    {
        public static ISimpleAudioPlayer CreateSimpleAudioPlayer() => new SimpleAudioPlayer();
    }

    public interface ISimpleAudioPlayer
    {
        event EventHandler PlaybackEnded;
        bool CanSeek { get; }
        bool IsPlaying { get; }
        bool Load(Stream audioStream);
        void Play();
        void Stop();
    }

    internal class SimpleAudioPlayer : ISimpleAudioPlayer
    {
        public event EventHandler PlaybackEnded;
        public bool CanSeek { get; private set; }
        public bool IsPlaying { get; private set; }

        public bool Load(Stream audioStream) => CanSeek = audioStream != null;

        public void Play()
        {
            IsPlaying = true;
            PlaybackEnded?.Invoke(this, EventArgs.Empty);
        }

        public void Stop() => IsPlaying = false;
    }
}
