/*
 * Each instance handles one tapped tag on a thread-pool task started by its constructor. Run
 * checks the tag's MIME type, then connects and calls Read under the _io lock. After that it polls
 * the tag every 500 ms while _connected holds. StartLogging sends its command from another task
 * under the same lock, so exchanges never interleave. Results go out only through
 * EvbeDorApplication.Current callbacks, and Close cancels the polling wait.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using Android.Nfc;
using Android.Nfc.Tech;
using ObsaTix.Protocol;
using ObsaTix.Storage;

namespace ObsaTix
{
    /// <summary>
    /// Talks to one tapped tag in the background: reads version, config and the new measurements into a session,
    /// reports the tag to EvbeDorApplication, then keeps the connection until the tag leaves or Close is called.
    /// </summary>
    public class CommunicationTask
    {
        private const string MimeTypeDomain = "/www.evbedor.ee";
        private const int PresenceCheckIntervalMs = 500;
        /// <summary>
        /// After four replies with a wrong offset, the next reply, right or wrong, ends the read in
        /// ReadingError.
        /// </summary>
        private const int MaxDroppedPackages = 3;

        /// <summary>
        /// Static: it is set by the last recognized tag and written as the MIME type of every
        /// command, so all instances share it.
        /// </summary>
        public static string LastMimeType { get; private set; }

        private readonly Tag _tag;
        /// <summary>
        /// Serializes tag I/O so that Read, the presence polls and StartLogging's exchange never
        /// overlap.
        /// </summary>
        private readonly object _io = new object();
        private readonly CancellationTokenSource _cancel = new CancellationTokenSource();
        private readonly Task _task;
        private Ndef _ndef;
        /// <summary>
        /// True only from a complete Read until loss, an error or close. It is volatile because
        /// other threads check it.
        /// </summary>
        private volatile bool _connected;

        public CommunicationTask(Tag tag)
        {
            _tag = tag;
            _task = Task.Run(Run);
        }

        private async Task Run()
        {
            _ndef = Ndef.Get(_tag);
            var mimeType = _ndef?.CachedNdefMessage?.GetRecords()[0].ToMimeType();
            if (mimeType == null || !mimeType.EndsWith(MimeTypeDomain))
            {
                EvbeDorApplication.Current.OnEvbeDorTagNotRecognized(_tag);
                return;
            }
            LastMimeType = mimeType;

            try
            {
                lock (_io)
                {
                    _ndef.Connect();
                    Read();
                }
                // If Read returned early, _connected is false, so the loop is skipped and the
                // finally closes the connection.
                while (_connected)
                {
                    await Task.Delay(PresenceCheckIntervalMs, _cancel.Token);
                    lock (_io)
                    {
                        // Checked again under the lock because StartLogging may have cleared it
                        // during the delay.
                        if (_connected)
                        {
                            // Reading the message only probes presence: a removed tag throws,
                            // which ends the loop through the catch below.
                            var unused = _ndef.NdefMessage;
                        }
                    }
                }
            }
            catch (OperationCanceledException)
            {
                LogConf.LogNfc.D("CommunicationTask closed");
            }
            catch (Exception e) when (e is Java.IO.IOException || e is Android.Nfc.FormatException)
            {
                LogConf.LogNfc.D("Tag lost: " + e.Message);
                // Tag loss after a complete read is a normal end (Ok); loss during Read is
                // reported as ReadingInterrupted.
                var status = _connected ? DisconnectStatus.Ok : DisconnectStatus.ReadingInterrupted;
                _connected = false;
                EvbeDorApplication.Current.OnEvbeDorTagDisconnected(status);
            }
            finally
            {
                _connected = false;
                _ndef.Close();
            }
        }

        /// Reads version, config and the measurements not stored yet, then reports the tag. Call with _io held.
        private void Read()
        {
            var watch = Stopwatch.StartNew();
            var versionData = Exchange(new GetVersionCommand());
            // The version reply is decoded before any version is known, so it uses UNKNOWN and
            // MRA2. Its major number then selects the software version.
            var version = Response.Decode(versionData, Message.SwVersion.UNKNOWN, Message.HwVersion.MRA2) as GetVersionResponse;
            var swVersion = version == null ? Message.SwVersion.UNKNOWN : Message.SwVersion.GetEnum(version.GetSwMajor());
            if (swVersion == Message.SwVersion.UNKNOWN)
            {
                EvbeDorApplication.Current.OnEvbeDorTagNotRecognized(_tag);
                return;
            }
            Message.hwVersion = Message.HwVersion.MRA2;
            Message.swVersion = swVersion;

            var confData = Exchange(new GetConfigCommand());
            var config = Response.Decode(confData) as GetConfigResponse;
            if (config == null)
            {
                ReadingError();
                return;
            }

            var id = Util.BytesToHexString(_tag.GetId(), (char)0);
            var session = Session.UpdateOrCreateNew(id, confData, versionData);
            session.UpdateConf(confData);
            // Stored measurements are not read again. With 100 stored and 250 on the tag, requests
            // start at offset 100 and run until the offset reaches 250.
            int stored = session.GetMeasurements().Count;
            int total = config.GetCount();
            int offset = stored;
            int dropped = 0;
            EvbeDorApplication.Current.OnEvbeDorStartReadingMeasurements(id, stored, total);

            var readWatch = Stopwatch.StartNew();
            // When all measurements are already stored the loop is skipped, so total - stored is
            // never 0 in the progress division.
            while (offset < total)
            {
                var data = Exchange(new GetMeasurementsCommand(offset));
                var measurements = Response.Decode(data) as GetMeasurementsResponse;
                // A missing or empty reply ends the read, so a zero count cannot repeat the same
                // request forever.
                if (measurements == null || measurements.GetCount() == 0 || dropped > MaxDroppedPackages)
                {
                    ReadingError();
                    return;
                }
                // A reply for another offset is counted as dropped, and the same offset is
                // requested again.
                if (measurements.GetOffset() != offset)
                {
                    dropped++;
                    continue;
                }
                session.AddMeasurements(offset, data);
                offset += measurements.GetCount();
                EvbeDorApplication.Current.OnEvbeDorUpdateReadingMeasurements(id, offset, total, (offset - stored) / (float)(total - stored));
            }

            _connected = true;
            EvbeDorApplication.Current.OnEvbeDorTagConnected(session.GetTag(),
                new ConnectionInfo(dropped, watch.ElapsedMilliseconds, offset - stored, readWatch.ElapsedMilliseconds));
        }

        public bool StartLogging(int interval, float minimum, float maximum)
        {
            // Returns false only when no read has completed. True means the work was queued, and
            // its outcome arrives through OnEvbeDorStartLoggingResult.
            if (!_connected)
            {
                return false;
            }

            Task.Run(() =>
            {
                lock (_io)
                {
                    try
                    {
                        var commandType = Message.Command[Message.hwVersion][Message.swVersion][Message.Id.SETCONFIG];
                        // Built by reflection from the interval, two zeros and the limits cut to
                        // int; for example, 25.7 becomes 25.
                        var command = (Command)Activator.CreateInstance(commandType, interval, 0, 0, (int)minimum, (int)maximum);
                        var response = Response.Decode(Exchange(command)) as SetConfigResponse;
                        EvbeDorApplication.Current.OnEvbeDorStartLoggingResult(response != null && response.GetErrorcode() == 0, interval, minimum, maximum);
                        Read();
                    }
                    catch (Exception e) when (e is Java.IO.IOException || e is Android.Nfc.FormatException)
                    {
                        LogConf.LogNfc.D("Tag lost while starting logging: " + e.Message);
                        _connected = false;
                        EvbeDorApplication.Current.OnEvbeDorStartLoggingResult(false, interval, minimum, maximum);
                        EvbeDorApplication.Current.OnEvbeDorTagDisconnected(DisconnectStatus.StartLoggingInterrupted);
                    }
                }
            });
            return true;
        }

        /// <summary>
        /// Only the wait between polls observes the token, so a Read or exchange in progress runs
        /// to its end.
        /// </summary>
        public Task Close()
        {
            _cancel.Cancel();
            return _task;
        }

        private byte[] Exchange(Command command)
        {
            LogConf.LogNfcRaw.VArr("Send " + command.GetId().Nr, command.Encode());
            // A command travels as the payload of one MIME record. The reply is the first record
            // of the NDEF message read right after.
            _ndef.WriteNdefMessage(new NdefMessage(new[] { NdefRecord.CreateMime(LastMimeType, command.Encode()) }));
            return _ndef.NdefMessage.GetRecords()[0].GetPayload();
        }

        private void ReadingError()
        {
            _connected = false;
            EvbeDorApplication.Current.OnEvbeDorTagDisconnected(DisconnectStatus.ReadingError);
        }
    }
}
