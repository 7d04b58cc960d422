using System;
using System.Collections.Generic;
using System.IO;
using ZenraTro.Models;

namespace ZenraTro.PageModels
{
    /// <summary>
    /// An import set as a list row shows it, with the files already loaded for it.
    /// </summary>
    public class ImportSetViewModel
    {
        public ImportSetViewModel(ImportSetModel model)
        {
            Model = model;
        }

        public ImportSetModel Model { get; }

        public List<ImportFileViewModel> FileList { get; } = new List<ImportFileViewModel>();

        public string CaseId => Model.CaseId;
        public string Description => Model.Description;
        public string Status => Model.Status;
        public int FileCount => Model.FileCount;
        public DateTimeOffset DT_Created => Model.DT_Created;
        public int UploadedCount => Model.UploadedCount;
        public int ImportedCount => Model.ImportedCount;
        public bool HasProgress => Status == ImportSetStatusValues.Pending;
        public double UploadProgress => Model.FileCount > 0 ? (double)Model.UploadedCount / Model.FileCount : 0;
        public double ImportProgress => Model.FileCount > 0 ? (double)Model.ImportedCount / Model.FileCount : 0;
    }

    /// <summary>
    /// A photo or audio file of a set, selectable in the lists.
    /// </summary>
    public class ImportFileViewModel : ModelBase
    {
        public ImportFileViewModel(ImportFileModel model)
        {
            Model = model;
        }

        public ImportFileModel Model { get; }

        public string FileType => Model.FileTypeCode;
        public string FileName => Model.FileName;
        public string Description => Model.Description;
        public string Caption => Model.Description;
        public TimeSpan Duration => Model.Duration;
        public DateTimeOffset DT_Created => Model.DT_Created;

        /// <summary>
        /// The thumbnail when one was made, else the photo itself; empty for other file types.
        /// </summary>
        public string ImageUrl => FileType != "IMAGE" ? string.Empty
            : File.Exists(Model.LocalThumbnailFilePath) ? Model.LocalThumbnailFilePath : Model.LocalFilePath;
    }

    public class UploadFieldViewModel
    {
    }
}
