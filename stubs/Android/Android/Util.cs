// Stand-in for Android.Util.Log (Mono.Android): logcat's lines go to standard error.
using System;

namespace Android.Util
{
    public static class Log
    {
        public static void Info(string tag, string msg) => Console.Error.WriteLine($"I/{tag}: {msg}");
    }
}
