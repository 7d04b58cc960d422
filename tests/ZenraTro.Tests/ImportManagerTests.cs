/*
 * Exercises the import manager and the local repository that the app's container hands out, with
 * each test in a home folder of its own and so with a database of its own. The constructor starts
 * Xamarin.Forms and builds App on one thread, and only then resolves both services from FreshIOC.
 * Each test drives the manager to create, fill, submit, cancel or summarise import sets, and
 * checks the result through the repository and the files on disk. The registration test alone
 * talks to a server, through a manager it builds itself after pointing AppState at that server.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using FreshMvvm;
using Xamarin.Forms;
using Xunit;
using ZenraTro.Models;
using ZenraTro.Services;

namespace ZenraTro.Tests
{
    /// <summary>
    /// The import manager over the local database, as App.SetupIOC joins them after Forms.Init,
    /// without the screen.
    /// </summary>
    public class ImportManagerTests
    {
        /// <summary>
        /// xUnit creates a new instance of the class for each test, so every test gets a new folder
        /// and, with it, its own Documents folder and database.
        /// </summary>
        readonly string _home = BuiltProgram.NewFolder();
        readonly IMobileImportManager _manager;
        readonly ILocalRepository _repository;

        /// <summary>
        /// InitForms returns only after its thread has run Forms.Init and then constructed App, so
        /// the container already holds App's registrations when the two Resolve calls run.
        /// </summary>
        public ImportManagerTests()
        {
            InProcessPhone.InitForms(_home, () => new App());
            _manager = FreshIOC.Container.Resolve<IMobileImportManager>();
            _repository = FreshIOC.Container.Resolve<ILocalRepository>();
        }

        [Fact]
        public async Task CreatedImportSetIsStoredAsNewUnderTheRegistration()
        {
            var set = await _manager.CreateImportSet("23-4512", "burglary");

            // The set is looked up under registration id 1, where the app's manager is expected to
            // file it; Assert.Single also proves that only one row was stored.
            var stored = Assert.Single(await _repository.GetImportSetsByRegistrationIdAsync(1));
            Assert.Equal((set.LocalImportSetId, "23-4512", "burglary", "NEW"), (stored.LocalImportSetId, stored.CaseId, stored.Description, stored.Status));
            // Storing the first set also creates the database file in HOME/Documents, the folder
            // that InitForms made.
            Assert.True(File.Exists(Path.Combine(_home, "Documents", AppConstants.LocalDatabaseFileName)));
        }

        [Fact]
        public async Task AddedPhotoIsStoredInItsSetWithAThumbnail()
        {
            var set = await _manager.CreateImportSet("23-4512", "");
            var photo = Media.Photo(_home);

            var file = await _manager.AddImportFileAsync(set, photo, "IMAGE", "JPEG", "front door");

            var stored = Assert.Single(await _repository.GetImportFilesByLocalImportSetId(set.LocalImportSetId));
            Assert.Equal((file.LocalImportFileId, photo, "front door"), (stored.LocalImportFileId, stored.LocalFilePath, stored.Description));
            // Adding the file raises the stored set's FileCount from 0 to 1.
            Assert.Equal(1, (await _repository.GetImportSetsByRegistrationIdAsync(1)).Single().FileCount);
            Assert.True(File.Exists(stored.LocalThumbnailFilePath));
            // The same file is also found through the set's GUID, and not only through its local
            // id.
            Assert.Equal(file.LocalImportFileId, Assert.Single(await _repository.GetImportFilesByImportSetGUID(set.ImportSetGUID)).LocalImportFileId);
        }

        [Fact]
        public async Task RegisterGivesTheCreatedRegistrationAndNoneWhenTheServerRefuses()
        {
            using (var server = new Server())
            {
                AppState.Current.BaseUrl = server.ApiUrl;
                // This manager is built by type name, with the repository as its one constructor
                // argument, after BaseUrl points at the server, so its Register calls reach that
                // server.
                var manager = (IMobileImportManager)Activator.CreateInstance(typeof(App).Assembly.GetType("ZenraTro.Services.MobileImportManager"), _repository);

                Assert.Equal("bob", (await manager.Register(new NewRegistrationDto { DeviceId = 1, UserName = "bob", UserPassword = "secret" })).ProfileHeader);
                // Without a UserName the server refuses, and Register returns null rather than
                // throwing.
                Assert.Null(await manager.Register(new NewRegistrationDto { DeviceId = 1, UserPassword = "secret" }));
            }
        }

        [Fact]
        public async Task SubmittedSetIsPendingWithItsFilesSubmitted()
        {
            var set = await _manager.CreateImportSet("23-4512", "");
            await _manager.AddImportFileAsync(set, Media.Photo(_home, "a.png"), "IMAGE", "JPEG");
            // The audio file passes its 500 ms length as the duration argument; both files count
            // towards the FileCount checked below.
            await _manager.AddImportFileAsync(set, Media.Wav(_home, 500), "AUDIO", "", "", TimeSpan.FromMilliseconds(500));

            Assert.True(await _manager.SubmitImportSet(set));

            var stored = (await _repository.GetImportSetsByRegistrationIdAsync(1)).Single();
            Assert.Equal(("PENDING", 2), (stored.Status, stored.FileCount));
            Assert.All(await _repository.GetImportFilesByLocalImportSetId(set.LocalImportSetId), f => Assert.Equal("SUBMITTED", f.Status));
        }

        [Fact]
        public async Task CancelledSetLosesItsRowsAndFiles()
        {
            var set = await _manager.CreateImportSet("23-4512", "");
            var file = await _manager.AddImportFileAsync(set, Media.Photo(_home), "IMAGE", "JPEG");

            Assert.True(await _manager.CancelImportSet(set));

            Assert.Empty(await _repository.GetImportSetsByRegistrationIdAsync(1));
            Assert.Empty(await _repository.GetImportFilesByLocalImportSetId(set.LocalImportSetId));
            Assert.False(File.Exists(file.LocalFilePath));
            Assert.False(File.Exists(file.LocalThumbnailFilePath));
        }

        [Fact]
        public async Task StatusSummaryCountsTheRegistrationsSetsByStatus()
        {
            await _manager.CreateImportSet("23-1", "");
            // Registration 1 ends with one NEW set, one PENDING set (submitted) and one COMPLETED
            // set (saved directly with that status). The fourth set belongs to registration 2 and
            // must not be counted, so AllCount is 3, not 4.
            await _manager.SubmitImportSet(await _manager.CreateImportSet("23-2", ""));
            var completed = await _manager.CreateImportSet("23-3", "");
            completed.Status = "COMPLETED";
            await _repository.SaveImportSetAsync(completed);
            await _repository.SaveImportSetAsync(new ImportSetModel { RegistrationId = 2, Status = "NEW" });

            var summary = await _manager.GetImportSetStatusSummary();

            Assert.Equal((3, 1, 1, 1), (summary.AllCount, summary.CreatedCount, summary.PendingCount, summary.CompletedCount));
        }

        [Fact]
        public async Task RemovingAFileUpdatesTheSetAndAFileNotStoredIsNotRemoved()
        {
            var set = await _manager.CreateImportSet("23-4512", "");
            var kept = await _manager.AddImportFileAsync(set, Media.Photo(_home, "a.png"), "IMAGE", "JPEG");
            var removed = await _manager.AddImportFileAsync(set, Media.Wav(_home, 500), "AUDIO", "");

            Assert.True(await _manager.RemoveImportFileAsync(set, removed));
            // The second call finds the file no longer stored and returns false, changing nothing.
            Assert.False(await _manager.RemoveImportFileAsync(set, removed));

            // The set object passed in is updated in place: two files minus one leaves FileCount
            // 1.
            Assert.Equal(1, set.FileCount);
            Assert.False(File.Exists(removed.LocalFilePath));
            Assert.Equal(kept.LocalImportFileId, Assert.Single(await _repository.GetImportFilesByLocalImportSetId(set.LocalImportSetId)).LocalImportFileId);
        }
    }
}
