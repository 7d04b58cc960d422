/*
 * Plain transfer shapes for import sets, import files, local sets and upload status. Each pairs an
 * integer id or a string key with a GUID. UploadStatusResource also adds a file count and a status
 * text.
 */
using System;

namespace ZenraTro.Models
{
    public class MobileImportSet
    {
        public int LocalImportSetID { get; set; }
        public int RegistrationId { get; set; }
        public Guid ImportSetGUID { get; set; }
        public string ImportSetKey { get; set; }
    }

    public class MobileImportFile
    {
        public Guid ImportFileGUID { get; set; }
        public string ImportFileId { get; set; }
        public string ImportFileKey { get; set; }
    }

    public class LocalImportSet
    {
        public int LocalImportSetId { get; set; }
        public Guid LocalImportSetGUID { get; set; }
    }

    public class UploadStatusResource
    {
        public int UploadId { get; set; }
        public Guid UploadGUID { get; set; }
        public int FileCount { get; set; }
        public string Status { get; set; }
    }

    public class ImportSetEntity
    {

    }

    public class ImportFileEntity
    {
    }
}
