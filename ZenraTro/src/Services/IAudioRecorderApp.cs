/*
 * Reports whether audio recording is available and asynchronously yields a recorded
 * AudioRecorderFile.
 */
using System.Threading.Tasks;

namespace ZenraTro.Services
{
    public interface IAudioRecorderApp
    {
        bool IsSupported { get; }

        Task<AudioRecorderFile> TakeAudioFile();
    }
}
