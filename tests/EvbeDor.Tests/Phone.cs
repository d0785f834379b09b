/*
 * Simulates the phone side for tests. Each Phone points Context.DataRoot at a new temp folder,
 * creates the application and runs its OnCreate as Android would, then registers itself as the NFC
 * listener. Tapping a simulated sensor hands the app an NDEF-discovered intent carrying the
 * sensor's tag. Each listener callback becomes a short event string queued in Events, on which
 * tests wait. Test parallelization is off because the data root is static and shared by every
 * Phone.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using Android.App;
using Android.Content;
using Android.Nfc;
using Android.OS;
using Android.Runtime;
using ObsaTix;
using Stubs;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace EvbeDor.Tests
{
    // A phone with the reader library: the application created as Android does, on a data folder of its own.
    public class Phone : IEvbeDorNfc
    {
        public readonly EvbeDorApplication App;
        public readonly BlockingCollection<string> Events = new BlockingCollection<string>();
        /// <summary>
        /// Runs before the event is queued, so a test can act at an exact step, such as removing
        /// the sensor at a given progress.
        /// </summary>
        public Action<string> OnEvent;
        /// <summary>
        /// Set by the connected callback just before "connected" is queued, so Read can return them
        /// once WaitFor sees that event.
        /// </summary>
        public EvbeDorTag Tag;
        public ConnectionInfo Info;

        public Phone()
        {
            // A new Guid gives every Phone an empty folder, so sessions stored by an earlier test
            // are never found.
            Context.DataRoot = Path.Combine(Path.GetTempPath(), "evbedor-tests", Guid.NewGuid().ToString("N"));
            App = new EvbeDorApplication(IntPtr.Zero, JniHandleOwnership.DoNotTransfer);
            Instrumentation.CallApplicationOnCreate(App);
            App.AddEvbeDorNfcListener(this);
        }

        public static SimulatedLogger Sensor(string name) => SimulatedLogger.Load(Path.Combine(AppContext.BaseDirectory, "sensors", name + ".json"));

        /// <summary>
        /// Writes into the folder Context.DataRoot names at the time, overwriting any sensor.json
        /// already there.
        /// </summary>
        public static SimulatedLogger SensorFromJson(string json)
        {
            var path = Path.Combine(Directory.CreateDirectory(Context.DataRoot).FullName, "sensor.json");
            File.WriteAllText(path, json);
            return SimulatedLogger.Load(path);
        }

        public void Tap(SimulatedLogger sensor) =>
            App.OnNewNfcIntent(new Intent(NfcAdapter.ActionNdefDiscovered).PutExtra(NfcAdapter.ExtraTag, sensor.Tag));

        // the next event of the given kind, skipping others; fails after 10 s
        public string WaitFor(string kind)
        {
            while (Events.TryTake(out var e, TimeSpan.FromSeconds(10)))
            {
                if (e.StartsWith(kind))
                    return e;
            }
            throw new TimeoutException("no " + kind);
        }

        public EvbeDorTag Read(SimulatedLogger sensor)
        {
            Tap(sensor);
            WaitFor("connected");
            return Tag;
        }

        private void Add(string e)
        {
            OnEvent?.Invoke(e);
            Events.Add(e);
        }

        public void OnEvbeDorTagNotRecognized(Tag nfcTag) => Add("notrecognized");
        public void OnEvbeDorTagConnected(EvbeDorTag tag, ConnectionInfo info) { Tag = tag; Info = info; Add("connected"); }
        public void OnEvbeDorTagDisconnected(DisconnectStatus status) => Add("disconnected " + status);
        /// <summary>
        /// Counts appear as stored/total, which lets a test react to a given progress such as
        /// "update 42".
        /// </summary>
        public void OnEvbeDorStartReadingMeasurements(string id, int countStored, int countTotal) => Add($"start {countStored}/{countTotal}");
        public void OnEvbeDorUpdateReadingMeasurements(string id, int countStored, int countTotal, float progress) => Add($"update {countStored}/{countTotal}");
        public void OnEvbeDorStartLoggingResult(bool success, int interval, float minimum, float maximum) => Add("logging " + success);
        public Handler GetUiHandler() => null;
    }
}
