/*
 * Opens the device's sound recorder app through the RecordSoundAction intent and returns its
 * result as a task. IsSupported and TakeAudioFile both ask the package manager whether any
 * activity resolves that intent. Only one request can be pending at a time, because the pending
 * TaskCompletionSource is kept in a single field on MainActivity under request code
 * AudioRecorderId.
 */
using System;
using Android.OS;
using Android.Media;
using Android.Provider;
using ZenraTro.Services;
using System.Threading.Tasks;
using Android.Content;
using Plugin.CurrentActivity;
using System.Collections.Generic;
using Android.Content.PM;

namespace ZenraTro.Droid
{
    class AudioRecorderApp : IAudioRecorderApp
    {
        public bool IsSupported => IsRecorderPresent(new Intent(MediaStore.Audio.Media.RecordSoundAction));

        private bool IsRecorderPresent(Intent intent)
        {
            var context = CrossCurrentActivity.Current.AppContext;
            IList<ResolveInfo> recorders = context.PackageManager.QueryIntentActivities(intent, PackageInfoFlags.MatchDefaultOnly);
            // A null list counts as zero, so the result is false.
            return (recorders?.Count ?? 0) > 0;
        }

        public Task<AudioRecorderFile> TakeAudioFile()
        {
            var intent = new Intent(MediaStore.Audio.Media.RecordSoundAction);

            if (CrossCurrentActivity.Current.Activity is MainActivity mainActivity && IsRecorderPresent(intent))
            {
                var audioRecorderTaskCompletionSource = new TaskCompletionSource<AudioRecorderFile>();
                // CompareExchange stores the new source only if the field is null, as one atomic
                // step. Otherwise a request is already pending, and this call returns a finished
                // task holding null.
                if (System.Threading.Interlocked.CompareExchange(ref mainActivity.AudioRecorderTaskCompletionSource, audioRecorderTaskCompletionSource, null) != null)
                {
                    // Another thread is already processing an intent.
                    return Task.FromResult(default(AudioRecorderFile));
                }

                mainActivity.StartActivityForResult(intent, MainActivity.AudioRecorderId);

                return audioRecorderTaskCompletionSource.Task;
            }

            // Also null when the current activity is not MainActivity or no recorder app is
            // installed.
            return Task.FromResult(default(AudioRecorderFile));
        }
    }
}
