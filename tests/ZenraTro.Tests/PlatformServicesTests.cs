/*
 * Checks the Android part's services: audio playback and its events, WAV durations, the recorder,
 * file paths, the upload task queue, the upload job, the entry effects and thumbnails. Tests that
 * need the app's main thread use InProcessPhone, whose script mixes actions run on that thread
 * with input lines and pauses. Each action therefore runs when the app reads its next line, and
 * timed checks fall between those reads. Other tests call the classes directly, some after
 * InitForms, and the last goes through a phone process to add a file that is no image.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.App.Job;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Views.InputMethods;
using Android.Widget;
using SkiaSharp;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;
using ZenraTro.Droid;
using ZenraTro.Models;
using ZenraTro.Services;
using Color = Xamarin.Forms.Color;

namespace ZenraTro.Tests
{
    /// <summary>
    /// The Android part's services on the Android stand-in, as MainActivity and the app join them.
    /// </summary>
    public class PlatformServicesTests
    {
        /// <summary>
        /// A new folder for each test serves as HOME and holds the media files.
        /// </summary>
        readonly string _home = BuiltProgram.NewFolder();

        [Fact]
        public void PlaybackFollowsTheFileAndTheClockAndFinishesAfterStopOrTheEnd()
        {
            var wav = Media.Wav(_home, 1000);
            IAudioPlayback playback = null;
            var events = new List<string>();
            var positions = new List<int>();
            int pausedAt = 0;
            // Each "tick" is an input line that makes the app read again, so the next action runs;
            // each TimeSpan sleeps while the app waits, letting playback advance.
            InProcessPhone.Run(_home,
                (Action)(() =>
                {
                    playback = DependencyService.Get<IAudioPlayback>();
                    playback.ClosePlayback();
                    playback.PlaybackReady += (s, e) => events.Add("ready");
                    playback.PlaybackStarted += (s, e) => events.Add("started");
                    playback.PlaybackFinished += (s, e) => events.Add("finished");
                    playback.PlaybackPositionUpdated += (s, e) => positions.Add(e.Position);
                    Assert.True(playback.InitPlaybackAsync(wav).Result);
                    // The duration comes from the 1000 ms file, and the position is 0 before the
                    // start.
                    Assert.Equal((1000, 0), (playback.PlaybackDuration, playback.PlaybackPosition));
                    Assert.True(playback.StartPlayback());
                }),
                TimeSpan.FromMilliseconds(300), "tick",
                (Action)(() =>
                {
                    Assert.Equal(new[] { "ready", "started" }, events);
                    // After about 300 ms of playing, the last reported position must be at least
                    // 250 ms; on failure the message lists all positions.
                    Assert.True(positions.Count > 0 && positions.Last() >= 250, string.Join(",", positions));
                    Assert.True(playback.PausePlayback());
                    pausedAt = playback.PlaybackPosition;
                }),
                "tick",
                (Action)(() =>
                {
                    // Pausing raises no event, and the position stays where it was across the
                    // tick.
                    Assert.Equal(new[] { "ready", "started" }, events);
                    Assert.Equal(pausedAt, playback.PlaybackPosition);
                    Assert.True(playback.StartPlayback());
                    // Resuming raises "started"; loading the file again while it plays raises
                    // "ready" without "finished", and starting again adds "started", making five
                    // events.
                    Assert.True(playback.InitPlaybackAsync(wav).Result);
                    Assert.True(playback.StartPlayback());
                }),
                "tick",
                (Action)(() =>
                {
                    Assert.Equal(new[] { "ready", "started", "started", "ready", "started" }, events);
                    Assert.True(playback.StopPlayback());
                }),
                "tick",
                (Action)(() =>
                {
                    // StopPlayback raised "finished".
                    Assert.Equal("finished", events.Last());
                    events.Clear();
                    Assert.True(playback.InitPlaybackAsync(wav).Result);
                    playback.StartPlayback();
                }),
                TimeSpan.FromMilliseconds(1500), "tick",
                (Action)(() =>
                {
                    Assert.Equal(new[] { "ready", "started", "finished" }, events);
                    Assert.False(playback.IsPlaying);
                    // At the natural end the position equals the 1000 ms duration and IsPlaying is
                    // false.
                    Assert.Equal(1000, playback.PlaybackPosition);
                    Assert.True(playback.ClosePlayback());
                    // ClosePlayback resets the duration to 0, and StartPlayback fails until the
                    // file is loaded again, which then works.
                    Assert.Equal(0, playback.PlaybackDuration);
                    Assert.False(playback.StartPlayback());
                    Assert.True(playback.InitPlaybackAsync(wav).Result);
                    Assert.Equal(1000, playback.PlaybackDuration);
                    playback.ClosePlayback();
                }));
        }

        [Fact]
        public void RecordingFileHasItsDurationOrIsMissing()
        {
            var notWave = System.IO.Path.Combine(_home, "note.wav");
            File.WriteAllText(notWave, "not a recording");

            // The 1500 ms duration is read from the WAV header; a missing file gives null; a text
            // file still gives an object, but with zero duration.
            Assert.Equal(TimeSpan.FromMilliseconds(1500), AudioRecorderFileFactory.FromFilePath(Media.Wav(_home, 1500)).Duration);
            Assert.Null(AudioRecorderFileFactory.FromFilePath(System.IO.Path.Combine(_home, "missing.wav")));
            Assert.Equal(TimeSpan.Zero, AudioRecorderFileFactory.FromFilePath(notWave).Duration);
        }

        [Fact]
        public void RecorderAppReturnsTheRecordingOrNothingAndOneRecordingAtATime()
        {
            var wav = Media.Wav(_home, 1500);
            IAudioRecorderApp recorder = null;
            Task<AudioRecorderFile> first = null, cancelled = null;
            InProcessPhone.Run(_home,
                (Action)(() =>
                {
                    recorder = DependencyService.Get<IAudioRecorderApp>();
                    Assert.True(recorder.IsSupported);
                    // The first request stays pending until the app reads the wav path that
                    // follows "go".
                    first = recorder.TakeAudioFile();
                    // A second request made while one is pending returns null at once.
                    Assert.Null(recorder.TakeAudioFile().Result);
                }),
                "go", wav,
                (Action)(() => cancelled = recorder.TakeAudioFile()),
                "go", "",
                (Action)(() =>
                {
                    // The first request completes with the path it was handed and the 1500 ms read
                    // from that file.
                    Assert.Equal((wav, TimeSpan.FromMilliseconds(1500)), (first.Result.FilePath, first.Result.Duration));
                    // The empty line after the second "go" hands over nothing, so the second
                    // request gives null.
                    Assert.Null(cancelled.Result);
                }));
        }

        [Fact]
        public void FileHelperPathsAreInThePersonalFolder()
        {
            InProcessPhone.InitForms(_home);
            var documents = System.IO.Path.Combine(_home, "Documents");

            // Database paths and plain local paths both resolve into HOME/Documents.
            Assert.Equal(System.IO.Path.Combine(documents, "app.db3"), DependencyService.Get<IFileHelper>().GetLocalDatabaseFilePath("app.db3"));
            Assert.Equal(System.IO.Path.Combine(documents, "app.db3"), DependencyService.Get<IFileHelper>().GetLocalFilePath("app.db3"));
            // Import files go into an ImportFiles subfolder of Documents, and FileHelper is built
            // directly here rather than resolved.
            Assert.Equal(System.IO.Path.Combine(documents, "ImportFiles", "a.jpg"), new FileHelper().GetLocalImportFilePath("a.jpg"));
        }

        [Fact]
        public async Task UploadTasksAreSavedFoundAndTakenByPriorityThenAge()
        {
            var repository = new FileUploadTaskRepository(System.IO.Path.Combine(_home, "tasks.db3"));
            // Initialization must complete before the first query.
            await repository.Initialization;
            // An empty table has no next pending task.
            Assert.Null(await repository.GetNextPending());

            var low = new FileUploadTaskModel { Priority = 2 };
            var older = new FileUploadTaskModel { Priority = 1 };
            var newer = new FileUploadTaskModel { Priority = 1 };
            // "done" has priority 0, the best of all, but Status 1 keeps it out of the pending
            // tasks.
            var done = new FileUploadTaskModel { Priority = 0, Status = 1 };
            foreach (var task in new[] { low, older, newer, done })
                Assert.Equal(1, await repository.SaveAsync(task));

            Assert.NotEqual(0, older.Id);
            // On insert both timestamps get the same value.
            Assert.Equal(older.DT_Created, older.DT_Updated);
            // "older" wins: priority 1 beats 2, and it ties with "newer", which was saved later.
            Assert.Equal(older.Id, (await repository.GetNextPending()).Id);
            low.Priority = 0;
            Assert.Equal(1, await repository.SaveAsync(low));
            // Saving an existing task updates it and moves DT_Updated past DT_Created.
            Assert.True(low.DT_Updated > low.DT_Created);
            Assert.Equal(0, (await repository.GetByIdAsync(low.Id)).Priority);
            // Priority 0 now puts "low" ahead of the two tasks with priority 1.
            Assert.Equal(low.Id, (await repository.GetNextPending()).Id);
            // FindAll keeps Status 0 and sorts by Priority, giving 0, 1, 1, with "older" before
            // "newer" in the tie.
            Assert.Equal(new[] { low.Id, older.Id, newer.Id }, (await repository.FindAll(t => t.Status == 0, t => t.Priority)).Select(t => t.Id));
        }

        [Fact]
        public void UploadJobFinishesWithoutRescheduleAndDoesNotRestartWhenStopped()
        {
            // The job service is found by the name in its Android Service attribute.
            var type = typeof(MainActivity).Assembly.GetTypes().Single(t => t.GetCustomAttribute<ServiceAttribute>()?.Name == "com.calnenex.ZenraTro.UploadJob");
            var job = (JobService)Activator.CreateInstance(type);
            var parameters = new JobParameters(1);

            // Returning true means the work goes on after OnStartJob returns; Completion is set
            // when the job reports that it has finished.
            Assert.True(job.OnStartJob(parameters));
            Assert.True(parameters.Completion.Wait(TimeSpan.FromSeconds(10)));
            // The job finished with false, asking for no reschedule.
            Assert.False(parameters.Completion.Result);
            // When stopped, the job asks not to be restarted.
            Assert.False(job.OnStopJob(parameters));
        }

        [Fact]
        public void EntryEffectsResolveByNameAndWorkOnTheEntryTheScreenShows()
        {
            // The red text colour is what LineColorEffect is expected to tint the icon with.
            var entry = new Entry { TextColor = Color.Red };
            Effect noBorder = null, lineColor = null;
            ZenraTro.Effects.ReturnKeyEffect returnKey = null;
            EditText control = null;
            var actions = new List<ImeAction>();
            var icon = new Drawable();
            // Each call makes a script step that replaces the ReturnKeyEffect and records the IME
            // option before and after the new text applies, adding two entries per step.
            Action returnText(string text) => () =>
            {
                entry.Effects.Remove(returnKey);
                actions.Add(control.ImeOptions);
                entry.Effects.Add(returnKey = new ZenraTro.Effects.ReturnKeyEffect { ReturnText = text });
                actions.Add(control.ImeOptions);
            };
            InProcessPhone.Run(_home,
                (Action)(() =>
                {
                    noBorder = Effect.Resolve("Xamarin.NoBorderEntryEffect");
                    lineColor = Effect.Resolve("Xamarin.LineColorEffect");
                    entry.Effects.Add(returnKey = new ZenraTro.Effects.ReturnKeyEffect { ReturnText = "next" });
                    entry.Effects.Add(noBorder);
                    entry.Effects.Add(lineColor);
                    // The effects attach to the native control only once the page is shown, so the
                    // "look" line lets it appear before the control is read.
                    Application.Current.MainPage.Navigation.PushModalAsync(new ContentPage { Content = entry });
                }),
                "look",
                (Action)(() =>
                {
                    control = (EditText)((PlatformEffect)noBorder).Control;
                    Assert.IsType<FormsEditText>(control);
                    // ReturnText "next" maps to ImeAction.Next.
                    Assert.Equal(ImeAction.Next, control.ImeOptions);
                    // NoBorderEntryEffect removed the control's background.
                    Assert.Null(control.Background);
                    control.SetCompoundDrawables(icon, null, null, null);
                    entry.Effects.Remove(lineColor);
                    // LineColorEffect is added again after the icon is set, so it tints the icon
                    // now present.
                    entry.Effects.Add(Effect.Resolve("Xamarin.LineColorEffect"));
                }),
                returnText("SeNd"), returnText("whatever"), returnText(""));

            Assert.Equal("NoBorderEntryEffect", noBorder.GetType().Name);
            Assert.Equal("LineColorEffect", lineColor.GetType().Name);
            Assert.Equal((Color.Red.ToAndroid(), PorterDuff.Mode.SrcAtop), (icon.ColorFilter.Color, icon.ColorFilter.Mode));
            // Trace: removing "next" gives Done, "SeNd" gives Send despite its case, removing it
            // gives Done, "whatever" gives Done, removing it gives Done, and "" gives Done.
            Assert.Equal(new[] { ImeAction.Done, ImeAction.Send, ImeAction.Done, ImeAction.Done, ImeAction.Done, ImeAction.Done }, actions);
        }

        [Fact]
        public void ThumbnailFitsWithinTheAskedSizeAndNoImageMakesNone()
        {
            InProcessPhone.InitForms(_home);
            var images = DependencyService.Get<IImageService>();
            var small = System.IO.Path.Combine(_home, "small.png");
            using (var bitmap = new SKBitmap(100, 50))
            using (var data = SKImage.FromBitmap(bitmap).Encode(SKEncodedImageFormat.Png, 90))
                File.WriteAllBytes(small, data.ToArray());
            var text = System.IO.Path.Combine(_home, "notes.txt");
            File.WriteAllText(text, "no image");

            // The 800x600 photo is scaled by 0.5 to fit 400x400, keeping its aspect ratio:
            // 400x300.
            Assert.True(images.ResizeImage(Media.Photo(_home), System.IO.Path.Combine(_home, "photo.thumbnail.jpg"), 400, 400));
            // The 100x50 image already fits, so it keeps its size and is not enlarged.
            Assert.True(images.ResizeImage(small, System.IO.Path.Combine(_home, "small.thumbnail.png"), 400, 400));
            // A text file gives false and writes no thumbnail.
            Assert.False(images.ResizeImage(text, System.IO.Path.Combine(_home, "notes.thumbnail.txt"), 400, 400));

            using (var thumbnail = SKBitmap.Decode(System.IO.Path.Combine(_home, "photo.thumbnail.jpg")))
                Assert.Equal((400, 300), (thumbnail.Width, thumbnail.Height));
            using (var thumbnail = SKBitmap.Decode(System.IO.Path.Combine(_home, "small.thumbnail.png")))
                Assert.Equal((100, 50), (thumbnail.Width, thumbnail.Height));
            Assert.False(File.Exists(System.IO.Path.Combine(_home, "notes.thumbnail.txt")));
        }

        [Fact]
        public void FileThatIsNoImageIsAddedWithoutAThumbnail()
        {
            var notes = System.IO.Path.Combine(_home, "notes.txt");
            File.WriteAllText(notes, "no image");

            // On the home page "7" opens the gallery, which is handed the text file.
            var screen = Phone.Run(BuiltProgram.ClosedUrl, "3 23-4512", "4 23-4512", "7", notes);

            // The text file is still counted as a photo.
            Assert.Contains("[5] tap Photos | 1", screen.Page(notes));
            // With no thumbnail, the tile shows the file's own name.
            Assert.Contains("[7] tap notes.txt", screen.Page(notes));
            Assert.False(File.Exists(System.IO.Path.Combine(_home, "notes.thumbnail.txt")));
        }
    }
}
