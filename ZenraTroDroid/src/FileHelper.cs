/*
 * Maps file names to paths under the app's Personal folder. The assembly attribute registers it
 * with the Xamarin.Forms DependencyService. Local and database paths are the same; import paths go
 * into an ImportFiles subfolder, which this code does not create.
 */
using System;
using System.IO;
using ZenraTro.Services;
using ZenraTro.Droid;

[assembly: Xamarin.Forms.Dependency(typeof(FileHelper))]
namespace ZenraTro.Droid
{
    public class FileHelper : IFileHelper
    {
        public string GetLocalFilePath(string filename)
        {
            return GetLocalDatabaseFilePath(filename);
        }

        public string GetLocalDatabaseFilePath(string filename)
        {
            string path = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            return Path.Combine(path, filename);
        }

        public string GetLocalImportFilePath(string filename)
        {
            string path = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            // GetFullPath resolves segments such as ".." in the combined path.
            return Path.GetFullPath(Path.Combine(path, "ImportFiles", filename));
        }
    }
}
