// Stand-in for the Xam.Plugin.Media package (not served by NuGet). The camera and the gallery
// ask on the shown page for an image file (an empty answer cancels); the camera stores a copy
// under the options' Directory, as the camera app would.
using System;
using System.IO;
using System.Threading.Tasks;
using Plugin.Media.Abstractions;
using Xamarin.Forms;

namespace Plugin.Media.Abstractions
{
    public enum CameraDevice { Rear, Front }

    public class PickMediaOptions
    {
        public bool RotateImage { get; set; }
        public bool SaveMetaData { get; set; }
    }

    public class StoreCameraMediaOptions
    {
        public string Directory { get; set; }
        public CameraDevice DefaultCamera { get; set; }
        public bool RotateImage { get; set; }
        public bool SaveToAlbum { get; set; }
        public bool SaveMetaData { get; set; }
    }

    public class MediaFile : IDisposable
    {
        public MediaFile(string path) => Path = path;

        public string Path { get; }

        public void Dispose()
        {
        }
    }
}

namespace Plugin.Media
{
    public static class CrossMedia
    {
        public static Media Current { get; } = new Media();
    }

    public class Media
    {
        /// <summary>
        /// Fixed at true here, as are the two flags below. The Xam.Plugin.Media plugin instead
        /// reports whether the device has a camera and whether it supports taking and picking
        /// photos.
        /// </summary>
        public bool IsCameraAvailable => true;
        public bool IsTakePhotoSupported => true;
        public bool IsPickPhotoSupported => true;

        /// <summary>
        /// Only options.Directory is used here. The plugin also applies RotateImage, SaveToAlbum
        /// and SaveMetaData.
        /// </summary>
        public async Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options)
        {
            var source = await AskForImage("Camera");
            if (source == null)
                return null;
            var directory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "Pictures", options.Directory ?? string.Empty);
            Directory.CreateDirectory(directory);
            var name = $"IMG_{DateTime.Now:yyyyMMdd_HHmmss}";
            var path = Path.Combine(directory, name + Path.GetExtension(source));
            for (int n = 1; File.Exists(path); n++)
                path = Path.Combine(directory, $"{name}_{n}{Path.GetExtension(source)}");
            File.Copy(source, path);
            return new MediaFile(path);
        }

        public async Task<MediaFile> PickPhotoAsync(PickMediaOptions options = null)
        {
            var source = await AskForImage("Gallery");
            return source == null ? null : new MediaFile(source);
        }

        static async Task<string> AskForImage(string title)
        {
            var answer = await Device.InvokeOnMainThreadAsync(() => Acr.UserDialogs.FormsUserDialogs.ShownPage.DisplayPromptAsync(title, "Image file", "OK", "Cancel", "path"));
            return string.IsNullOrWhiteSpace(answer) || !File.Exists(answer.Trim()) ? null : Path.GetFullPath(answer.Trim());
        }
    }
}
