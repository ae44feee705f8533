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
        public WakeLock NewWakeLock(WakeLockFlags levelAndFlags, string tag) => new WakeLock();

        public class WakeLock
        {
            public void Acquire() { }
        }
    }
}
