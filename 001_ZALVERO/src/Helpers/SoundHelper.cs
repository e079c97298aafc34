/*
 * Plays two short sounds, a beep and a warning, each through its own audio player that the
 * constructor loads once from an mp3 embedded in App's assembly. Each player stops itself when
 * playback ends. Beep and Warning start a player only when it is not already playing, so calls
 * made while a sound is running are ignored rather than queued.
 */
using Plugin.SimpleAudioPlayer;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;

namespace ZALVERO.Helpers
{
    public class SoundHelper
    {
        private readonly Plugin.SimpleAudioPlayer.ISimpleAudioPlayer _beepAudioPlayer;
        private readonly Plugin.SimpleAudioPlayer.ISimpleAudioPlayer _warningAudioPlayer;

        /// <summary>
        /// The resource names must match the embedded resource names exactly; otherwise
        /// GetManifestResourceStream returns null for the player to load.
        /// </summary>
        public SoundHelper()
        {
            _beepAudioPlayer = CrossSimpleAudioPlayer.CreateSimpleAudioPlayer();
            _beepAudioPlayer.Load(GetStreamFromFile($"ZALVERO.Shared.Sounds.beep.mp3"));
            _beepAudioPlayer.PlaybackEnded += SimpleAudioPlayer_PlaybackEnded;

            _warningAudioPlayer = CrossSimpleAudioPlayer.CreateSimpleAudioPlayer();
            _warningAudioPlayer.Load(GetStreamFromFile($"ZALVERO.Shared.Sounds.warning.mp3"));
            _warningAudioPlayer.PlaybackEnded += _warningAudioPlayer_PlaybackEnded;
        }

        private void _warningAudioPlayer_PlaybackEnded(object sender, System.EventArgs e)
        {
            _warningAudioPlayer.Stop();
        }

        private void SimpleAudioPlayer_PlaybackEnded(object sender, System.EventArgs e)
        {
            _beepAudioPlayer.Stop();
        }

        /// <summary>
        /// Does nothing when the player reports it cannot seek or is already playing. The 10 ms
        /// delay only yields briefly after playback starts.
        /// </summary>
        public async Task Warning()
        {
            if (_warningAudioPlayer.CanSeek)
            {
                if (!_warningAudioPlayer.IsPlaying)
                {
                    _warningAudioPlayer.Play();
                    await Task.Delay(10);
                }
            }
        }

        public async Task Beep()
        {
            if (_beepAudioPlayer.CanSeek)
            {
                if (!_beepAudioPlayer.IsPlaying)
                {
                    _beepAudioPlayer.Play();
                    await Task.Delay(10);
                }
            }
        }

        private Stream GetStreamFromFile(string filename)
        {
            var assembly = typeof(App).GetTypeInfo().Assembly;
            return assembly.GetManifestResourceStream(filename);
        }
    }
}
