/*
 * Drives the app through scripts of numbered taps and typed entries, then checks the screen text
 * recorded for chosen steps. Action steps mixed into a script read the page model shown at that
 * moment by reflection. The detail tests submit one set holding a camera photo and a three-second
 * recording, then open it from the pending list. They check its header, counts, status colour,
 * file tabs, audio playback and photo taps. The data page test pushes ImportSetDataPageModel
 * itself, with no set or with the listed one, to add, edit and cancel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using FreshMvvm;
using Xamarin.Forms;
using Xunit;
using ZenraTro.Models;
using ZenraTro.PageModels;

namespace ZenraTro.Tests
{
    /// <summary>
    /// The detail page of a submitted set and the import set data page.
    /// </summary>
    public class DetailAndDataPageTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test asks NewFolder for its own
        /// folder for photos and recordings.
        /// </summary>
        readonly string _files = BuiltProgram.NewFolder();

        /// <summary>
        /// From home: a set with a photo and a recording of three seconds is submitted and opened
        /// from the list of pending sets.
        /// </summary>
        string[] ToDetailsOfASubmittedSet() => new[]
        {
            "3 23-4512", "4 23-4512", "5 kitchen", "6", Media.Photo(_files), "",
            "4", Media.Wav(_files, 3000), "", "10", "y", "10", "7",
        };

        /// <summary>
        /// Evaluated each time it is read, so an Action step sees the page on top when it runs.
        /// That is the newest modal if one is open, otherwise the last pushed page.
        /// </summary>
        static Page Shown => Application.Current.MainPage.Navigation.ModalStack.LastOrDefault()
            ?? Application.Current.MainPage.Navigation.NavigationStack.Last();

        [Fact]
        public void DetailsShowTheSetItsCountsAndItsFilesByType()
        {
            // Starts at Color.Default, so the colour assert fails if readColor never ran. Single
            // throws unless exactly one label reads PENDING.
            Color statusColor = Color.Default;
            Action readColor = () => statusColor = Shown.Descendants().OfType<Label>().Single(l => l.Text == "PENDING").TextColor;
            // readColor runs once the details are open. Then 2 and 1 switch the file list: 2 shows
            // only the recording and 1 shows the photo again.
            var screen = InProcessPhone.Run(_files, ToDetailsOfASubmittedSet().Concat(new object[] { readColor, "2", "1" }).ToArray());

            var photos = screen.Page("7");
            // Pins the order of the header lines: case id, status, the location typed at step 5,
            // then a date of two digit pairs and a time.
            Assert.Matches(@"=== Import Details ===\n    23-4512\n    PENDING\n    kitchen\n    \d\d-\d\d  \d\d:\d\d\n", photos);
            // The set holds the photo and the recording, so two files are submitted and none is
            // uploaded or imported yet.
            Assert.Contains("Files Submitted:\n    2\n    Files Uploaded:\n    0\n    Files Imported:\n    0", photos);
            // IMG_\d+_\d+ matches the camera's IMG_date_time name, and (_\d+)? allows the numbered
            // name used when that file already exists.
            Assert.Matches(@"\[3\] tap IMG_\d+_\d+(_\d+)?\.thumbnail\.png", photos);
            Assert.Equal(Color.FromHex("#D4B700"), statusColor);
            // The recording made with length 3000 is listed as 00:00:03.
            Assert.Contains("[3] row recording.wav | 00:00:03", screen.Page("2"));
            Assert.DoesNotContain("IMG_", screen.Page("2"));
            Assert.Contains("[3] tap IMG_", screen.Page("1"));
        }

        [Fact]
        public void PlayOnAnAudioRowPlaysItUntilThePageIsLeft()
        {
            // Sends the script in parts so it can wait between them for playback to start.
            using (var phone = new Phone(BuiltProgram.ClosedUrl))
            {
                phone.Send(ToDetailsOfASubmittedSet());
                phone.Send("2", "4");
                phone.WaitFor("[7] button ico_stop_w.png");
                // Lets playback run past its first second before look captures the screen. The
                // position assert accepts 00:01 or 00:02 to absorb timing.
                Thread.Sleep(1200);
                // 6 and 5 pause and resume, and 7 stops. After hold 3 and 1 the stop icon shows
                // again. back leaves the page, and reopening it with 7 and 2 shows no stop icon,
                // so leaving ended playback.
                phone.Send("look", "6", "5", "7", "hold 3", "1", "back", "7", "2");

                var screen = phone.Run();
                Assert.Contains("[5] button ico_play_w.png\n[6] button ico_pause_w.png\n[7] button ico_stop_w.png\n    00:03", screen.Page("4"));
                Assert.Matches(@"    00:0[12]\n\[5\] button ico_play_w\.png", screen.Page("look"));
                Assert.Contains("[7] button ico_stop_w.png", screen.Page("5"));
                Assert.DoesNotContain("ico_stop_w.png", screen.Page("7"));
                Assert.Contains("[7] button ico_stop_w.png", screen.Page("1"));
                Assert.DoesNotContain("ico_stop_w.png", screen.Page("2"));
            }
        }

        [Fact]
        public void TappingAPhotoOpensTheBrowserAndALongPressTogglesItsSelection()
        {
            var selected = new List<bool>();
            // Reads FileList from the shown page model and records IsSelected of the single IMAGE
            // file. Single throws if there is not exactly one.
            Action readSelection = () => selected.Add(((IEnumerable<ImportFileViewModel>)Shown.BindingContext.GetType().GetProperty("FileList").GetValue(Shown.BindingContext))
                .Single(f => f.FileType == "IMAGE").IsSelected);
            // Long-presses the photo row at [3] twice, reading the selection after each, then taps
            // it.
            var screen = InProcessPhone.Run(_files, ToDetailsOfASubmittedSet().Concat(new object[] { "hold 3", readSelection, "hold 3", readSelection, "3" }).ToArray());

            Assert.Equal(new[] { true, false }, selected);
            // Removing \r first lets the split match either line ending. Part 1 is the text after
            // the first hold and part 2 the text after the second.
            var held = screen.Replace("\r", "").Split("\n> hold 3\n");
            Assert.Contains("Selected Photos", held[1]);
            Assert.DoesNotContain("Selected Photos", held[2]);
            Assert.Matches(@"=== Photos ===\n    IMG_\d+_\d+(_\d+)?\.png \(file:///", screen.Page("3"));
        }

        /// <summary>
        /// Opens the import set data page from the shown page, as PushPageModel does, with the set
        /// (or none).
        /// </summary>
        static Action OpenDataPage(Func<ImportSetModel> set) => () =>
        {
            // The page model type is found by name in the app assembly, and PushPageModel is made
            // generic over it by reflection.
            var dataPageModel = typeof(App).Assembly.GetType("ZenraTro.PageModels.ImportSetDataPageModel");
            var coreMethods = ((FreshBasePageModel)Shown.BindingContext).CoreMethods;
            // The arguments are init data, modal false and animate true. set is called only here,
            // when the step runs, so ListedSet reads the list shown at that moment.
            coreMethods.GetType().GetMethod("PushPageModel").MakeGenericMethod(dataPageModel).Invoke(coreMethods, new object[] { set(), false, true });
        };

        /// <summary>
        /// Takes the model of the only row of the shown list; Single throws unless exactly one set
        /// is listed.
        /// </summary>
        static ImportSetModel ListedSet() => ((IEnumerable<ImportSetViewModel>)Shown.BindingContext.GetType().GetProperty("ImportSetList").GetValue(Shown.BindingContext)).Single().Model;

        [Fact]
        public void DataPageAddsANewSetOrSavesTheEditedOneAndCancelReturnsNothing()
        {
            object dataPage = null;
            // Keeps the add page's model so its ImportSet can be read after the script ends.
            Action keepDataPage = () => dataPage = Shown.BindingContext;
            // 12 opens the list. The confirmation 23-9 is first typed wrongly and then corrected,
            // and 5 adds. The edit changes both fields to 23-2 and saves with 5. The cancel run
            // types 23-3, leaves with 4 and refreshes with 6.
            var screen = InProcessPhone.Run(_files, "12",
                OpenDataPage(() => null), keepDataPage, "add", "1 23-1", "2 23-9", "2 23-1", "3 first", "5", "added",
                OpenDataPage(ListedSet), "edit", "1 23-2", "2 23-2", "5", "saved",
                OpenDataPage(ListedSet), "cancel", "1 23-3", "4", "6");

            Assert.Contains("[1] entry YY-######: \n", screen.Page("add"));
            Assert.Contains("[5] button Add", screen.Page("add"));
            // Add stays disabled while the confirmation 23-9 differs from the case id 23-1.
            Assert.Contains("[5] button Add (off)", screen.Page("2 23-9"));
            var added = (ImportSetModel)dataPage.GetType().GetProperty("ImportSet").GetValue(dataPage);
            Assert.Equal(("23-1", "NEW"), (added.CaseId, added.Status));
            Assert.Contains("row 23-1 | 0 Files | NEW", screen.Page("added"));
            Assert.Contains("[1] entry YY-######: 23-1", screen.Page("edit"));
            Assert.Contains("[5] button Save", screen.Page("edit"));
            Assert.Contains("row 23-2 | 0 Files | NEW", screen.Page("saved"));
            Assert.Contains("=== Import Set List ===", screen.Page("4"));
            Assert.Contains("row 23-2", screen.Page("6"));
            // Cancelling saved nothing: after the refresh only the edited 23-2 is listed.
            Assert.DoesNotContain("23-3", screen.Page("6"));
        }
    }
}
