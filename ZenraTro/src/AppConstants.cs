/*
 * Holds the local database file name and the MockData switch that AppConfig checks.
 */
namespace ZenraTro
{
    public sealed class AppConstants
    {
        public AppConstants()
        {
        }

        public static string LocalDatabaseFileName = "CSMobileUpload.db3";

        public static string MockData = "DEMO";
    }
}
