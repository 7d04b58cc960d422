/*
 * SQLite row for one file in an import set, with its paths, file type and format codes, size,
 * hash, duration and status text. It is linked to its set both by the set's local integer id and
 * by the set's GUID.
 */
using System;
using ZenraTro.Core;
using SQLite;

namespace ZenraTro.Models
{
    public class ImportFileModel
    {
        /// <summary>
        /// AutoIncrement lets SQLite assign this id on insert, and ImportSetModel.AddFile leaves it
        /// at 0 until then.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int LocalImportFileId { get; set; }

        [Indexed]
        public int LocalImportSetId { get; set; }

        [Indexed]
        public Guid ImportFileGUID { get; set; }

        [Indexed]
        public Guid ImportSetGUID { get; set; }

        public DateTimeOffset DT_Created { get; set; }

        public DateTimeOffset DT_Updated { get; set; }

        public string Status { get; set; }

        public string Description { get; set; }


        public string LocalFilePath { get; set; }
        public string LocalThumbnailFilePath { get; set; }
        public string SourceFileName { get; set; }
        public string FileName { get; set; }

        public string FileTypeCode { get; set; }

        public string FileFormatCode { get; set; }

        public long FileSize { get; set; }

        public string FileHash { get; set; }
        public string FileHashMethod { get; set; }

        public TimeSpan Duration { get; set; }
    }
}
