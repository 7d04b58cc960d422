/*
 * String constants that tag a file as image, audio or video.
 */
namespace ZenraTro.Controls
{
    public static class FileTypeValues
    {

        public const string ImageFile = "IMAGE";
        public const string AudioFile = "AUDIO";
        public const string VideoFile = "VIDEO";
    }
}
