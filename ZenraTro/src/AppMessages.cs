/*
 * Holds string keys whose values equal their field names; as non-readonly static fields, they can
 * be reassigned at run time.
 */
namespace ZenraTro
{
    public sealed class AppMessages
    {
        public AppMessages()
        {
        }

        public static string ImportSetCompleted = "ImportSetCompleted";
        
        public static string ImportSetSummaryUpdated = "ImportSetSummaryUpdated";
        
        public static string RegistrationCompleted = "RegistrationCompleted";
    }
}
