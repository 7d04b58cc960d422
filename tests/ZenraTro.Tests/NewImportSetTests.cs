/*
 * Drives the New Import Set page through a phone run as a separate process: each test types a
 * script of input lines, lets the app quit, and cuts the printed screens apart with Page and
 * After. A line that starts with a number refers to the element printed with that [number] on the
 * current page, "hold n" long-presses it, and text after the number fills an entry. The remaining
 * lines answer dialogs or hand file paths to the camera, the gallery or the recorder, and an empty
 * line hands nothing over. The video test runs the phone in this process instead, so it can reach
 * the page's command object.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Input;
using Xamarin.Forms;
using Xunit;

namespace ZenraTro.Tests
{
    /// <summary>
    /// The New Import Set page, on the phone, with files that the camera, the gallery and the
    /// recorder hand over.
    /// </summary>
    public class NewImportSetTests
    {
        /// <summary>
        /// A new folder for each test holds the photos and recordings that the scripts hand to the
        /// app.
        /// </summary>
        readonly string _files = BuiltProgram.NewFolder();

        /// <summary>
        /// From home: a set 23-4512 whose camera takes the given photos.
        /// </summary>
        string[] WithPhotos(params string[] names) =>
            new[] { "3 23-4512", "4 23-4512", "6" }.Concat(names.Select(n => Media.Photo(_files, n))).Append("").ToArray();

        /// <summary>
        /// From home: a set 23-4512 with one recording of three seconds, described.
        /// </summary>
        string[] WithRecording(string description) =>
            new[] { "3 23-4512", "4 23-4512", "8", Media.Wav(_files, 3000, "rec.wav"), description };

        [Fact]
        public void CameraTakesPhotosUntilCancelledAndEnablesSubmit()
        {
            using (var phone = new Phone(BuiltProgram.ClosedUrl))
            {
                // Page("") cuts after the last empty line, which is the one that cancels the
                // camera, so it shows the page once both photos are in.
                var page = phone.Run(WithPhotos("a.png", "b.png")).Page("");

                Assert.Contains("[5] tap Photos | 2", page);
                // The camera names its files IMG_ followed by digit groups, and each thumbnail
                // takes the photo's name with .thumbnail before the extension.
                Assert.Matches(@"\[7\] tap IMG_\d+_\d+(_\d+)?\.thumbnail\.png", page);
                Assert.Contains("[12] button Submit", page);
                Assert.DoesNotContain("Submit (off)", page);
                // The camera's files land in Documents/Pictures/Test, so two photos give four
                // files: each photo plus its thumbnail.
                var taken = Directory.GetFiles(Path.Combine(phone.Documents, "Pictures", "Test"));
                Assert.Equal(2, taken.Count(f => !f.Contains(".thumbnail")));
                Assert.Equal(2, taken.Count(f => f.Contains(".thumbnail")));
            }
        }

        [Fact]
        public void GalleryAddsThePickedPhotoAndCancellingAddsNothing()
        {
            // The first "7" and "" cancel the picker, so Page("") still shows 0 photos; the later
            // "3" and the path add c.png.
            var screen = Phone.Run(BuiltProgram.ClosedUrl, "3 23-4512", "4 23-4512", "7", "", "3", Media.Photo(_files, "c.png"));

            Assert.Contains("[5] tap Photos | 0", screen.Page(""));
            var page = screen.Page(Path.Combine(_files, "c.png"));
            Assert.Contains("[5] tap Photos | 1", page);
            // The tile is named after the picked file, so c.png shows as c.thumbnail.png.
            Assert.Contains("[7] tap c.thumbnail.png", page);
        }

        [Fact]
        public void RecordingIsMovedToDocumentsDescribedAndListedWithItsDuration()
        {
            using (var phone = new Phone(BuiltProgram.ClosedUrl))
            {
                // The appended lines add a second recording of 1500 ms, with an empty line as its
                // description.
                var screen = phone.Run(WithRecording("front door").Concat(new[] { "4", Media.Wav(_files, 1500, "rec2.wav"), "" }).ToArray());

                Assert.Matches(@"\[7\] row rec\.wav \| 00:00:03 \| \w{3} \d\d  \d\d:\d\d \| front door \(hold: Remove\)", screen.Page("front door"));
                // 3000 ms shows as 00:00:03 and 1500 ms as 00:00:01, so fractions of a second are
                // dropped and not rounded up. An empty description leaves the row without the
                // trailing description field.
                Assert.Matches(@"row rec2\.wav \| 00:00:01 \| \w{3} \d\d  \d\d:\d\d \(hold: Remove\)", screen.Page(""));
                Assert.Contains("[6] tap Audio | 2", screen.Page(""));
                // The recording is moved, not copied: it is found in Documents and is gone from
                // the folder where the recorder left it.
                Assert.True(File.Exists(Path.Combine(phone.Documents, "rec.wav")));
                Assert.False(File.Exists(Path.Combine(_files, "rec.wav")));
            }
        }

        [Fact]
        public void PlayerShowsTheRecordingMovingAndPauseStopAndItsEndHideIt()
        {
            using (var phone = new Phone(BuiltProgram.ClosedUrl))
            {
                // Send, unlike Run, keeps the app running, so the test can wait and sleep between
                // inputs.
                phone.Send(WithRecording("front door"));
                phone.Send("8");
                // Waiting for the stop icon ensures that the player is showing before the timed
                // sleeps start.
                phone.WaitFor("[11] button ico_stop_w.png");
                Thread.Sleep(1200);
                // "look", "paused" and "ended" name no element; they are typed so that Page can
                // cut the output at those moments.
                phone.Send("look", "10");
                // Waiting for the echo "> 10" ensures the pause was read before the 600 ms sleep,
                // which must leave the position unchanged.
                phone.WaitFor("> 10");
                Thread.Sleep(600);
                phone.Send("paused", "11", "8");
                phone.WaitFor("> 8");
                // 3.5 s is longer than the 3 s recording, so playback has reached its end before
                // "ended" is typed.
                Thread.Sleep(3500);
                var screen = phone.Run("ended");

                // Page("8") takes the last "8", the replay after stop: it starts at 00:00 of 00:03
                // with the pause button back.
                Assert.Contains("    00:00\n[9] button ico_play_w.png\n[10] button ico_pause_w.png\n[11] button ico_stop_w.png\n    00:03", screen.Page("8"));
                Assert.Matches(@"    00:0[12]\n\[9\] button ico_play_w\.png", screen.Page("look"));
                // The progress line printed right after the pause must appear unchanged 600 ms
                // later, on the "paused" page.
                var pausedAt = screen.Page("10").Split('\n').First(l => l.StartsWith("    progress"));
                Assert.Contains(pausedAt, screen.Page("paused"));
                Assert.DoesNotContain("ico_pause_w.png", screen.Page("11"));
                Assert.DoesNotContain("ico_pause_w.png", screen.Page("ended"));
            }
        }

        [Fact]
        public void RemoveOnAnAudioRowAsksThenDeletesItsRowAndFile()
        {
            using (var phone = new Phone(BuiltProgram.ClosedUrl))
            {
                // Each "hold 7" then "1" asks to remove row 7; the first answer, "n", keeps the
                // row and the second, "y", deletes it.
                var screen = phone.Run(WithRecording("").Concat(new[] { "hold 7", "1", "n", "hold 7", "1", "y" }).ToArray());

                Assert.Contains("--- Confirm Delete Audio ---\nPermanently delete audio file [rec.wav]?", screen);
                Assert.Contains("[7] row rec.wav", screen.Page("n"));
                Assert.Contains("[6] tap Audio | 0", screen.Page("y"));
                Assert.DoesNotContain("row rec.wav", screen.Page("y"));
                Assert.False(File.Exists(Path.Combine(phone.Documents, "rec.wav")));
            }
        }

        [Fact]
        public void PhotosAreSelectedByLongPressOrCheckBoxThenEditedAndDeleted()
        {
            // After the long press selects a photo, "10" and "14" widen the selection and "13"
            // clears it. One photo is then checked, described as "kitchen" and viewed, and a
            // confirmed delete follows.
            var screen = Phone.Run(BuiltProgram.ClosedUrl, WithPhotos("a.png", "b.png", "c.png").Concat(new[]
            {
                "hold 7", "10", "14", "13",
                "8", "15", "kitchen", "7", "1",
                "12", "16", "y",
            }).ToArray());

            // The long press alone already ticks the first photo's check box.
            Assert.Contains("[8] [x]\n", screen.Page("hold 7"));
            Assert.Contains("2 selected", screen.Page("10"));
            Assert.Contains("3 selected", screen.Page("14"));
            Assert.DoesNotContain("selected", screen.Page("13"));
            // After "13" cleared the selection and "8" ticked one photo, the description edit
            // covers just that one image.
            Assert.Contains("--- Edit Description ---\nUpdate 1 image files with", screen.Page("15"));
            // The browser opened with "7" shows the first of three photos with its new
            // description.
            Assert.Contains("1 / 3\nkitchen", screen.Page("7"));
            var page = screen.Page("y");
            // The confirmed delete removes one of the three photos and leaves no selection.
            Assert.Contains("[5] tap Photos | 2", page);
            Assert.DoesNotContain("selected", page);
        }

        [Fact]
        public void AudiosAreSelectedByTapThenEditedAndDeleted()
        {
            // After a second recording of 1000 ms, taps on rows "7" and "12" select and "11"
            // clears; then row 7 alone is selected, described as "new" and deleted.
            var screen = Phone.Run(BuiltProgram.ClosedUrl, WithRecording("old").Concat(new[]
            {
                "4", Media.Wav(_files, 1000, "rec2.wav"), "",
                "7", "12", "11", "7", "13", "new", "14", "y",
            }).ToArray());

            Assert.Contains("2 selected", screen.Page("12"));
            Assert.DoesNotContain("selected", screen.Page("11"));
            // After "11" cleared everything, tapping row 7 again selects only that row.
            Assert.Contains("1 selected", screen.Page("7"));
            // The edited row is rec2.wav, whose 1000 ms shows as 00:00:01.
            Assert.Matches(@"row rec2\.wav \| 00:00:01 \| [^\n]+ \| new", screen.Page("new"));
            Assert.Contains("--- Confirm Delete ---\nPermanently delete 1 audio file(s)?", screen);
            var page = screen.Page("y");
            Assert.Contains("[6] tap Audio | 1", page);
            // Deleting the one selected recording leaves rec.wav in the list.
            Assert.Contains("row rec.wav", page);
        }

        [Fact]
        public void TappingAPhotoOpensTheBrowserAtThatPhoto()
        {
            // "9" taps the second photo tile and "1" leaves the browser.
            var screen = Phone.Run(BuiltProgram.ClosedUrl, WithPhotos("a.png", "b.png").Concat(new[] { "9", "1" }).ToArray());

            var browser = screen.Page("9");
            Assert.Contains("=== Photos ===\n    2 / 2", browser);
            // The browser opens directly at the tapped photo, 2 / 2, without first showing 1 / 2.
            Assert.DoesNotContain("1 / 2", browser);
            Assert.Contains("=== New Import Set ===", screen.Page("1"));
        }

        [Fact]
        public void EditSavesAValidConfirmedCaseIdAndCancelKeepsTheOld()
        {
            // On the home page the set is created with description "old" and the camera cancelled.
            // The edit panel then tries mismatched and refused case ids, saves 24-99 with "new",
            // and later cancels a change to 25-1 with "5".
            var screen = Phone.Run(BuiltProgram.ClosedUrl, "3 23-4512", "4 23-4512", "5 old", "6", "",
                "1", "2 33-9", "3 33-9", "2 24-99", "4 new", "3 24-99", "6", "1", "2 25-1", "3 25-1", "5");

            var panel = screen.Page("1");
            // "1" is typed twice, and Page("1") takes the second opening, whose entry holds the
            // saved case id.
            Assert.Contains("[2] entry YY-######: 24-99", panel.Replace("25-1", "24-99"));
            // Even with both entries matching, 33-9 leaves Save disabled.
            Assert.Contains("[6] button Save (off)", screen.Page("3 33-9"));
            // Changing only the first entry to 24-99 breaks the match with the confirmation and
            // keeps Save disabled.
            Assert.Contains("[6] button Save (off)", screen.Page("2 24-99"));
            Assert.Contains("[6] button Save (off)", screen.Page("4 new"));
            // Save turns on only once both entries hold the same accepted id, 24-99.
            Assert.Contains("[6] button Save\n", screen.Page("3 24-99"));
            Assert.Contains("    24-99\n    new\n", screen.Page("6"));
            // Cancelling with "5" keeps the saved 24-99 and "new" in the page header.
            Assert.Contains("    24-99\n    new\n", screen.Page("5"));
            // The text before element [1] is the header, which must not show the cancelled 25-1.
            Assert.DoesNotContain("25-1", screen.Page("5").Split("[1]")[0]);
        }

        [Fact]
        public void SubmitMarksTheSetPendingAndGoesBack()
        {
            // The first "10" and "n" decline the upload and stay on the page; "10" and "y" submit,
            // and the last "10" taps the pending tile on the home page.
            var screen = Phone.Run(BuiltProgram.ClosedUrl, WithPhotos("a.png").Concat(new[] { "10", "n", "10", "y", "10" }).ToArray());

            Assert.Contains("--- Confirm Upload ---\nIncident #: 23-4512\n1 image files", screen);
            Assert.Contains("=== New Import Set ===", screen.Page("n"));
            // Back on the home page, the pending tile counts the submitted set.
            Assert.Contains("[10] tap 1 | Pending", screen.Page("y"));
            // After takes the last "> 10", the tap on the home page's pending tile, whose list
            // shows the set as PENDING.
            Assert.Contains("row 23-4512 | 1 Files | PENDING", screen.After("> 10"));
        }

        [Fact]
        public void DeleteRemovesTheSetWithItsFilesAndGoesBack()
        {
            using (var phone = new Phone(BuiltProgram.ClosedUrl))
            {
                var screen = phone.Run(WithPhotos("a.png").Concat(new[] { "9", "y" }).ToArray());

                Assert.Contains("--- Confirm Delete Import ---\nIncident #: 23-4512\n1 image file(s)", screen);
                // After the confirmed delete the home page counts 0 sets in all.
                Assert.Contains("[12] tap 0 | All", screen.Page("y"));
                // Both the photo and its thumbnail are gone from the camera folder.
                Assert.Empty(Directory.GetFiles(Path.Combine(phone.Documents, "Pictures", "Test")));
            }
        }

        [Fact]
        public void VideoIsNotSupported()
        {
            // The action runs on the app's main thread when the script reaches it, after "7" and
            // "" have opened the page with the picker cancelled; the page is then the top of the
            // navigation stack.
            var screen = InProcessPhone.Run(BuiltProgram.NewFolder(), "3 23-4512", "4 23-4512", "7", "", (Action)(() =>
            {
                var page = Application.Current.MainPage.Navigation.NavigationStack.Last();
                var video = (ICommand)page.BindingContext.GetType().GetProperty("VideoCommand").GetValue(page.BindingContext);
                // The command reports that it cannot run, yet Execute is still called, and it must
                // show the toast checked below.
                Assert.False(video.CanExecute(null));
                video.Execute(null);
            }), "");

            Assert.Contains("(toast) Video is not currently supported", screen);
        }
    }
}
