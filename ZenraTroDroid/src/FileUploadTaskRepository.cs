using ZenraTro.Models;
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace ZenraTro.Droid
{
    public class FileUploadTaskRepository
    {
        private SQLiteAsyncConnection _sqlconnection;

        public FileUploadTaskRepository(string dbFilePath)
        {
            // The constructor cannot await, so callers must await Initialization before using any
            // other member.
            Initialization = InitializeAsync(dbFilePath);
        }

        public Task Initialization { get; private set; }

        /// <summary>
        /// Initialize database & create table (based on SQLiteAsyncConnection passed into this class)
        /// </summary>
        private async Task InitializeAsync(string dbFilePath)
        {
            _sqlconnection = new SQLiteAsyncConnection(dbFilePath);

            // With clearData true, every start drops the table, so queued upload jobs never
            // survive a restart.
            bool clearData = true;
            if (clearData)
            {
                await _sqlconnection.DropTableAsync<FileUploadTaskModel>().ConfigureAwait(false);
            }

            await _sqlconnection.CreateTableAsync<FileUploadTaskModel>().ConfigureAwait(false);
        }

        /// <summary>
        /// Save a FileUploadTask to the database
        /// </summary>
        public Task<int> SaveAsync(FileUploadTaskModel fileUploadTask)
        {
            // Id 0 marks a record never inserted; any other Id is updated in place and keeps its
            // creation time.
            if (fileUploadTask.Id != 0)
            {
                fileUploadTask.DT_Updated = DateTime.Now;
                return _sqlconnection.UpdateAsync(fileUploadTask);
            }
            else
            {
                fileUploadTask.DT_Created = DateTime.Now;
                // A new record gets identical created and updated times.
                fileUploadTask.DT_Updated = fileUploadTask.DT_Created;
                return _sqlconnection.InsertAsync(fileUploadTask);
            }
        }

        /// <summary>
        /// Fetch the specified identifier async.
        /// </summary>
        /// <returns>The specified fileUploadTask.</returns>
        /// <param name="id">Identifier.</param>
        public Task<FileUploadTaskModel> GetByIdAsync(int id)
        {
            return _sqlconnection.Table<FileUploadTaskModel>().Where(x => x.Id == id).FirstOrDefaultAsync();
        }

        /// <summary>
        /// Optional search filter given as predicate Func<FileUploadTask, bool>
        /// Optional sorting given as key selector Func<FileUploadTask, TOrderKey>
        /// </summary>
        /// <returns>The find in database async.</returns>
        /// <param name="predicate">Predicate.</param>
        /// <param name="orderBy">Order by.</param>
        /// <typeparam name="TOrderKey">The 1st type parameter.</typeparam>
        public Task<List<FileUploadTaskModel>> FindAll<TOrderKey>(
            System.Linq.Expressions.Expression<Func<FileUploadTaskModel, bool>> predicate = null,
            System.Linq.Expressions.Expression<Func<FileUploadTaskModel, TOrderKey>> orderBy = null)
        {
            // Both filters are expression trees so they are translated into SQL rather than run in
            // memory.
            var query = _sqlconnection.Table<FileUploadTaskModel>();

            if (predicate != null)
                query = query.Where(predicate);

            if (orderBy != null)
                query = query.OrderBy(orderBy);

            return query.ToListAsync();
        }

        /// <summary>
        /// We rely on the Priority and the DT_Created properties.
        /// Of all tasks with 'Waiting' status, select the one with the highest Priority.
        /// If there is more than on, select the oldest pending task.
        /// </summary>
        public Task<FileUploadTaskModel> GetNextPending()
        {
            // Ascending order means the lowest Priority value is taken first; ties go to the
            // earliest DT_Created. Returns null when nothing is waiting.
            var sqlStatement = _sqlconnection.Table<FileUploadTaskModel>()
                .Where(t => t.Status == (int)FileUploadTaskModel.FileUploadTaskStatus.Waiting)
                .OrderBy(t => t.Priority)
                .ThenBy(t => t.DT_Created);

            return sqlStatement.FirstOrDefaultAsync();
        }
    }
}
