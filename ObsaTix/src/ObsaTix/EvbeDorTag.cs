/*
 * Holds a snapshot of one tag's state and measurements, built through the nested Factory. Callers
 * fill the Factory's properties and then call Create. Create copies the raw measurements, derives
 * adjusted core temperatures, and updates the Factory's Minimum, Maximum and CurrentTemp from
 * them. It then publishes both lists on EvbeDorApplication.Current and copies everything into a
 * new EvbeDorTag. Create needs Measurements set and EvbeDorApplication.Current created, because it
 * reads its Prefs. FixPlaceholders is a separate helper that fills placeholder readings in place.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Android.Nfc;
using ObsaTix.Storage;

namespace ObsaTix
{
    public class EvbeDorTag
    {

        public class Measurement
        {
            public int Timestamp { get; set; }
            public float Temp { get; set; }

            public Measurement(int timestamp, float temp)
            {
                Timestamp = timestamp;
                Temp = temp;
            }
        }

        public class ExtraMeasurement
        {
            public int Timestamp { get; set; }
            public float Value { get; set; }

            public ExtraMeasurement(int timestamp, float value)
            {
                Timestamp = timestamp;
                Value = value;
            }
        }

        /// <summary>
        /// MeasurementsRaw holds the values as given to the Factory; Measurements holds the
        /// adjusted and clamped core values from CalcCoreTemperatures.
        /// </summary>
        public List<Measurement>    MeasurementsRaw { get; private set; }
        public List<Measurement>    Measurements { get; private set; }

        /// <summary>
        /// Shared by reference with the Factory that built the tag, not copied.
        /// </summary>
        public Dictionary<ValneLor.EvbeDorExtra, ReadOnlyCollection<ExtraMeasurement>> ExtraMeasurements;

        public int          StartEpoch { get; private set; }
        public int          StartDelay { get; private set; }
        public int          RunningTime { get; private set; }
        public int          Interval { get; private set; }
        public bool         IsLogging { get; private set; }
        /// <summary>
        /// Derived by Create rather than copied from the Factory's IsLimitReached.
        /// </summary>
        public bool         IsLimitReached { get; private set; }
        public int          CountReceived { get; private set; }
        public float        MinimumAllowed { get; set; }
        public float        MaximumAllowed { get; set; }
        /// <summary>
        /// Extremes of the core values, which can include a value the Factory already held before
        /// Create.
        /// </summary>
        public Measurement  Minimum { get; private set; }
        public Measurement  Maximum { get; private set; }
        public string       MimeType { get; private set; }

        public float        CurrentTemp { get; private set; }
        public int          CountTotal { get; private set; }
        public double       CorrectionFactor { get; private set; }

        public Version      SwVersion { get; private set; }
        public Version      ApiVersion { get; private set; }
        public string       Id { get; private set; }

        /// <summary>
        /// Private, so instances can only be built inside EvbeDorTag; Factory.Create is what does
        /// it.
        /// </summary>
        private EvbeDorTag()
        {
        }

        /// <summary>
        /// Replaces each placeholder reading in place with the latest real value before it. Leading
        /// placeholders take the first real value in the list, and 20.0 is used only when every
        /// value is a placeholder. Example: 85.1, 30, 85.1, 85.1, 31 becomes 30, 30, 30, 30, 31. An
        /// empty list is left as is.
        /// </summary>
        public static void FixPlaceholders(List<Measurement> measurements)
        {
            float placeholder_replacement = 20.0f;
            foreach (var measurement in measurements)
            {
                if (measurement.Temp != Util.PLACEHOLDER_TEMPERATURE_VALUE)
                {
                    placeholder_replacement = measurement.Temp;
                    break;
                }
            }
            // This pass carries the last real value forward; the first pass only seeded it for
            // placeholders at the start.
            foreach (var measurement in measurements)
            {
                if (measurement.Temp != Util.PLACEHOLDER_TEMPERATURE_VALUE)
                {
                    placeholder_replacement = measurement.Temp;
                }
                else
                {
                    measurement.Temp = placeholder_replacement;
                }
            }
        }

        public class Version
        {
            public int Minor { get; private set; }
            public int Major { get; private set; }

            /// <summary>
            /// Argument order is major, then minor.
            /// </summary>
            public Version(int major, int minor)
            {
                Minor = minor;
                Major = major;
            }
        }

        public class Conf
        {
            public float    Minimum { get; private set; }
            public float    Maximum { get; private set; }
            public int      Interval { get; private set; }

            /// <summary>
            /// Argument order is interval first, then minimum and maximum, unlike the property
            /// order.
            /// </summary>
            public Conf(int interval, float minimum, float maximum)
            {
                Minimum = minimum;
                Maximum = maximum;
                Interval = interval;
            }
        }

        public class Factory
        {
            public Dictionary<ValneLor.EvbeDorExtra, ReadOnlyCollection<ExtraMeasurement>> ExtraMeasurements;
            public bool IsVersionReceived   { get; set; }
            public bool IsCurrentTempReceived { get; set; }
            public bool IsStatusReceived    { get; set; }
            public bool IsMeasurementsReceived { get; set; }
            public bool IsLimitReached      { get; set; }
            public bool IsLogging           { get; set; }
            public int  StartEpoch          { get; set; }
            public double CorrectionFactor  { get; set; }
            public int  RunningTime         { get; set; }
            public int  Interval            { get; set; }
            public int  StartDelay          { get; set; }
            public int CountTotal           { get; set; }
            public int CountReceived        { get; set; }
            public float MinimumAllowed     { get; set; }
            public float MaximumAllowed     { get; set; }
            public Measurement Minimum      { get; set; }
            public Measurement Maximum      { get; set; }
            public float CurrentTemp        { get; set; }
            public EvbeDorTag.Version SwVersion { get; set; }
            public EvbeDorTag.Version ApiVersion { get; set; }
           
            public string Id                { get; set; }
            public List<Measurement> Measurements { get; set; }
            /// <summary>
            /// Difference between local time and UTC in seconds, rounded; for example, a device at
            /// UTC+2 gets 7200.
            /// </summary>
            public int LocalTimeOffset      { get; internal set; }

            public string MimeType { get; set; }


            public Factory()
            {
                LocalTimeOffset = (int)Math.Round(DateTime.Now.Subtract(DateTime.UtcNow).TotalSeconds);
                // Settings that opt out of local conversion force the offset to zero; with no
                // Settings, the local offset is kept.
                if (EvbeDorApplication.Settings != null && !EvbeDorApplication.Settings.ConvertTimestampsToLocal())
                {
                    LocalTimeOffset = 0;
                }
            }

            public EvbeDorTag Create()
            {
                // A new list holding the same Measurement objects, so changing a Temp through one
                // list shows in the other.
                List<Measurement> measurementsRaw = new List<Measurement> ( Measurements );
                // CalcCoreTemperatures runs before the initializer below reads Minimum, Maximum
                // and CurrentTemp, so the tag receives the values it updated.
                List<Measurement> measurementsCore = new List<Measurement> ( CalcCoreTemperatures( Measurements, Id ) );
                EvbeDorApplication.Current.LastMeasurementsRaw = measurementsRaw;
                EvbeDorApplication.Current.LastMeasurements = measurementsCore;

                // The result is true only when there are no core measurements and the tag is not
                // logging. For example, 0 measurements with IsLogging false gives true, while any
                // measurement gives false.
                bool isLimitReached = true;
                if (measurementsCore.Count > 0 )
                {
                    isLimitReached = false;
                }
                else
                {
                    if (IsLogging)
                    {
                        isLimitReached = false;
                    }
                }


                

                return new EvbeDorTag
                {
                    StartEpoch = StartEpoch,
                    RunningTime = RunningTime,
                    StartDelay = StartDelay,
                    CountReceived = CountReceived,
                    Interval = Interval,
                    CountTotal = CountTotal,
                    MinimumAllowed = MinimumAllowed,
                    MaximumAllowed = MaximumAllowed,
                    Minimum = Minimum,
                    Maximum = Maximum,
                    IsLogging = IsLogging,
                    IsLimitReached = isLimitReached,
                    ApiVersion = ApiVersion,
                    SwVersion = SwVersion,
                    CorrectionFactor = CorrectionFactor,
                    CurrentTemp = CurrentTemp,
                    Id = Id,
                    Measurements = measurementsCore,
                    MeasurementsRaw = measurementsRaw,
                    ExtraMeasurements = ExtraMeasurements , 
                    MimeType = MimeType
                };
            }

            /// <summary>
            /// Adds the per-tag adjustment stored in Prefs under PrefsTempAdjustKey plus the id
            /// (0.5 when none is stored) to each value, and raises anything under 35.0 to 34.9.
            /// With 0.5, 36.2 gives 36.7, while 33.0 gives 33.5 and is then set to 34.9. Each
            /// result is a new Measurement, so the input stays untouched.
            /// </summary>
            private IList<Measurement> CalcCoreTemperatures(List<Measurement> measurements, string id )
            {
                int count = measurements.Count;

                List<Measurement> listCalced = new List<Measurement>(count);
                // Returning early leaves Prefs unread and avoids indexing the last element of an
                // empty list below.
                if (count == 0)
                {
                    return listCalced;
                }

                float adjustment = EvbeDorApplication.Current.Prefs.GetFloat(Constants.PrefsTempAdjustKey + id, 0.5f);

                for (int i = 0; i < count; i++)
                {
                    Measurement cur = measurements[i];
                    int t = cur.Timestamp;
                    float temp = cur.Temp + adjustment;
                    if (temp < 35.0f)
                    {
                        temp = 34.9f;
                    }
                    Measurement newMeasurement = new Measurement(t, temp);

                    // The first value seeds both extremes unless the Factory already held a
                    // Minimum. Strict comparisons keep the earliest of equal values.
                    if (Minimum == null)
                    {
                        Minimum = newMeasurement;
                        Maximum = newMeasurement;
                    }
                    else
                    {
                        if (Minimum.Temp > newMeasurement.Temp)
                        {
                            Minimum = newMeasurement;
                        }
                        if (Maximum.Temp < newMeasurement.Temp)
                        {
                            Maximum = newMeasurement;
                        }
                    }
                    listCalced.Add(newMeasurement);

                }

                // Uses the Factory's IsLimitReached as the caller set it, not the value Create
                // derives. CurrentTemp becomes the last core value only while logging.
                if (IsLogging && !IsLimitReached)
                {
                    CurrentTemp = listCalced[count - 1].Temp;
                }
                return listCalced;
            }
        }
    }
}
