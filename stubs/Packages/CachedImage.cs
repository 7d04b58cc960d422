// Stand-in for the Xamarin.FFImageLoading.Forms package (not served by NuGet): CachedImage is a
// Xamarin.Forms Image with the downsample settings the app sets.
using Xamarin.Forms;

namespace FFImageLoading.Forms
{
    public class CachedImage : Image
    {
        public double DownsampleHeight { get; set; }
        public double DownsampleWidth { get; set; }
        public bool DownsampleToViewSize { get; set; }
        public bool DownsampleUseDipUnits { get; set; }
    }
}
