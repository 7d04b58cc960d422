/*
 * SQLite row for an import set, keyed locally by an auto-increment id and indexed by GUID and
 * registration id, with stored progress counts. AddFile creates a child ImportFileModel wired to
 * this set and counts it. Members marked Ignore, such as the per-type counts and IsDirty, are
 * never stored and live only in memory.
 */
using System;
using SQLite;

namespace ZenraTro.Models
{
    public class ImportSetModel
    {
        [PrimaryKey, AutoIncrement]
        public int LocalImportSetId { get; set; }

        [Indexed]
        public Guid ImportSetGUID { get; set; }

        [Indexed]
        public int RegistrationId { get; set; }

        public string CaseId { get; set; }
        public string Description { get; set; }


        public string Status { get; set; }

        // Total number of files associated with this set
        public int FileCount { get; set; }

        public int UploadedCount { get; set; }

        public int ImportedCount { get; set; }

        public DateTimeOffset DT_Created { get; set; }
        public DateTimeOffset DT_Updated { get; set; }

        /// <summary>
        /// Summed from the three unstored per-type counts, not from the stored FileCount, so it
        /// stays 0 until those counts are filled in.
        /// </summary>
        [Ignore]
        public int TotalFileCount
        {
            get
            {
                return AudioFileCount + ImageFileCount + VideoFileCount;
            }
        }

        [Ignore]
        public int AudioFileCount { get; set; }
        [Ignore]
        public int ImageFileCount { get; set; }
        [Ignore]
        public int VideoFileCount { get; set; }

        #region Change Tracking 

        [Ignore]
        public bool IsDirty { get; set; }

        /// <summary>
        /// LocalImportSetId is copied as it stands, so a set not yet inserted gives its file 0.
        /// Nothing here saves the file or the set; IsDirty only records the change.
        /// </summary>
        public ImportFileModel AddFile()
        {
            var file = new ImportFileModel();
            file.LocalImportSetId = LocalImportSetId;
            file.ImportSetGUID = ImportSetGUID;
            file.ImportFileGUID = Guid.NewGuid();
            FileCount += 1;
            IsDirty = true;
            return file;
        }

        public bool RemoveFile(ImportFileModel importFileModel)
        {
            return false;
        }

        #endregion
    }


    public class UploadFieldModel
    {
        public string Name { get; set; }
        public string Type { get; set; }
        public string Label { get; set; }
        public string Value { get; set; }
    }
}
