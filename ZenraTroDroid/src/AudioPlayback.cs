/*
 * Plays one audio file at a time through a single Android MediaPlayer and reports readiness,
 * start, finish and position through events. InitPlaybackAsync creates the player on first use and
 * attaches its callbacks. For each new file it stops any current playback, resets the player, sets
 * the source and prepares it. PlaybackReady is raised from the player's Prepared callback.
 * StartPlayback needs a prepared player and starts a 100 ms timer that reports duration and
 * position while playing. Finish events wait 250 ms and are dropped if playback has resumed;
 * ClosePlayback releases the player, so InitPlaybackAsync must run again before reuse.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using Android.Media;
using ZenraTro.Services;
using Xamarin.Forms;

namespace ZenraTro.Droid
{
    class AudioPlayback : IAudioPlayback
    {
        /// <summary>
        /// Null until InitPlaybackAsync first runs and again after ClosePlayback; each public
        /// method checks for null before touching it.
        /// </summary>
        protected MediaPlayer _player = null;
        /// <summary>
        /// The position timer keeps its own copy of this path and stops once the two differ.
        /// </summary>
        protected string _audioFilePath = string.Empty;

        public bool IsSupported => true;

        public event EventHandler PlaybackReady;

        public event EventHandler PlaybackStarted;

        public event EventHandler PlaybackFinished;

        public event EventHandler<PlaybackPositionUpdatedEventArgs> PlaybackPositionUpdated;

        /// <summary>
        /// False when no player exists.
        /// </summary>
        public bool IsPlaying => _player?.IsPlaying == true;

        public async Task<bool> InitPlaybackAsync(string filePath)
        {
            // Handlers are attached only when a player is created, so they are never attached
            // twice; after ClosePlayback this branch runs again.
            if (_player == null)
            {
                _player = new MediaPlayer();
                _player.Prepared += OnPrepared;
                _player.Error += OnError;
                _player.Completion += OnCompletion;
                _player.Info += OnInfo;
                _player.TimedMetaDataAvailable += OnTimedMetaDataAvailable;
            }

            if (_player != null)
            {
                // Stopping an active file counts as finishing it, so listeners get
                // PlaybackFinished before the new source replaces it.
                if (_player.IsPlaying)
                {
                    _player.Stop();
                    this.RaisePlaybackFinished();
                }
                // Reset returns the player to its idle state, which SetDataSource requires when a
                // source was already loaded.
                _player.Reset();

                await _player.SetDataSourceAsync(filePath);
                // Set after the new source is loaded, so a timer still running for the previous
                // file sees a mismatch on its next tick and ends.
                _audioFilePath = filePath;
                _player.Prepare();

                return true;
            }

            return false;
        }

        private void RaisePlaybackFinished()
        {
            object locker = new object();
            // Returning false makes the timer fire only once. If StopPlayback is followed by
            // StartPlayback within 250 ms, the check finds the player playing and no
            // PlaybackFinished is raised.
            Device.StartTimer(TimeSpan.FromMilliseconds(250), () =>
            {
                lock (locker)
                {
                    if (_player?.IsPlaying != true)
                    {
                        this.PlaybackFinished?.Invoke(this, null);
                    }
                }

                return false;
            });
        }

        public bool StartPlayback()
        {
            if (_player == null)
                return false;

            if (!_player.IsPlaying)
            {
                _player.Start();

                if (_player.IsPlaying)
                    PlaybackStarted?.Invoke(this, null);

                // Update player's duration and position property.
                if (PlaybackPositionUpdated != null)
                {
                    // The timer is created only if a subscriber exists when playback starts; a
                    // handler added later gets no updates until the next StartPlayback.
                    int updateMs = 100;
                    string audioFilePath = _audioFilePath;
                    object locker = new object();
                    Device.StartTimer(TimeSpan.FromMilliseconds(updateMs), () =>
                    {
                        lock (locker)
                        {
                            // Returning false ends this timer once InitPlaybackAsync has switched
                            // to another file.
                            if (audioFilePath != _audioFilePath)
                                return false;

                            // Both values are in milliseconds and fall back to 0 once
                            // ClosePlayback has nulled the player.
                            int duration = _player?.Duration ?? 0;
                            int position = _player?.CurrentPosition ?? 0;

                            this.PlaybackPositionUpdated?.Invoke(this, new PlaybackPositionUpdatedEventArgs(duration, position));

                            // Repeats while playing, so a 3 second clip gets about 30 updates;
                            // after a pause or stop one last update is sent and the timer ends.
                            return _player?.IsPlaying == true;
                        }
                    });
                }
            }

            // True when the player is playing once this call returns.
            return _player.IsPlaying;
        }

        public bool StopPlayback()
        {
            if (_player == null)
                return false;

            if (_player.IsPlaying)
                _player.Stop();

            // Checks the state after stopping, so a paused or idle player also raises
            // PlaybackFinished.
            if (!_player.IsPlaying)
                RaisePlaybackFinished();

            // Return whether playback is stopped on not.
            return (!_player.IsPlaying);
        }

        public bool PausePlayback()
        {
            if (_player == null)
                return false;

            // Pausing raises no event; the position timer ends on its next tick because IsPlaying
            // becomes false.
            if (_player.IsPlaying)
                _player.Pause();

            // Return whether playback is paused on not.
            return (!_player.IsPlaying);
        }

        public bool ClosePlayback()
        {
            if (_player == null)
                return false;

            if (_player.IsPlaying)
                _player.Stop();

            // Handlers are removed before Release so the released player raises no more callbacks
            // into this instance.
            _player.Error -= OnError;
            _player.Completion -= OnCompletion;
            _player.Prepared -= OnPrepared;
            _player.TimedMetaDataAvailable -= OnTimedMetaDataAvailable;
            _player.Info -= OnInfo;
            _player.Reset();
            _player.Release();
            // After this, every method except InitPlaybackAsync returns false or 0 until a new
            // player is created.
            _player = null;

            return true;
        }

        void OnError(object sender, EventArgs e)
        {
            if (e is MediaPlayer.ErrorEventArgs error)
            {
                Debug.WriteLine($"AudioPlayback.OnError: [{error.What}] {error.What.ToString()}]");
            }
        }

        void OnPrepared(object sender, EventArgs e)
        {
            this.PlaybackReady?.Invoke(this, e);
        }

        void OnCompletion(object sender, EventArgs e)
        {
            // The end of a file goes through the same delayed check as an explicit stop.
            RaisePlaybackFinished();
        }

        /// <summary>
        /// Gets raised when there's an info or warning event surfaced during playback.
        /// </summary>
        void OnInfo(object sender, EventArgs e)
        {
            if (e is MediaPlayer.InfoEventArgs info)
            {
                Debug.WriteLine($"AudioPlayback.OnInfo: [{info.What}] {info.What.ToString()}]");
            }
        }

        /// <summary>
        /// Gets raised when a timed metadata event is available.
        /// </summary>
        void OnTimedMetaDataAvailable(object sender, EventArgs e)
        {
            if (e is MediaPlayer.TimedMetaDataAvailableEventArgs timedMetaData)
            {
                Debug.WriteLine($"AudioPlayback.OnTimedMetaDataAvailable: [{timedMetaData.Data.Timestamp}] {timedMetaData.Data.ToString()}]");
            }
        }


        /// <summary>
        /// In milliseconds; 0 when no player exists.
        /// </summary>
        public int PlaybackDuration => _player?.Duration ?? 0;

        public int PlaybackPosition => _player?.CurrentPosition ?? 0;
    }
}
