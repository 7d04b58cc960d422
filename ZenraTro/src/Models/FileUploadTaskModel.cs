using System;
using SQLite;

namespace ZenraTro.Models
{
    /// <summary>
    /// SQLite row for one file waiting to be uploaded; the lowest Priority goes first.
    /// </summary>
    public class FileUploadTaskModel
    {
        public enum FileUploadTaskStatus
        {
            Waiting,
        }

        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        public int Status { get; set; }

        public int Priority { get; set; }

        public DateTime DT_Created { get; set; }

        public DateTime DT_Updated { get; set; }
    }
}
