// Stand-in for Android.Nfc and Android.Nfc.Tech.Ndef of Mono.Android. A Tag is backed by a simulated logger
// (Stubs.SimulatedLogger); NDEF I/O on a tag that was taken away fails as on Android, with an IOException.
using System.Linq;
using Android.App;
using Android.Content;
using Stubs;

namespace Android.Nfc
{
    public sealed class NfcAdapter : Java.Lang.Object
    {
        public const string ActionNdefDiscovered = "android.nfc.action.NDEF_DISCOVERED";
        public const string ExtraTag = "android.nfc.extra.TAG";

        private static readonly NfcAdapter Default = new NfcAdapter();

        // host: the activity that has foreground dispatch, and the intent it asked for
        public Activity ForegroundActivity { get; private set; }
        public PendingIntent ForegroundIntent { get; private set; }

        /// <summary>
        /// This stub always returns one adapter; Android returns null on a device without NFC.
        /// </summary>
        public static NfcAdapter GetDefaultAdapter(Context context) => Default;

        /// <summary>
        /// Filters and tech lists are ignored here, so any tag goes to this activity; Android
        /// dispatches only the tags they match.
        /// </summary>
        public void EnableForegroundDispatch(Activity activity, PendingIntent intent, object[] filters, string[][] techLists)
        {
            ForegroundActivity = activity;
            ForegroundIntent = intent;
        }

        public void DisableForegroundDispatch(Activity activity)
        {
            if (ForegroundActivity == activity)
                ForegroundActivity = null;
        }
    }

    public sealed class Tag : Java.Lang.Object
    {
        private readonly byte[] _id;
        private readonly string[] _techList;
        internal readonly SimulatedLogger Device;

        internal Tag(byte[] id, string[] techList, SimulatedLogger device)
        {
            _id = id;
            _techList = techList;
            Device = device;
        }

        public byte[] GetId() => _id;

        public string[] GetTechList() => _techList;
    }

    // what Ndef throws on a malformed NDEF message
    public class FormatException : System.Exception
    {
        public FormatException(string message) : base(message) { }
    }

    public sealed class NdefRecord : Java.Lang.Object
    {
        private readonly string _mimeType;
        private readonly byte[] _payload;

        private NdefRecord(string mimeType, byte[] payload)
        {
            _mimeType = mimeType;
            _payload = payload;
        }

        public static NdefRecord CreateMime(string mimeType, byte[] mimeData) => new NdefRecord(mimeType, mimeData);

        public byte[] GetPayload() => _payload;

        public string ToMimeType() => _mimeType;
    }

    public sealed class NdefMessage : Java.Lang.Object
    {
        private readonly NdefRecord[] _records;

        public NdefMessage(NdefRecord[] records) { _records = records; }

        public NdefRecord[] GetRecords() => _records;
    }
}

namespace Android.Nfc.Tech
{
    public sealed class Ndef : Java.Lang.Object
    {
        private readonly Tag _tag;
        private byte[] _response;

        private Ndef(Tag tag) { _tag = tag; }

        public static Ndef Get(Tag tag) => tag.GetTechList().Contains("android.nfc.tech.Ndef") ? new Ndef(tag) : null;

        public bool IsConnected { get; private set; }

        /// <summary>
        /// This stub builds the message fresh with the device's MIME type and an empty payload, and
        /// it is never null. Android returns the message read at discovery, which can be null.
        /// </summary>
        public NdefMessage CachedNdefMessage => Message(new byte[0]);

        public NdefMessage NdefMessage
        {
            get
            {
                CheckPresent();
                return Message(_response ?? new byte[0]);
            }
        }

        public void Connect()
        {
            CheckPresent();
            IsConnected = true;
        }

        public void Close() { IsConnected = false; }

        public void WriteNdefMessage(NdefMessage msg)
        {
            CheckPresent();
            _response = _tag.Device.Exchange(msg.GetRecords()[0].GetPayload());
        }

        private NdefMessage Message(byte[] payload) => new NdefMessage(new[] { NdefRecord.CreateMime(_tag.Device.Mime, payload) });

        private void CheckPresent()
        {
            if (!_tag.Device.Present)
                throw new Java.IO.IOException("Tag was lost.");
        }
    }
}
