/*
 * Shows a player bar that drives the IAudioPlayback service from DependencyService and mirrors its
 * state. Attaching the control to a parent wires the button clicks and the service's started,
 * finished and position events, and sets the bar to match the current playing state. Detaching
 * removes those handlers. Start and finish events slide the bar in or out on the main thread.
 * Position updates fill the progress bar and the mm:ss labels.
 */
using System;
using System.Threading.Tasks;
using ZenraTro.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZenraTro.Services;

namespace ZenraTro.Controls {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AudioPlayerControls : ContentView {
        /// <summary>
        /// DependencyService.Get runs again on every access. The buttons and events use this
        /// service, not the AudioPlayback bindable property.
        /// </summary>
        IAudioPlayback _audioPlayback => DependencyService.Get<IAudioPlayback>();
        #region Bindable Properties

		public static readonly BindableProperty AudioPlaybackProperty = BindableProperty.Create(
			"AudioPlayback", typeof(IAudioPlayback), typeof(AudioPlayerControls), null,
			BindingMode.OneWay,
			null, (bo, ov, nv) => (bo as AudioPlayerControls).AudioPlayback = (IAudioPlayback)nv
		);

		public IAudioPlayback AudioPlayback
		{
			get { return (IAudioPlayback)GetValue(AudioPlaybackProperty); }
			set { SetValue(AudioPlaybackProperty, value); }
		}
		#endregion

        public AudioPlayerControls () {
			InitializeComponent();
		}

        protected override void OnParentSet()
        {
            base.OnParentSet();
            // A non-null Parent means the view was attached. A null Parent means it was removed,
            // so the else branch unhooks every handler to stop the service's events from reaching
            // a removed view.
            if (Parent != null) {
                PlayButton.Clicked += OnPlayClicked;
                PauseButton.Clicked += OnPauseClicked;
                StopButton.Clicked += OnStopClicked;
                if(_audioPlayback != null) {
                    _audioPlayback.PlaybackStarted += OnPlaybackStarted;
                    _audioPlayback.PlaybackFinished += OnPlaybackFinished;
                    _audioPlayback.PlaybackPositionUpdated += OnPlaybackPositionUpdated;
                    // Matches the bar to the current state: it slides in if the service is already
                    // playing, and hides it otherwise.
                    DeviceHelper.RunOnMainThreadAsync(async () => {
                        await SlideOpenClose(_audioPlayback?.IsPlaying ?? false);
                    });
                }
            } else {
                PlayButton.Clicked -= OnPlayClicked;
                PauseButton.Clicked -= OnPauseClicked;
                StopButton.Clicked -= OnStopClicked;
                if(_audioPlayback != null) {
                    _audioPlayback.PlaybackStarted -= OnPlaybackStarted;
                    _audioPlayback.PlaybackFinished -= OnPlaybackFinished;
                    _audioPlayback.PlaybackPositionUpdated -= OnPlaybackPositionUpdated;
                }
            }
        }

        /// <summary>
        /// Raised when the shown recording changes to another one.
        /// </summary>
        public event EventHandler<AudioSlideChangedEventArgs> SlideChanged;

        async void OnPlayClicked(object sender, EventArgs e) {
            await PlayAsync();
        }

        public async Task PlayAsync() {
            _audioPlayback?.StartPlayback();
            await Task.Delay(10);
        }

        async void OnPauseClicked(object sender, EventArgs e)
        {
            _audioPlayback?.PausePlayback();
            await Task.Delay(10);
        }

        async void OnStopClicked(object sender, EventArgs e) {
            _audioPlayback?.StopPlayback();
            // Resets the progress here at once instead of waiting for a finished event.
            ProgressBar.Progress = 0;
            await SlideOpenClose(false);
        }

        void OnPlayingChanged(object sender, EventArgs e) {
        }
        void OnStatusChanged(object sender, EventArgs e) {
        }

        void OnPlaybackStarted(object sender, EventArgs e) {
            DeviceHelper.RunOnMainThreadAsync(async () => {
                await SlideOpenClose(true);
            });
        }

        void OnPlaybackFinished(object sender, EventArgs e) {
            DeviceHelper.RunOnMainThreadAsync(async () => {
                await SlideOpenClose(false);
                ProgressBar.Progress = 0.0;
            });
        }

       void OnPlaybackPositionUpdated(object sender, EventArgs e) {
            if(e is PlaybackPositionUpdatedEventArgs args) {
                int totalDuration = args.Duration;
                int currentPosition = args.Position;
                // Example: a Duration of 200000 ms and a Position of 50000 ms give 0.25. A zero
                // Duration gives 0 instead of NaN or infinity.
                double positionPercentage = totalDuration > 0 ? (double)currentPosition / totalDuration : 0;

                // The values are computed on the event's thread, and only the view updates are
                // posted to the main thread.
                Device.BeginInvokeOnMainThread(() => {
                    ProgressBar.Progress = positionPercentage;
                    // mm is the minutes component only. So 200000 ms shows "03:20", but 3700000 ms
                    // (1 h 1 min 40 s) shows "01:40".
                    Duration.Text = TimeSpan.FromMilliseconds(totalDuration).ToString(@"mm\:ss");
                    Position.Text = TimeSpan.FromMilliseconds(currentPosition).ToString(@"mm\:ss");
                });
            }
        }

        /// <summary>
        /// Returns at once when the bar is already in the requested state. Opening sets IsVisible
        /// before the slide-in so the animation can be seen. Closing slides down by the view's own
        /// height first and only then hides it.
        /// </summary>
        async Task<bool> SlideOpenClose(bool isVisible) {
            if(isVisible == IsVisible) {
                return true;
            }

            if(isVisible) {
                IsVisible = true;
                await ThisView.TranslateTo(0, 0, 350, Easing.SinInOut);
            } else {
                await ThisView.TranslateTo(0, ThisView.Height, 350, Easing.SinInOut);
                IsVisible = false;
            }
            return true;
        }
    }

    public class AudioSlideChangedEventArgs : EventArgs {
        public int NewSlideIndex { get; set; }
    }
}
