/*
 * Counts of import sets in total and per status: created, pending and completed.
 */
namespace ZenraTro.Models
{
    public class ImportSetStatusSummary
    {
        public int AllCount { get; set; }
        public int CreatedCount { get; set; }
        public int PendingCount { get; set; }
        public int CompletedCount { get; set; }
    }
}
