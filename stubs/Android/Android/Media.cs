// Stand-in for Android.Media.AudioManager (Mono.Android): stream volumes in steps of 0..15, as on
// a TV, the music stream starting at Android's default of 11.
using System;
using System.Collections.Generic;

namespace Android.Media
{
    public enum Stream
    {
        Music = 3
    }

    [Flags]
    public enum VolumeNotificationFlags
    {
    }

    public class AudioManager
    {
        readonly Dictionary<Stream, int> volumes = new Dictionary<Stream, int> { [Stream.Music] = 11 };

        public int GetStreamMaxVolume(Stream streamType) => 15;

        public int GetStreamVolume(Stream streamType) => volumes.GetValueOrDefault(streamType);

        public void SetStreamVolume(Stream streamType, int index, VolumeNotificationFlags flags)
        {
            volumes[streamType] = Math.Clamp(index, 0, GetStreamMaxVolume(streamType));
        }
    }
}
