// Stand-in for Android.Util.Log: writes logcat-style lines ("time level/tag: message") to Writer (standard error unless the host sets it).
using System;
using System.IO;

namespace Android.Util
{
    public enum LogPriority
    {
        Verbose = 2, Debug = 3, Info = 4, Warn = 5, Error = 6, Assert = 7
    }

    public static class Log
    {
        public static TextWriter Writer { get; set; } = Console.Error;

        public static int WriteLine(LogPriority priority, string tag, string msg)
        {
            lock (typeof(Log))
                Writer.WriteLine($"{DateTime.Now:MM-dd HH:mm:ss.fff} {"??VDIWEA"[(int)priority]}/{tag}: {msg}");
            return msg.Length;
        }
    }
}
