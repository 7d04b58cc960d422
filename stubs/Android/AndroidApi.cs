// Stand-in for Android (Mono.Android): only the types and members that ZenraTroDroid calls.
// The phone has one other app, a sound recorder for RecordSoundAction, which asks on the screen
// for a recording's path and hands it back through OnActivityResult. MediaPlayer plays no sound
// but keeps a player's real states and time; WAV files give their real durations.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Provider;
using Android.Views.InputMethods;

namespace Android.OS
{
    public class Bundle
    {
    }
}

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.All)]
    public sealed class PreserveAttribute : Attribute
    {
        public bool AllMembers { get; set; }
        public bool Conditional { get; set; }
    }

    public static class ResourceIdManager
    {
        /// <summary>
        /// This stub's method does nothing. Xamarin.Android's ResourceIdManager.UpdateIdValues
        /// finds the app's generated resource designer class and calls its UpdateIdValues, so that
        /// library resource ids take the app's values.
        /// </summary>
        public static void UpdateIdValues()
        {
        }
    }
}

namespace Android.Content
{
    public class Context
    {
        public PackageManager PackageManager { get; } = new PackageManager();
    }

    public class Intent
    {
        public Intent()
        {
        }

        public Intent(string action) => Action = action;

        public string Action { get; set; }

        public string DataString { get; set; }
    }
}

namespace Android.Content.PM
{
    [Flags]
    public enum PackageInfoFlags
    {
        MatchDefaultOnly = 0x10000,
    }

    public class ResolveInfo
    {
        internal Action<Activity, Intent, int> Start { get; set; }
    }

    /// <summary>
    /// Knows the apps of the phone: the sound recorder.
    /// </summary>
    public class PackageManager
    {
        static readonly Dictionary<string, ResolveInfo> s_apps = new Dictionary<string, ResolveInfo>
        {
            [MediaStore.Audio.Media.RecordSoundAction] = new ResolveInfo { Start = SoundRecorder.Start },
        };

        public IList<ResolveInfo> QueryIntentActivities(Intent intent, PackageInfoFlags flags)
        {
            // Only the sound-recording action is known here, and the flags and every other part of
            // the intent are ignored. Any other action, or a null one, gives an empty list.
            // Android's PackageManager matches the intent against the filters of all installed
            // apps and honours MatchDefaultOnly.
            return s_apps.TryGetValue(intent.Action ?? string.Empty, out var app) ? new List<ResolveInfo> { app } : new List<ResolveInfo>();
        }
    }

    /// <summary>
    /// The recorder app: it asks on the screen for the path of a recording (an empty answer
    /// cancels) and returns it to the activity that started it.
    /// </summary>
    static class SoundRecorder
    {
        public static async void Start(Activity caller, Intent intent, int requestCode)
        {
            var main = Xamarin.Forms.Application.Current.MainPage;
            var page = main.Navigation.ModalStack.LastOrDefault() ?? main;
            var path = await page.DisplayPromptAsync("Sound Recorder", "Recording file", "OK", "Cancel", "path");
            if (string.IsNullOrWhiteSpace(path))
                caller.SendActivityResult(requestCode, Result.Canceled, null);
            else
                caller.SendActivityResult(requestCode, Result.Ok, new Intent { DataString = System.IO.Path.GetFullPath(path.Trim()) });
        }
    }
}

namespace Android.Provider
{
    public static class MediaStore
    {
        public static class Audio
        {
            public static class Media
            {
                public const string RecordSoundAction = "android.provider.MediaStore.RECORD_SOUND";
            }
        }
    }
}

namespace Android.App
{
    public enum Result
    {
        Canceled = 0,
        Ok = -1,
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public bool MainLauncher { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute
    {
        public string Name { get; set; }
        public string Permission { get; set; }
    }

    public class ActivityNotFoundException : Exception
    {
        public ActivityNotFoundException(string message) : base(message)
        {
        }
    }

    public class Activity : Context
    {
        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        /// <summary>
        /// What the system does when it launches this activity; the app's own files folder (the
        /// personal folder) is there by then.
        /// </summary>
        public void PerformCreate(Bundle savedInstanceState)
        {
            Environment.GetFolderPath(Environment.SpecialFolder.Personal, Environment.SpecialFolderOption.Create);
            OnCreate(savedInstanceState);
        }

        public void StartActivityForResult(Intent intent, int requestCode)
        {
            var app = PackageManager.QueryIntentActivities(intent, PackageInfoFlags.MatchDefaultOnly).FirstOrDefault()
                ?? throw new ActivityNotFoundException($"No activity found to handle {intent.Action}");
            app.Start(this, intent, requestCode);
        }

        protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
        }

        internal void SendActivityResult(int requestCode, Result resultCode, Intent data) => OnActivityResult(requestCode, resultCode, data);
    }

    public class Service : Context
    {
    }
}

namespace Android.App.Job
{
    /// <summary>
    /// The job's parameters; Completion is the scheduler's record of JobFinished (whether the
    /// job asked to be rescheduled).
    /// </summary>
    public class JobParameters
    {
        internal readonly TaskCompletionSource<bool> Finished = new TaskCompletionSource<bool>();

        public JobParameters(int jobId) => JobId = jobId;

        public int JobId { get; }

        public Task<bool> Completion => Finished.Task;
    }

    public abstract class JobService : Service
    {
        public abstract bool OnStartJob(JobParameters jobParams);

        public abstract bool OnStopJob(JobParameters jobParams);

        /// <summary>
        /// Here JobFinished only completes the parameters' Completion with wantsReschedule, and
        /// TrySetResult ignores any later call. Android's JobService reports the finish to the
        /// system job scheduler, which may then reschedule the job.
        /// </summary>
        public void JobFinished(JobParameters jobParams, bool wantsReschedule) => jobParams.Finished.TrySetResult(wantsReschedule);
    }
}

namespace Android.Graphics
{
    public struct Color
    {
        public Color(byte r, byte g, byte b, byte a)
        {
            R = r;
            G = g;
            B = b;
            A = a;
        }

        public byte R { get; }
        public byte G { get; }
        public byte B { get; }
        public byte A { get; }
    }

    public class PorterDuff
    {
        public enum Mode { Clear, Src, Dst, SrcOver, DstOver, SrcIn, DstIn, SrcOut, DstOut, SrcAtop, DstAtop, Xor, Multiply, Screen }
    }

    public class PorterDuffColorFilter
    {
        public PorterDuffColorFilter(Color color, PorterDuff.Mode mode)
        {
            Color = color;
            Mode = mode;
        }

        public Color Color { get; }
        public PorterDuff.Mode Mode { get; }
    }
}

namespace Android.Graphics.Drawables
{
    public class Drawable
    {
        public PorterDuffColorFilter ColorFilter { get; private set; }

        public void SetColorFilter(Color color, PorterDuff.Mode mode) => ColorFilter = new PorterDuffColorFilter(color, mode);
    }
}

namespace Android.Views
{
    public class View
    {
        public View(Context context) => Context = context;

        public Context Context { get; }

        public Drawable Background { get; set; } = new Drawable();
    }

    public class ViewGroup : View
    {
        public ViewGroup(Context context) : base(context)
        {
        }
    }
}

namespace Android.Views.InputMethods
{
    public enum ImeAction
    {
        Unspecified = 0,
        None = 1,
        Go = 2,
        Search = 3,
        Send = 4,
        Next = 5,
        Done = 6,
        Previous = 7,
    }
}

namespace Android.Widget
{
    public class TextView : Android.Views.View
    {
        readonly Drawable[] _compoundDrawables = new Drawable[4];

        public TextView(Context context) : base(context)
        {
        }

        public ImeAction ImeOptions { get; set; } = ImeAction.Unspecified;

        public Drawable[] GetCompoundDrawables() => (Drawable[])_compoundDrawables.Clone();

        public void SetCompoundDrawables(Drawable left, Drawable top, Drawable right, Drawable bottom)
        {
            _compoundDrawables[0] = left;
            _compoundDrawables[1] = top;
            _compoundDrawables[2] = right;
            _compoundDrawables[3] = bottom;
        }
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context)
        {
        }
    }
}

namespace Android.Media
{
    public enum MetadataKey
    {
        Duration = 9,
    }

    /// <summary>
    /// Reads a WAV file's duration (ms) from its header.
    /// </summary>
    public class MediaMetadataRetriever
    {
        string _path;

        public void SetDataSource(string path)
        {
            if (!File.Exists(path))
                throw new ArgumentException($"{path} does not exist", nameof(path));
            _path = path;
        }

        /// <summary>
        /// Only Duration is read, and only from a WAV header, so any other key gives null and so
        /// does a file that is not a readable WAV. Android's retriever reads many keys from many
        /// media formats.
        /// </summary>
        public string ExtractMetadata(MetadataKey key) => key == MetadataKey.Duration ? WaveFile.DurationMs(_path)?.ToString() : null;

        public void Release() => _path = null;
    }

    static class WaveFile
    {
        /// <summary>
        /// The length of the data chunk divided by the bytes per second of the fmt chunk; null
        /// when the file is no readable WAV.
        /// </summary>
        public static int? DurationMs(string path)
        {
            try
            {
                using (var reader = new BinaryReader(File.OpenRead(path)))
                {
                    if (new string(reader.ReadChars(4)) != "RIFF")
                        return null;
                    reader.ReadInt32();
                    if (new string(reader.ReadChars(4)) != "WAVE")
                        return null;
                    int byteRate = 0;
                    while (reader.BaseStream.Position + 8 <= reader.BaseStream.Length)
                    {
                        var id = new string(reader.ReadChars(4));
                        var size = reader.ReadInt32();
                        var next = reader.BaseStream.Position + size + (size & 1);
                        if (id == "fmt ")
                        {
                            reader.ReadBytes(8);
                            byteRate = reader.ReadInt32();
                        }
                        else if (id == "data" && byteRate > 0)
                            return (int)(size * 1000L / byteRate);
                        reader.BaseStream.Position = next;
                    }
                }
            }
            catch (IOException)
            {
            }
            return null;
        }
    }

    /// <summary>
    /// A player without sound: its state, duration and position are real, and Completion comes
    /// when the position reaches the end.
    /// </summary>
    public class MediaPlayer
    {
        enum State { Idle, Initialized, Prepared, Started, Paused, Stopped, Completed, End }

        readonly SynchronizationContext _context = SynchronizationContext.Current ?? new SynchronizationContext();
        readonly System.Diagnostics.Stopwatch _clock = new System.Diagnostics.Stopwatch();
        State _state = State.Idle;
        string _path;
        int _duration;
        int _startPosition;
        Timer _endTimer;

        public event EventHandler Prepared;
        /// <summary>
        /// No code in this stub raises Error, Info or TimedMetaDataAvailable. Android's MediaPlayer
        /// raises them for playback errors, info events and timed metadata.
        /// </summary>
        public event EventHandler<ErrorEventArgs> Error;
        public event EventHandler Completion;
        public event EventHandler<InfoEventArgs> Info;
        public event EventHandler<TimedMetaDataAvailableEventArgs> TimedMetaDataAvailable;

        public bool IsPlaying => _state == State.Started;

        public int Duration => _state == State.Idle || _state == State.Initialized ? 0 : _duration;

        public int CurrentPosition => _state == State.Started
            ? Math.Min(_duration, _startPosition + (int)_clock.ElapsedMilliseconds)
            : _startPosition;

        public Task SetDataSourceAsync(string path)
        {
            Require(State.Idle);
            _path = path;
            _state = State.Initialized;
            return Task.CompletedTask;
        }

        public void Prepare()
        {
            Require(State.Initialized, State.Stopped);
            _duration = WaveFile.DurationMs(_path) ?? throw new IOException($"Prepare failed: {_path} is no playable recording");
            _startPosition = 0;
            _state = State.Prepared;
            Prepared?.Invoke(this, EventArgs.Empty);
        }

        public void Start()
        {
            // Start while already Started throws here. Android's MediaPlayer allows start in the
            // Started state, where the call has no effect and playback keeps running.
            Require(State.Prepared, State.Paused, State.Completed);
            if (_state == State.Completed)
                _startPosition = 0;
            _state = State.Started;
            _clock.Restart();
            Timer timer = null;
            timer = new Timer(_ => _context.Post(s => OnEnd(timer), null), null, Timeout.Infinite, Timeout.Infinite);
            _endTimer = timer;
            timer.Change(Math.Max(0, _duration - _startPosition), Timeout.Infinite);
        }

        public void Pause()
        {
            Require(State.Started, State.Paused);
            Halt(State.Paused);
        }

        public void Stop()
        {
            Require(State.Prepared, State.Started, State.Paused, State.Stopped, State.Completed);
            Halt(State.Stopped);
            _startPosition = 0;
        }

        public void Reset()
        {
            Halt(State.Idle);
            _startPosition = 0;
            _path = null;
        }

        public void Release()
        {
            Halt(State.End);
        }

        void Halt(State state)
        {
            if (_state == State.Started)
                _startPosition = CurrentPosition;
            _endTimer?.Dispose();
            _endTimer = null;
            _state = state;
        }

        void OnEnd(Timer timer)
        {
            if (timer != _endTimer || _state != State.Started)
                return;
            Halt(State.Completed);
            _startPosition = _duration;
            Completion?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// A call in a state that is not listed throws InvalidOperationException in this stub.
        /// Android's MediaPlayer instead throws IllegalStateException or moves to its Error state
        /// and raises Error.
        /// </summary>
        void Require(params State[] states)
        {
            if (!states.Contains(_state))
                throw new InvalidOperationException($"MediaPlayer: not allowed in state {_state}");
        }

        public class ErrorEventArgs : EventArgs
        {
            public int What { get; set; }
        }

        public class InfoEventArgs : EventArgs
        {
            public int What { get; set; }
        }

        public class TimedMetaDataAvailableEventArgs : EventArgs
        {
            public TimedMetaData Data { get; set; }
        }
    }

    public class TimedMetaData
    {
        public long Timestamp { get; set; }
    }
}
