/*
 * Represents one logging run of a tag, identified by the tag id and the id of its sessions row,
 * together with the decoded version and configuration responses it was recorded with. Static
 * members forward to Data.SessionsSql for session rows. Instance members use the session's id with
 * Data.MeasurementsSql to store and read measurement blobs. GetTag combines both into a single tag
 * object and splits out humidity data when the last read mime type calls for it. A separate group
 * of static helpers keeps JSON values in the AutoLogger shared preferences, keyed by a prefix plus
 * an id, for auto-start times and measurement lists.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Android.Content;
using Newtonsoft.Json;
using ObsaTix.Protocol;
using ValneLor;
using static Android.Content.Context;

namespace ObsaTix.Storage
{
    public class Session
    {
        public string TagId { get; private set; }
        public int SessionId { get; private set; }
        public GetVersionResponse GetVersionResponse { get; private set; }
        public GetConfigResponse GetConfigResponse { get; private set; }
        public Message.SwVersion SwVersion { get; private set; }
        public Message.HwVersion HwVersion { get; private set; }
        /// <summary>
        /// Start time taken from the configuration response. MeasurementsSql computes every
        /// measurement timestamp from it.
        /// </summary>
        public int StartEpoch { get; private set; }

        /// <summary>
        /// The hardware version is always MRA2 here; the software version comes from the major
        /// number of the version response.
        /// </summary>
        public Session(string tagId, int sessionId, GetConfigResponse getConfigResponse, GetVersionResponse getVersionResponse)
        {
            this.TagId = tagId;
            this.SessionId = sessionId;
            this.GetVersionResponse = getVersionResponse;
            this.GetConfigResponse = getConfigResponse;
            HwVersion = Message.HwVersion.MRA2;
            SwVersion = Message.SwVersion.GetEnum(GetVersionResponse.GetSwMajor());
            StartEpoch = GetConfigResponse.GetStartTime();
        }
        /// <summary>
        /// The version blob is decoded first, with an unknown software version, because the
        /// configuration blob can only be decoded once its software version is known.
        /// </summary>
        public Session(string tagId, int sessionId, byte[] confData, byte[] versionData)
        {
            this.TagId = tagId;
            this.SessionId = sessionId;
            this.GetVersionResponse = (GetVersionResponse)Response.Decode(versionData, Message.SwVersion.UNKNOWN, Message.HwVersion.MRA2);
            HwVersion = Message.HwVersion.MRA2;
            SwVersion = Message.SwVersion.GetEnum(GetVersionResponse.GetSwMajor());
            this.GetConfigResponse = (GetConfigResponse)Response.Decode(confData, SwVersion, HwVersion);
            StartEpoch = GetConfigResponse.GetStartTime();
        }

        /// <summary>
        /// Returns the existing session for this tag and start time, or a newly stored one, as
        /// decided by SessionsSql.GetOrCreate.
        /// </summary>
        internal static Session UpdateOrCreateNew(string tagId, byte[] confData, byte[] versionData)
        {
            var session = Data.SessionsSql.GetOrCreate(tagId, confData, versionData);
            LogConf.LogSql.D("UpdateOrCreateNew session " + session.SessionId
                + " epoch: " + session.StartEpoch
                + " min:" + session.GetConfigResponse.GetValidMinimum()
                + "  max:" + session.GetConfigResponse.GetValidMaximum()
                + "  sw:" + session.SwVersion);
            return session;
        }

        /// <summary>
        /// SessionsSql orders a tag's sessions newest start time first, so this returns the tag's
        /// most recent session, or null when it has none.
        /// </summary>
        public static Session GetLast(string tagId)
        {
            return Data.SessionsSql.GetLast(tagId);
        }

        public static List<Session> GetAll()
        {
            return Data.SessionsSql.GetAll();
        }

        public static void RemoveAll()
        {
            Data.SessionsSql.RemoveAll();
        }

        public static void RemoveAllFromTag(string tagId)
        {
            Data.SessionsSql.RemoveAllFromTag(tagId);
        }

        public static void Remove(int id)
        {
            Data.SessionsSql.Remove(id);
        }

        /// <summary>
        /// A null id returns the sessions of all tags.
        /// </summary>
        public static List<Session> GetAll(string id)
        {
            return Data.SessionsSql.GetAll(id);
        }

        /// <summary>
        /// Stores the blob under this session's id. Writing the same offset twice keeps only the
        /// later blob.
        /// </summary>
        public void AddMeasurements(int offset, byte[] data)
        {
            Data.MeasurementsSql.AddMeasurements(SessionId, offset, data);
        }

        /// <summary>
        /// Builds the tag view purely from stored data. It reads the measurements once and marks
        /// version, status and measurements as received.
        /// </summary>
        public EvbeDorTag GetTag()
        {
            var values = GetMeasurements();
            var measurements = values;
            var extra = new Dictionary<EvbeDorExtra, ReadOnlyCollection<EvbeDorTag.ExtraMeasurement>>();
            int countTotal = GetConfigResponse.GetCount();
            if (CommunicationTask.LastMimeType?.Equals("humidity/www.evbedor.ee") == true)
            {
                // values alternate temperature and humidity, two per sample; sample i has the timestamp of value i
                int samples = values.Count / 2;
                // Integer division drops a trailing unpaired value, so 7 stored values give 3
                // samples.
                measurements = Enumerable.Range(0, samples).Select(i => new EvbeDorTag.Measurement(values[i].Timestamp, values[2 * i].Temp)).ToList();
                extra[EvbeDorExtra.Humidity] = Enumerable.Range(0, samples).Select(i => new EvbeDorTag.ExtraMeasurement(values[i].Timestamp, values[2 * i + 1].Temp)).ToList().AsReadOnly();
                // The configured count covers both temperature and humidity values, so it is
                // halved to give a sample count.
                countTotal /= 2;
            }
            EvbeDorTag.FixPlaceholders(measurements);

            return new EvbeDorTag.Factory()
            {
                Id = TagId,
                SwVersion = new EvbeDorTag.Version(GetVersionResponse.GetSwMajor(), GetVersionResponse.GetSwMinor()),
                ApiVersion = new EvbeDorTag.Version(GetVersionResponse.GetApiMajor(), GetVersionResponse.GetApiMinor()),
                IsVersionReceived = true,
                IsStatusReceived = true,
                IsMeasurementsReceived = true,
                IsLogging = GetConfigResponse.IsLogging(),
                IsLimitReached = GetConfigResponse.CountLimitIsReached(),
                StartEpoch = StartEpoch,
                StartDelay = GetConfigResponse.GetStartDelay(),
                RunningTime = GetConfigResponse.GetRunningTime(),
                Interval = GetConfigResponse.GetInterval(),
                CorrectionFactor = GetConfigResponse.GetCorrectionFactor(),
                CountTotal = countTotal,
                CountReceived = measurements.Count,
                MinimumAllowed = GetConfigResponse.GetValidMinimum(),
                MaximumAllowed = GetConfigResponse.GetValidMaximum(),
                Measurements = measurements,
                ExtraMeasurements = extra,
                MimeType = CommunicationTask.LastMimeType
            }.Create();
        }

        /// <summary>
        /// Each call queries the database anew, and the results come in ascending offset order.
        /// </summary>
        internal List<EvbeDorTag.Measurement> GetMeasurements()
        {
            return Data.MeasurementsSql.GetMeasurements(this);
        }

        /// <summary>
        /// Only the stored configuration blob changes; this object's decoded configuration and
        /// start epoch stay as they were.
        /// </summary>
        internal void UpdateConf(byte[] confData)
        {
            Data.SessionsSql.UpdateConf(this, confData);
        }

        /// <summary>
        /// Serializes the value to JSON and stores it as a string. Apply queues the write to disk
        /// without waiting for it to finish.
        /// </summary>
        public static void SetData<T>(string key, T value)
        {
            LogConf.LogJson.V("==> START " + key);
            var editor = Android.App.Application.Context.GetSharedPreferences("AutoLogger", FileCreationMode.Private).Edit();
            var serialized = JsonConvert.SerializeObject(value);
            LogConf.LogJson.D("==> " + key + " : " + serialized);
            editor.PutString(key, serialized);
            editor.Apply();
        }


        /// <summary>
        /// Returns false with the type's default value when the key is absent or holds an empty
        /// string; otherwise it deserializes the stored JSON into T.
        /// </summary>
        public static bool GetData<T>(string key, out T data)
        {
            LogConf.LogJson.V("<== START " + key);
            var settings = Android.App.Application.Context.GetSharedPreferences("AutoLogger", FileCreationMode.Private);
            try
            {
                var serialized = settings.GetString(key, null);
                LogConf.LogJson.D("<== " + key + " : " + serialized);
                if (string.IsNullOrEmpty(serialized))
                {
                    data = default(T);
                    return false;
                }
                data = JsonConvert.DeserializeObject<T>(serialized);
                return true;
            }
            catch (KeyNotFoundException)
            {
                LogConf.LogJson.W("<== " + key + " : NOT FOUND");
                data = default(T);
                return false;
            }
        }

        public static void RemoveData(string key)
        {
            Android.App.Application.Context.GetSharedPreferences("AutoLogger", FileCreationMode.Private).Edit().Remove(key).Apply();
        }


        /// <summary>
        /// Falls back to def when no start time has been stored for this id.
        /// </summary>
        public static int GetAutoStartTime(string id, int def)
        {
            if (!GetData("start"+id, out int data))
            {
                return def;
            }
            return data;
        }

        /// <summary>
        /// Returns at most the first untilOffset stored entries. For example, 3 stored entries with
        /// an untilOffset of 5 return all 3, and an absent key returns an empty list.
        /// </summary>
        public static List<EvbeDorTag.Measurement> GetAutoStartMeasurements(string id, int untilOffset)
        {
            var data = new List<EvbeDorTag.Measurement>();
            if (GetData<List<EvbeDorTag.Measurement>>("measurements"+id, out List<EvbeDorTag.Measurement> measurements))
            {
                for (int i=0; i<untilOffset && i<measurements.Count; i++)
                {
                    data.Add(measurements[i]);
                }
            }
            return data;
        }

        /// <summary>
        /// Storing an empty list, rather than removing the key, makes later reads succeed with no
        /// entries.
        /// </summary>
        public static void ResetAutoStartMeasurements(string id)
        {
            SetData("measurements"+id, new List<EvbeDorTag.Measurement>());
        }

        public static void SetAutoStartTime(string id, int startUtc)
        {
            SetData<int>("start"+id, startUtc);
        }

        public static void SetAutoMeasurements(string id, List<EvbeDorTag.Measurement> measurements)
        {
            SetData("measurements"+id, measurements);
        }
    }
}
