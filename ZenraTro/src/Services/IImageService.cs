/*
 * Resizes sourceFile into targetFile within the given width and height bounds, and returns a bool
 * result.
 */
namespace ZenraTro.Services
{
    public interface IImageService
    {
        bool ResizeImage(string sourceFile, string targetFile,int maxWidth,int maxHeight);
    }
}
