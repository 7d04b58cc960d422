/*
 * Plain data types for audio recording: event arguments carrying an int duration and position,
 * fixed at construction; a file record pairing a path with a TimeSpan duration; and an options
 * class with no members.
 */
using System;

namespace ZenraTro.Services  
{
    public class PlaybackPositionUpdatedEventArgs : EventArgs 
    {
        public PlaybackPositionUpdatedEventArgs (
            int duration, int position)
        {
            Duration = duration;

            Position = position;
        }

        public int Duration {
            
            get;
            private set;
        }

        public int Position {
            
            get;
            private set;
        }
        
    }

    public class AudioRecorderFile
    {
        public string FilePath
        {
            get;
            set;
        }

        public TimeSpan Duration
        {
            get;
            set;
        }
    }

    public class AudioRecorderOptions
    {
    }
}
