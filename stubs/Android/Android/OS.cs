// Stand-in for Android.OS.Bundle and PowerManager with its wake locks (Mono.Android).
using System;

namespace Android.OS
{
    public class Bundle
    {
    }

    [Flags]
    public enum WakeLockFlags
    {
        ScreenDim = 6
    }

    public class PowerManager
    {
        /// <summary>How many acquisitions of wake locks are held now.</summary>
        public int Held { get; private set; }

        public WakeLock NewWakeLock(WakeLockFlags levelAndFlags, string tag) => new WakeLock(this, tag);

        public class WakeLock
        {
            readonly PowerManager manager;
            readonly string tag;
            int count;

            internal WakeLock(PowerManager manager, string tag)
            {
                this.manager = manager;
                this.tag = tag;
            }

            public void Acquire()
            {
                count++;
                manager.Held++;
            }

            /// <summary>As on Android, releasing a lock more often than it was acquired throws.</summary>
            public void Release()
            {
                if (count == 0)
                    throw new InvalidOperationException("WakeLock under-locked " + tag);
                count--;
                manager.Held--;
            }
        }
    }
}
