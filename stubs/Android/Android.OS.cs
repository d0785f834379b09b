// Stand-in for Android.OS and Android.Runtime of Mono.Android: Bundle, Parcel/IParcelable, and Handler posting to the
// main thread's queue (Looper.MainLooper), which the host drains.
using System;
using System.Collections.Concurrent;

namespace Android.OS
{
    public class Bundle : Java.Lang.Object
    {
    }

    public enum ParcelableWriteFlags
    {
        None = 0
    }

    public interface IParcelable
    {
        int DescribeContents();
        void WriteToParcel(Parcel dest, ParcelableWriteFlags flags);
    }

    public class Parcel : Java.Lang.Object
    {
        private byte[] _bytes;

        public void WriteByteArray(byte[] b) { _bytes = b; }

        public byte[] CreateByteArray() => _bytes;
    }

    public class Looper
    {
        public static Looper MainLooper { get; } = new Looper();

        private readonly ConcurrentQueue<Action> _queue = new ConcurrentQueue<Action>();

        internal void Enqueue(Action action) => _queue.Enqueue(action);

        // host: runs what was posted so far on the calling (main) thread; true when something ran
        public bool RunPending()
        {
            bool ran = false;
            while (_queue.TryDequeue(out var action))
            {
                action();
                ran = true;
            }
            return ran;
        }
    }

    public class Handler : Java.Lang.Object
    {
        private readonly Looper _looper;

        public Handler() : this(Looper.MainLooper) { }

        public Handler(Looper looper) { _looper = looper; }

        public bool Post(Action action)
        {
            _looper.Enqueue(action);
            return true;
        }
    }
}

namespace Android.Runtime
{
    public enum JniHandleOwnership
    {
        DoNotTransfer = 0, TransferLocalRef = 1, TransferGlobalRef = 2
    }

    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public class GeneratedEnumAttribute : Attribute
    {
    }
}
