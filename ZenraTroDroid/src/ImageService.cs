/*
 * Android implementation of IImageService, registered with the Forms dependency service. It
 * decodes the source with SkiaSharp, scales it down proportionally but never up, and encodes it
 * into the target file at quality 90 in the format its extension names.
 */
using System;
using System.IO;
using SkiaSharp;
using ZenraTro.Droid;
using ZenraTro.Services;

[assembly: Xamarin.Forms.Dependency(typeof(ImageService))]
namespace ZenraTro.Droid
{
    /// <summary>
    /// Writes a copy of an image that fits within the asked size, in the format the target's
    /// extension names; false when the source is no image.
    /// </summary>
    public class ImageService : IImageService
    {
        public bool ResizeImage(string sourceFile, string targetFile, int maxWidth, int maxHeight)
        {
            using (var source = SKBitmap.Decode(sourceFile))
            {
                if (source == null)
                    return false;

                // For example, a 4000×3000 source with a 1024×1024 limit gets min(0.256, 0.341) =
                // 0.256, giving 1024×768; a smaller source keeps a scale of 1.
                var scale = Math.Min(1.0, Math.Min((double)maxWidth / source.Width, (double)maxHeight / source.Height));
                // Max(1, …) keeps a very thin image from getting a side of zero.
                var size = new SKImageInfo(Math.Max(1, (int)(source.Width * scale)), Math.Max(1, (int)(source.Height * scale)));
                using (var resized = source.Resize(size, new SKSamplingOptions(SKFilterMode.Linear)))
                using (var image = SKImage.FromBitmap(resized))
                using (var data = image.Encode(Format(targetFile), 90))
                using (var target = File.Create(targetFile))
                {
                    data.SaveTo(target);
                }
                return true;
            }
        }

        static SKEncodedImageFormat Format(string file)
        {
            switch (Path.GetExtension(file).ToLowerInvariant())
            {
                case ".png": return SKEncodedImageFormat.Png;
                case ".webp": return SKEncodedImageFormat.Webp;
                // Any other extension, including none, is encoded as JPEG.
                default: return SKEncodedImageFormat.Jpeg;
            }
        }
    }
}
