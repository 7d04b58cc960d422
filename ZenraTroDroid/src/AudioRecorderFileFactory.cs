/*
 * Builds an AudioRecorderFile from a file on disk and reads its length with
 * MediaMetadataRetriever. A missing file gives null. A metadata or parse failure gives a zero
 * duration instead of an exception.
 */
using Android.Media;
using ZenraTro.Services;
using System;
using System.Diagnostics;
using System.IO;

namespace ZenraTro.Droid
{
    public class AudioRecorderFileFactory
    {
        public static AudioRecorderFile FromFilePath(string filePath)
        {
            if (!File.Exists(filePath))
                return null;

            var audioFile = new AudioRecorderFile()
            {
                FilePath = filePath,
                Duration = GetAudioDuration(filePath)
            };

            return audioFile;
        }

        static TimeSpan GetAudioDuration(string filePath)
        {
            if (!File.Exists(filePath))
                return TimeSpan.FromMilliseconds(0);

            MediaMetadataRetriever mmr = new MediaMetadataRetriever();
            try
            {
                mmr.SetDataSource(filePath);
                // Parsed as milliseconds, so "4250" becomes 4.25 seconds; null or unparsable text
                // throws and ends in the catch with zero.
                string durationStr = mmr.ExtractMetadata(MetadataKey.Duration);

                // Duration is in milliseconds.
                return TimeSpan.FromMilliseconds(double.Parse(durationStr));
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex.Message);
                return TimeSpan.FromMilliseconds(0);
            }
            finally
            {
                // Runs on both success and failure to free the retriever.
                mmr.Release();
            }
        }
    }
}
