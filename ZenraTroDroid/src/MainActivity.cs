using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Plugin.CurrentActivity;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using ZenraTro.Services;

namespace ZenraTro.Droid
{
    /// <summary>
    /// The activity Android starts: it sets up the platform, registers the platform services and
    /// loads the app. It also receives the recording that the recorder app returns.
    /// </summary>
    [Activity(Label = "ZenraTro", MainLauncher = true)]
    public class MainActivity : FormsAppCompatActivity
    {
        public const int AudioRecorderId = 1001;

        /// <summary>
        /// Set by AudioRecorderApp while a recording is awaited.
        /// </summary>
        public TaskCompletionSource<AudioRecorderFile> AudioRecorderTaskCompletionSource;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            CrossCurrentActivity.Current.Init(this, savedInstanceState);
            Forms.Init(this, savedInstanceState);
            DependencyService.Register<IAudioPlayback, AudioPlayback>();
            DependencyService.Register<IAudioRecorderApp, AudioRecorderApp>();

            LoadApplication(new App());
        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            if (requestCode == AudioRecorderId)
            {
                var recording = resultCode == Result.Ok && data != null ? AudioRecorderFileFactory.FromFilePath(data.DataString) : null;
                Interlocked.Exchange(ref AudioRecorderTaskCompletionSource, null)?.SetResult(recording);
            }
        }
    }
}
