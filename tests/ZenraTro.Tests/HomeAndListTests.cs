/*
 * Checks the home page counts and the import set list, driving the app with numbered taps and
 * typed entries and reading the screen text recorded for chosen steps. Most tests first seed a
 * local database with sets through LocalRepository, then start a phone on that home folder, so the
 * app opens with those sets. They cover the counts by status, opening lists by status, filters and
 * rows, adding a set, and which page a row opens.
 */
using System;
using System.IO;
using Xunit;
using ZenraTro.Models;
using ZenraTro.Services;

namespace ZenraTro.Tests
{
    /// <summary>
    /// The home page and the import set list, on the phone.
    /// </summary>
    public class HomeAndListTests
    {
        /// <summary>
        /// A phone whose database holds these sets of registration 1.
        /// </summary>
        internal static Phone PhoneWith(params (string CaseId, string Status)[] sets)
        {
            // A fresh home folder per phone; Documents is created first so the database file can
            // be placed in it.
            var home = BuiltProgram.NewFolder();
            Directory.CreateDirectory(Path.Combine(home, "Documents"));
            var repository = new LocalRepository(Path.Combine(home, "Documents", AppConstants.LocalDatabaseFileName), false);
            // Every seeded set belongs to registration 1 with 2 files and 1 uploaded, so its row
            // shows 2 Files, 1 Uploaded and 50%. Wait blocks until each row is saved, before the
            // phone starts.
            foreach (var (caseId, status) in sets)
                repository.SaveImportSetAsync(new ImportSetModel { CaseId = caseId, Status = status, RegistrationId = 1, FileCount = 2, UploadedCount = 1, DT_Created = DateTimeOffset.Now }).Wait();
            return new Phone(BuiltProgram.ClosedUrl, home);
        }

        [Fact]
        public void HomeCountsTheSetsByStatusAgainEachTimeItShows()
        {
            // Seeds 1 NEW, 2 PENDING and 1 COMPLETED set, 4 in all.
            using (var phone = PhoneWith(("23-1", "NEW"), ("23-2", "PENDING"), ("23-3", "PENDING"), ("23-4", "COMPLETED")))
            {
                // Creating 24-9 through the quick form adds a NEW set. Back on home, New reads 2
                // instead of 1, so the counts are taken again on return.
                var screen = phone.Run("3 24-9", "4 24-9", "8", "", "back");

                var home = screen.Page();
                Assert.Contains("[9] tap 1 | New", home);
                Assert.Contains("[10] tap 2 | Pending", home);
                Assert.Contains("[11] tap 1 | Completed", home);
                Assert.Contains("[12] tap 4 | All", home);
                Assert.Contains("[9] tap 2 | New", screen.Page("back"));
            }
        }

        [Fact]
        public void QuickNewImportSetOpensTheSetAndRunsTheChosenAction()
        {
            // 33-1 is typed in both fields. 23-45 and 23-46 differ until the confirmation is
            // retyped. Each later case then opens with 8, 7 or 6 to check which tool starts.
            var screen = Phone.Run(BuiltProgram.ClosedUrl,
                "3 33-1", "4 33-1",
                "3 23-45", "4 23-46",
                "4 23-45", "5 kitchen", "8", "", "back",
                "3 23-48", "4 23-48", "7", "", "back",
                "3 23-47", "4 23-47", "6", "");

            // Even with both fields matching, 33-1 leaves the camera button off.
            Assert.Contains("[6] button btn_camera_off.png (off)", screen.Page("4 33-1"));
            Assert.Contains("[8] button btn_microphone_off.png (off)", screen.Page("4 23-46"));
            // The microphone turns on once the confirmation matches and a location is typed.
            Assert.Contains("[8] button btn_microphone_on.png", screen.Page("5 kitchen"));
            var audio = screen.Page("8");
            // The opened set shows its case id, location and NEW status before the recorder.
            Assert.Contains("=== New Import Set ===\n    23-45\n    kitchen\n    NEW", audio);
            Assert.Contains("--- Sound Recorder ---", audio);
            Assert.Contains("--- Gallery ---", screen.Page("7"));
            Assert.Contains("--- Camera ---", screen.Page("6"));
        }

        [Fact]
        public void TappingACountOpensTheListOfThatStatus()
        {
            using (var phone = PhoneWith(("23-1", "NEW"), ("23-2", "PENDING")))
            {
                // 10 taps the Pending count, back returns home and 12 taps All.
                var screen = phone.Run("10", "back", "12");

                var pending = screen.Page("10");
                Assert.Contains("=== Import Set List ===", pending);
                Assert.Contains("row 23-2 | 2 Files | PENDING", pending);
                Assert.DoesNotContain("23-1", pending);
                Assert.Contains("row 23-1", screen.Page("12"));
                Assert.Contains("row 23-2", screen.Page("12"));
            }
        }

        [Fact]
        public void ListFilterBarRowsAndRefresh()
        {
            using (var phone = PhoneWith(("23-1", "NEW"), ("23-2", "PENDING")))
            {
                // After opening All, 2 and 5 tap the New and All filters and 6 pulls to refresh.
                var screen = phone.Run("12", "2", "5", "6");

                var all = screen.Page("12");
                Assert.Contains("[2] tap 1 | New", all);
                Assert.Contains("[5] tap 2 | All", all);
                // The PENDING row turns 1 of 2 uploaded into 50%, and the unset imported count
                // into 0 Imported and 0%.
                Assert.Matches(@"row 23-2 \| 2 Files \| PENDING \| \d\d-\d\d  \d\d:\d\d \| 1 Uploaded \| 0 Imported \| progress 50% \| progress 0%", all);
                // A NEW row ends after its date, with no upload or import figures.
                Assert.Matches(@"row 23-1 \| 2 Files \| NEW \| \d\d-\d\d  \d\d:\d\d(\n|$)", all);
                Assert.DoesNotContain("23-2", screen.Page("2"));
                Assert.Contains("row 23-2", screen.Page("5"));
                Assert.Contains("[6] list: pull to refresh", all);
                Assert.Contains("row 23-2", screen.Page("6"));
            }
        }

        [Fact]
        public void AddOnTheListCreatesTheSetOnceItsCaseIdIsValidAndConfirmed()
        {
            using (var phone = PhoneWith(("23-1", "PENDING")))
            {
                // 1 shows the add form with Add off, 11 hides it and 1 shows it again. Add stays
                // off while 23-78 differs, even after the title is typed. It turns on once the
                // confirmation matches, and 12 then adds and opens the set. back and 6 refresh the
                // list.
                var screen = phone.Run("12", "1", "11", "1", "8 23-77", "9 23-78", "10 seventy", "9 23-77", "12", "back", "6");

                Assert.Contains("[12] button Add (off)", screen.Page("1"));
                Assert.DoesNotContain("Add Import", screen.Page("11"));
                Assert.Contains("[12] button Add (off)", screen.Page("9 23-78"));
                Assert.Contains("[12] button Add (off)", screen.Page("10 seventy"));
                Assert.Contains("=== New Import Set ===\n    23-77\n    seventy\n    NEW", screen.Page("12"));
                Assert.Contains("row 23-77 | 0 Files | NEW", screen.Page("6"));
            }
        }

        [Fact]
        public void TappingANewSetOpensItAndAnyOtherOpensItsDetails()
        {
            using (var phone = PhoneWith(("23-1", "NEW"), ("23-2", "PENDING")))
            {
                // 8 is the NEW row 23-1, which opens the set itself; 7 is the PENDING row 23-2,
                // which opens its details.
                var screen = phone.Run("12", "8", "back", "7");

                Assert.Contains("=== New Import Set ===", screen.Page("8"));
                Assert.Contains("=== Import Details ===", screen.Page("7"));
            }
        }
    }
}
