/*
 * Holds the two SQL stores as static properties for the whole app. Init creates them from a
 * Context, Finish closes them, and DumpStorage writes every session and its measurements to the
 * verbose storage log. Init must run before DumpStorage or any use of the properties.
 */
using Android.Content;
using AndroidLogger;
using System;
using System.Text;
using System.Threading.Tasks;

namespace ObsaTix.Storage
{
    public class Data
    {
        public static SessionsSql SessionsSql { get; private set; }
        public static MeasurementsSql MeasurementsSql { get; private set; }

        private static Context _context;

        
        public static void Init(Context context)
        {
            _context = context;
            SessionsSql = new SessionsSql(_context);
            MeasurementsSql = new MeasurementsSql(_context);
        }

        public static void Finish()
        {
            // The current instances are captured first, so the delayed close targets them even if
            // Init replaces the properties in the meantime.
            var sessionsSql = SessionsSql;
            var measurementsSql = MeasurementsSql;
            Task.Factory.StartNew(() =>
            {
                // Closing happens two seconds later on a background task, while Finish returns at
                // once.
                System.Threading.Thread.Sleep(2000);
                sessionsSql.Close();
                measurementsSql.Close();
            });
        }

        public static void DumpStorage()
        {
            // Skipped entirely unless verbose storage logging is enabled, so the queries only run
            // when their output is kept.
            if (LogConf.LogStorage.IsEnabledV)
            {
                var allSessions = Session.GetAll();
                var allMeasurements = MeasurementsSql.GetAll();
                var sb = new StringBuilder(string.Format("DUMP STORAGE Sessions: {0} Measurements: {1}", allSessions.Count, allMeasurements.Count)).Append(Environment.NewLine);
                foreach (var session in allSessions)
                {
                    var measurements = session.GetMeasurements();
                    var readCount = measurements.Count;
                    sb.Append(string.Format("Session: {0} Start: {1} Tag: {2} Read count: {3} Conf count: {4}", session.SessionId, session.StartEpoch, session.TagId, readCount, session.GetConfigResponse.GetCount())).Append(Environment.NewLine);
                    sb.Append(string.Format("Sw: {0} hw: {1} min: {2} max: {3}", session.SwVersion.Version, session.HwVersion.Nr, session.GetConfigResponse.GetValidMinimum(), session.GetConfigResponse.GetValidMaximum())).Append(Environment.NewLine);
                    for (int i = 0; i < readCount; i++)
                    {
                        // Each line shows the index padded to four characters, the timestamp and
                        // the temperature with one decimal.
                        sb.Append(string.Format(" {0,4}: {1} = {2: 0.0}", i, measurements[i].Timestamp, measurements[i].Temp)).Append(Environment.NewLine);
                    }
                }

                LogConf.LogStorage.V(sb.ToString());
            }
        }
    }
}
