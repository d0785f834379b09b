/*
 * Acts as the application-wide hub for NFC tag communication. It keeps the single
 * CommunicationTask for the current tag, the NfcAdapter, shared preferences, the latest tag
 * snapshot and measurements, and a list of listeners. An incoming NDEF intent closes any previous
 * task before a new one replaces it. Each IEvbeDorNfc callback it implements first updates
 * NfcStatus and then passes the same arguments to every registered listener. A listener without a
 * UI Handler is called directly; otherwise the call is posted to that Handler. OnCreate must run
 * before other code relies on Current, Prefs or the storage layer, since it sets up all three.
 */
using System;
using System.Collections.Generic;

using Android.App;
using Android.Content;
using Android.Nfc;

using AndroidLogger;
using ObsaTix.Storage;
using Android.OS;

namespace ObsaTix
{
	[Application]
	public class EvbeDorApplication : Application, IEvbeDorNfc
    {
        /// <summary>
        /// Settings hook read through the static Settings property. EvbeDorTag.Factory uses
        /// ConvertTimestampsToLocal to decide whether to apply the local time offset, and a null
        /// Settings counts as converting.
        /// </summary>
        public interface IEvbeDorSettings
        {
            bool ConvertTimestampsToLocal();
            bool StoreMeasurements();
        }

        /// <summary>
        /// Set in OnCreate. EvbeDorTag.Factory.Create dereferences it, so it is null until the
        /// application has been created.
        /// </summary>
        public static EvbeDorApplication Current { get; private set; }

        /// <summary>
        /// Listeners in registration order. AddEvbeDorNfcListener keeps out nulls and duplicates,
        /// so each listener is notified once per event.
        /// </summary>
        private List<IEvbeDorNfc> _listTempNfcListeners = new List<IEvbeDorNfc>();
        
        /// <summary>
        /// Null until the first NDEF intent carrying a tag arrives, and StartLogging returns false
        /// while it is null.
        /// </summary>
        private CommunicationTask _communicationTask;
        public ISharedPreferences Prefs;
        
        public NfcStatus NfcStatus { get; private set; }
        public NfcAdapter NfcAdapter { get; private set; }
        /// <summary>
        /// Written by EvbeDorTag.Factory.Create: LastMeasurementsRaw gets the copied tag values and
        /// LastMeasurements gets the adjusted core values.
        /// </summary>
        public List<EvbeDorTag.Measurement> LastMeasurements { get; set; }
        public List<EvbeDorTag.Measurement> LastMeasurementsRaw { get; set; }
        public EvbeDorTag LastEvbeDorTag { get; private set; }
       
        public static IEvbeDorSettings Settings { get; set; }

        public EvbeDorApplication(IntPtr javaReference, global::Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
		{
		}
		
		public void NotifyAutoStart()
        {
            NfcStatus = NfcStatus.AutoStart;
        }

        /// <summary>
        /// Delegates to the current communication task; without one it returns false and nothing is
        /// contacted.
        /// </summary>
        public bool StartLogging(int interval, float minimum, float maximum)
        {
            return ( _communicationTask != null ) && _communicationTask.StartLogging(interval, minimum, maximum);
        }

        public void AddEvbeDorNfcListener(IEvbeDorNfc listener)
        {
            LogConf.LogNfc.D("AddEvbeDorNfcListener " + listener);
            if(listener != null)
            {
                // Adding the same listener twice is a no-op, so one listener never gets doubled
                // callbacks.
                if(_listTempNfcListeners.Contains(listener))
                {
                    return;
                }
                _listTempNfcListeners.Add(listener);
            }
        }

        public void RemoveEvbeDorNfcListener(IEvbeDorNfc listener)
        {
            LogConf.LogNfc.D("RemoveEvbeDorNfcListener " + listener);
            // Removing a listener that was never added, or null, leaves the list unchanged.
            _listTempNfcListeners.Remove(listener);
        }

        
        /// <summary>
        /// Handles only NDEF-discovered intents. The previous task is awaited until it closes
        /// before the field is pointed at a new one. An intent without a tag is reported to
        /// listeners as an unrecognized tag with a null argument. Being async void, it runs
        /// synchronously up to its first await, and callers cannot await it.
        /// </summary>
        public async void OnNewNfcIntent(Intent intent)
        {
            if (intent == null || !intent.Action.Equals(NfcAdapter.ActionNdefDiscovered))
            {
                return;
            }
            LogConf.LogNfc.D("ActionNdefDiscovered!");
            
            if (_communicationTask != null)
            {
                await _communicationTask.Close();
            }

            Tag tag = intent.GetParcelableExtra(NfcAdapter.ExtraTag) as Tag;

            if (tag == null)
            {
                OnEvbeDorTagNotRecognized(null);
                return;
            }

            _communicationTask = new CommunicationTask(tag);

        }

        /// <summary>
        /// Data.Finish closes the databases on a background task after a delay, so this returns
        /// without waiting for them.
        /// </summary>
        public override void OnTerminate()
        {
            ObsaTix.Storage.Data.Finish();
            base.OnTerminate();
            LogConf.LogApp.D("OnTerminate EvbeDorApplication " + GetHashCode());
        }

        /// <summary>
        /// Order matters here. Prefs and Current are set before Data.Init, and Data.Init must
        /// precede DumpStorage because the dump reads Data.MeasurementsSql.
        /// </summary>
        public override void OnCreate()
        {
            NfcAdapter = NfcAdapter.GetDefaultAdapter(this);
            LogConf.LogApp.D("OnCreate EvbeDorApplication " + GetHashCode());

            NfcStatus = NfcStatus.Disconnected;
            Prefs = GetSharedPreferences(Constants.SharedPreferencesName, FileCreationMode.Private); 
            Current = this;
            ObsaTix.Storage.Data.Init(Application.Context);
            ObsaTix.Storage.Data.DumpStorage();
            
            base.OnCreate();
        }

        private void TestStorage()
        {
            Data.SessionsSql.RemoveAll();
            Data.DumpStorage();
            Session session = Session.UpdateOrCreateNew("12345678", null, null);
            
            session.AddMeasurements(0, new byte[1]);
            session.GetMeasurements(); 
            
            session.AddMeasurements(100, new byte[] { 0, 1 });
            session.GetMeasurements(); 
            
            session.AddMeasurements(200, new byte[] { 0, 1, 2 });
            session.GetMeasurements();
            
            session.AddMeasurements(300, new byte[] { 0, 1, 2, 3 });
            session.GetMeasurements();

            byte[] bytes = new byte[255];
            for (int i = 0; i < bytes.Length;i++)
            {
                bytes[i] = (byte)i;
            }
            
            session.AddMeasurements(500, bytes);
            
            
            Data.DumpStorage();

            Data.SessionsSql.RemoveAll();
        }
        
        /// <summary>
        /// Like the other state callbacks below, it sets NfcStatus before notifying, so a listener
        /// called directly sees the new status. A posted call runs later on the Handler's thread,
        /// and by then the status may have moved on.
        /// </summary>
        public void OnEvbeDorTagNotRecognized(Tag nfcTag)
        {
            NfcStatus = NfcStatus.Disconnected;

            foreach (var listener in _listTempNfcListeners)
            {
                Handler handler = listener.GetUiHandler();
                if (handler == null)
                {
                    listener.OnEvbeDorTagNotRecognized(nfcTag);
                }
                else
                {
                    // The lambda captures this iteration's listener and the arguments, so the
                    // posted call delivers exactly this event to exactly this listener.
                    handler.Post(() => { listener.OnEvbeDorTagNotRecognized(nfcTag); });
                }
            }

            System.Text.StringBuilder builder = new System.Text.StringBuilder();
            if (nfcTag == null)
            {
                builder.Append("OnTagNotRecognized null");
            }
            else
            {
                // Logs the tag id as colon-separated hex followed by its technology list; for
                // example, id bytes 0x04, 0xA1 appear as 04:A1.
                builder.Append("OnTagNotRecognized id: ").Append(Util.BytesToHexString(nfcTag.GetId(), ':')).Append(" techs: ");
                foreach (var nfcTagTechnology in nfcTag.GetTechList())
                {
                    builder.Append(nfcTagTechnology).Append(" ");
                }

            }
            LogConf.LogTagListener.W(builder.ToString());
            
        }

        
        /// <summary>
        /// LastEvbeDorTag is stored before listeners run, so any listener called directly can read
        /// the new tag from the application.
        /// </summary>
        public void OnEvbeDorTagConnected(EvbeDorTag tag, ConnectionInfo info)
        {
            NfcStatus = NfcStatus.Connected;
            LastEvbeDorTag = tag;
            
            foreach (var listener in _listTempNfcListeners)
            {
                Handler handler = listener.GetUiHandler();
                if (handler == null)
                {
                    listener.OnEvbeDorTagConnected(tag, info);
                }
                else
                {
                    handler.Post(() => { listener.OnEvbeDorTagConnected(tag, info); });
                }
            }

            LogConf.LogTagListener.D(string.Format("Connected {0} Dropped: {1} TimeTotal: {2} {3} in {4} ({5})", tag.Id, info.DroppedPackages, info.TotalTimeMs,
                info.NewMeasurementsCount, info.ReadMeasurementsTimeMs, info.MsPerMeasurement));

        }

        public void OnEvbeDorTagDisconnected(DisconnectStatus status)
        {
            NfcStatus = NfcStatus.Disconnected;
            foreach (var listener in _listTempNfcListeners)
            {
                Handler handler = listener.GetUiHandler();
                if (handler == null)
                {
                    listener.OnEvbeDorTagDisconnected(status);
                }
                else
                {
                    handler.Post(() => { listener.OnEvbeDorTagDisconnected(status); });
                }
            }

            LogConf.LogTagListener.D(string.Format("Disconnected {0}" , status));

        }

        public void OnEvbeDorStartReadingMeasurements(string id, int countStored, int countTotal)
        {
            NfcStatus = NfcStatus.Reading;
            foreach (var listener in _listTempNfcListeners)
            {
                Handler handler = listener.GetUiHandler();
                if (handler == null)
                {
                    listener.OnEvbeDorStartReadingMeasurements(id, countStored, countTotal);
                }
                else
                {
                    handler.Post(() => { listener.OnEvbeDorStartReadingMeasurements(id, countStored, countTotal); });
                }
            }

            LogConf.LogTagListener.D(string.Format("StartReading for {0} {1}/{2})", id, countStored, countTotal));


        }

        /// <summary>
        /// Each progress update keeps the status at Reading and passes all four values, progress
        /// included, to the listeners.
        /// </summary>
        public void OnEvbeDorUpdateReadingMeasurements(string id, int countStored, int countTotal, float progress)
        {
            NfcStatus = NfcStatus.Reading;

            LogConf.LogSql.E(string.Format("App UpdateReadings: {0} received {1}/{2}!", id, countStored, countTotal));
            foreach (var listener in _listTempNfcListeners)
            {
                Handler handler = listener.GetUiHandler();
                if (handler == null)
                {
                    listener.OnEvbeDorUpdateReadingMeasurements(id, countStored, countTotal, progress);
                }
                else
                {
                    handler.Post(() => { listener.OnEvbeDorUpdateReadingMeasurements(id, countStored, countTotal, progress); });
                }
            }

            LogConf.LogTagListener.D(string.Format("UpdateReading for {0} {1}/{2} ({3})", id, countStored, countTotal, progress));


        }

        /// <summary>
        /// Unlike the other callbacks, this one leaves NfcStatus unchanged. It only relays the
        /// result of a StartLogging request together with the requested values.
        /// </summary>
        public void OnEvbeDorStartLoggingResult(bool success, int interval, float minimum, float maximum)
        {
            foreach (var listener in _listTempNfcListeners)
            {
                Handler handler = listener.GetUiHandler();
                if (handler == null)
                {
                    listener.OnEvbeDorStartLoggingResult(success, interval, minimum, maximum);
                }
                else
                {
                    handler.Post(() => { listener.OnEvbeDorStartLoggingResult(success, interval, minimum, maximum); });
                }
            }

           LogConf.LogTagListener.D(string.Format("StarLoggingResult = {0}", success));
        }

        /// <summary>
        /// Returning null puts the application in the same case its dispatch loops treat as "call
        /// directly on the current thread".
        /// </summary>
        public Handler GetUiHandler()
        {
            return null;
        }
    }
}
