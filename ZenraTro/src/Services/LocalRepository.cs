/*
 * Wraps one SQLiteAsyncConnection over the database file. The constructor starts initialization at
 * once and keeps its task, and every data method gets the connection through Connection(), which
 * awaits that task first, so no query runs before the tables exist. Devices and registrations are
 * saved by deleting any row with the same id and then inserting; import sets and files are
 * inserted when their local id is 0 and updated otherwise. Reads filter by registration, by local
 * set id or by set GUID, and the count methods can also narrow by status.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using SQLite;
using ZenraTro.Models;

namespace ZenraTro.Services
{
    /// <summary>
    /// The local SQLite database of import sets, their files, the device and the registrations.
    /// Every call waits for Initialization, which creates the tables (after dropping them when
    /// clearData is true).
    /// </summary>
    public class LocalRepository : ILocalRepository
    {
        readonly SQLiteAsyncConnection _connection;

        /// <summary>
        /// Initialization starts here without being awaited; callers can await Initialization or
        /// simply call the data methods.
        /// </summary>
        public LocalRepository(string dbFilePath, bool clearData)
        {
            _connection = new SQLiteAsyncConnection(dbFilePath);
            Initialization = InitializeAsync(clearData);
        }

        public Task Initialization { get; }

        async Task InitializeAsync(bool clearData)
        {
            // With clearData, all four tables are dropped so the create step below rebuilds them
            // empty.
            if (clearData)
            {
                await _connection.DropTableAsync<ImportSetModel>().ConfigureAwait(false);
                await _connection.DropTableAsync<ImportFileModel>().ConfigureAwait(false);
                await _connection.DropTableAsync<DeviceResource>().ConfigureAwait(false);
                await _connection.DropTableAsync<RegistrationResource>().ConfigureAwait(false);
            }

            // sqlite-net keeps tables that already exist along with their rows, so without
            // clearData the data persists between runs.
            await _connection.CreateTablesAsync<ImportSetModel, ImportFileModel, DeviceResource, RegistrationResource>().ConfigureAwait(false);
        }

        /// <summary>
        /// A completed task can be awaited any number of times, and if initialization failed, its
        /// exception is rethrown to each caller here.
        /// </summary>
        async Task<SQLiteAsyncConnection> Connection()
        {
            await Initialization.ConfigureAwait(false);
            return _connection;
        }

        public async Task<DeviceResource> GetDeviceAsync(int DeviceId)
        {
            // FirstOrDefaultAsync yields null when no device row has that id.
            return await (await Connection()).Table<DeviceResource>().Where(d => d.DeviceId == DeviceId).FirstOrDefaultAsync().ConfigureAwait(false);
        }

        public async Task<int> SaveDeviceAsync(DeviceResource deviceInfo)
        {
            var connection = await Connection();
            // Removing any row with the same DeviceId before inserting keeps at most one row per
            // device.
            await connection.Table<DeviceResource>().DeleteAsync(d => d.DeviceId == deviceInfo.DeviceId).ConfigureAwait(false);
            // Returns the number of rows inserted, not the new row's id.
            return await connection.InsertAsync(deviceInfo).ConfigureAwait(false);
        }

        public async Task<RegistrationResource> GetRegistrationAsync(int RegistrationId)
        {
            return await (await Connection()).Table<RegistrationResource>().Where(r => r.RegistrationId == RegistrationId).FirstOrDefaultAsync().ConfigureAwait(false);
        }

        public async Task<RegistrationResource> GetLastRegistrationAsync()
        {
            // Saving always deletes and re-inserts, so the highest rowid is the registration saved
            // most recently, even if it is an older registration saved again.
            var rows = await (await Connection()).QueryAsync<RegistrationResource>("SELECT * FROM RegistrationResource ORDER BY rowid DESC LIMIT 1").ConfigureAwait(false);
            // Null when the table is empty.
            return rows.Count > 0 ? rows[0] : null;
        }

        public async Task<int> SaveRegistrationAsync(RegistrationResource registrationInfo)
        {
            var connection = await Connection();
            await connection.Table<RegistrationResource>().DeleteAsync(r => r.RegistrationId == registrationInfo.RegistrationId).ConfigureAwait(false);
            return await connection.InsertAsync(registrationInfo).ConfigureAwait(false);
        }

        public async Task<List<ImportSetModel>> GetImportSetsByRegistrationIdAsync(int registrationId)
        {
            return await (await Connection()).Table<ImportSetModel>().Where(s => s.RegistrationId == registrationId).ToListAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// An empty status counts the sets of every status.
        /// </summary>
        public async Task<int> GetImportSetCountByStatusAsync(int registrationId, string status)
        {
            // For example, status "Pending" counts only pending sets for the registration, while
            // "" or null counts all of them.
            var query = (await Connection()).Table<ImportSetModel>().Where(s => s.RegistrationId == registrationId);
            if (!string.IsNullOrEmpty(status))
                query = query.Where(s => s.Status == status);
            return await query.CountAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// Inserts a set that has no id yet, else updates it; returns the rows written.
        /// </summary>
        public async Task<int> SaveImportSetAsync(ImportSetModel importSetModel)
        {
            var connection = await Connection();
            // A LocalImportSetId of 0 marks a set that has never been saved.
            return importSetModel.LocalImportSetId == 0
                ? await connection.InsertAsync(importSetModel).ConfigureAwait(false)
                : await connection.UpdateAsync(importSetModel).ConfigureAwait(false);
        }

        public async Task<int> DeleteImportSetAsync(ImportSetModel importSetModel)
        {
            // sqlite-net deletes by primary key; the set's files are not removed by this call.
            return await (await Connection()).DeleteAsync(importSetModel).ConfigureAwait(false);
        }

        public async Task<int> SaveImportFileAsync(ImportFileModel importFileModel)
        {
            var connection = await Connection();
            // Same rule as for sets: a LocalImportFileId of 0 means insert, anything else means
            // update.
            return importFileModel.LocalImportFileId == 0
                ? await connection.InsertAsync(importFileModel).ConfigureAwait(false)
                : await connection.UpdateAsync(importFileModel).ConfigureAwait(false);
        }

        public async Task<int> DeleteImportFileAsync(ImportFileModel importFileModel)
        {
            return await (await Connection()).DeleteAsync(importFileModel).ConfigureAwait(false);
        }

        public async Task<List<ImportFileModel>> GetImportFilesByImportSetGUID(Guid importSetGUID)
        {
            // Files can be found by the set's GUID or by its local id; the two lookups query
            // different columns.
            return await (await Connection()).Table<ImportFileModel>().Where(f => f.ImportSetGUID == importSetGUID).ToListAsync().ConfigureAwait(false);
        }

        public async Task<List<ImportFileModel>> GetImportFilesByLocalImportSetId(int localImportSetId)
        {
            return await (await Connection()).Table<ImportFileModel>().Where(f => f.LocalImportSetId == localImportSetId).ToListAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// An empty status counts the files of every status.
        /// </summary>
        public async Task<int> GetImportFileCountByStatusAsync(int localImportSetId, string status)
        {
            // As with sets, an empty status counts every file of the set.
            var query = (await Connection()).Table<ImportFileModel>().Where(f => f.LocalImportSetId == localImportSetId);
            if (!string.IsNullOrEmpty(status))
                query = query.Where(f => f.Status == status);
            return await query.CountAsync().ConfigureAwait(false);
        }
    }
}
