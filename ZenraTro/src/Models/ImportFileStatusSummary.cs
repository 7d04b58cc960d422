/*
 * Counts of import files in total and per status: created, pending, uploaded and imported.
 */
namespace ZenraTro.Models
{
    public class ImportFileStatusSummary
    {
        public int AllCount { get; set; }
        public int CreatedCount { get; set; }
        public int PendingCount { get; set; }
        public int UploadedCount { get; set; }
        public int ImportedCount { get; set; }
    }
}
