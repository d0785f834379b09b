/*
 * Runs whole reads against simulated loggers. Each test makes a Phone with its own data folder,
 * taps a sensor and waits for the events the app reports. It then checks the decoded tag, the
 * stored session and the connection status. The cases cover the current and two older firmwares, a
 * humidity logger, a second read adding to the same session, tags that aren't recognized, a sensor
 * taken away mid-read and a reading error.
 */
using System;
using System.Linq;
using ObsaTix;
using ObsaTix.Storage;
using ValneLor;
using Xunit;

namespace EvbeDor.Tests
{
    public class ReadingTests
    {
        /// <summary>
        /// Local time minus UTC in whole seconds, for example 7200 at UTC+2. Expected timestamps
        /// add it, because the app is expected to store times shifted to local time.
        /// </summary>
        private static readonly int LocalOffset = (int)Math.Round(DateTime.Now.Subtract(DateTime.UtcNow).TotalSeconds);

        [Fact]
        public void Tapped_1734_logger_is_read_stored_and_reported()
        {
            var phone = new Phone();
            var sensor = Phone.Sensor("temperature_1734");

            var tag = phone.Read(sensor);

            Assert.Equal("E0040150A1B2C3D4", tag.Id);
            Assert.Equal(1734, tag.SwVersion.Major);
            Assert.True(tag.IsLogging);
            Assert.Equal(60, tag.Interval);
            Assert.Equal(50, tag.CountTotal);
            Assert.Equal(50, tag.CountReceived);
            Assert.Equal(sensor.Temperatures, tag.MeasurementsRaw.Select(m => m.Temp));
            // Value k is expected at the start time plus k times the 60 s interval, so the last
            // one, k = 49, lies 2940 s after the start.
            Assert.Equal(Enumerable.Range(0, 50).Select(k => sensor.StartTime + k * 60 + LocalOffset), tag.MeasurementsRaw.Select(m => m.Timestamp));
            // Shown values are expected to be the raw ones plus 0.5, but never below 34.9.
            Assert.Equal(sensor.Temperatures.Select(t => Math.Max(t + 0.5f, 34.9f)), tag.Measurements.Select(m => m.Temp));
            Assert.Equal(tag.Measurements.Max(m => m.Temp), tag.Maximum.Temp);
            Assert.Equal(NfcStatus.Connected, phone.App.NfcStatus);
            Assert.Equal(50, phone.Info.NewMeasurementsCount);
            // The session stored in the phone's data folder is expected to hold the same count.
            Assert.Equal(50, Session.GetLast(tag.Id).GetTag().CountReceived);
        }
    
        [Fact]
        public void Older_firmwares_decode_their_config_layouts()
        {
            var phone = new Phone();
            var sensor1625 = Phone.Sensor("temperature_1625");
            var tag = phone.Read(sensor1625);
            Assert.Equal(new[] { 300, 12, 12 }, new[] { tag.Interval, tag.CountTotal, tag.CountReceived });
            Assert.True(tag.IsLogging);
            // The 1625 sensor logs 12 values every 300 s, so index 11 lies 3300 s after the start.
            Assert.Equal(sensor1625.StartTime + 11 * 300 + LocalOffset, tag.MeasurementsRaw[11].Timestamp);

            // The same phone reads a second sensor; the uid is given here, unlike the other JSON
            // sensors.
            var sensor1552 = Phone.SensorFromJson("{uid: 'E004015000001552', firmware: 1552, interval: 120, temperatures: [36.1, 36.9, 37.2]}");
            tag = phone.Read(sensor1552);
            Assert.Equal(new[] { 120, 3 }, new[] { tag.Interval, tag.CountTotal });
            Assert.Equal(new[] { 36.1f, 36.9f, 37.2f }, tag.MeasurementsRaw.Select(m => m.Temp));
            Assert.Equal(sensor1552.StartTime + 2 * 120 + LocalOffset, tag.MeasurementsRaw[2].Timestamp);
        }

        [Fact]
        public void Humidity_logger_values_split_into_temperatures_and_humidity()
        {
            var phone = new Phone();
            var sensor = Phone.Sensor("humidity_1734");

            var tag = phone.Read(sensor);

            Assert.Equal("humidity/www.evbedor.ee", tag.MimeType);
            Assert.Equal(20, tag.CountTotal);
            Assert.Equal(20, tag.CountReceived);
            Assert.Equal(sensor.Temperatures, tag.MeasurementsRaw.Select(m => m.Temp));
            var humidity = tag.ExtraMeasurements[EvbeDorExtra.Humidity];
            Assert.Equal(sensor.Humidity, humidity.Select(m => m.Value));
            Assert.Equal(tag.MeasurementsRaw.Select(m => m.Timestamp), humidity.Select(m => m.Timestamp));
            // Humidity shares the temperatures' timestamps; at a 30 s interval, index 19 lies 570
            // s after the start.
            Assert.Equal(sensor.StartTime + 19 * 30 + LocalOffset, humidity[19].Timestamp);
        }

        [Fact]
        public void Second_read_of_the_same_session_fetches_only_new_measurements()
        {
            var phone = new Phone();
            var sensor = Phone.Sensor("temperature_1734");
            phone.Read(sensor);
            // One value is added on the sensor between reads. The second read is expected to fetch
            // only that value and keep a single session of 51.
            sensor.Temperatures.Add(38.5f);

            var tag = phone.Read(sensor);

            Assert.Equal(1, phone.Info.NewMeasurementsCount);
            Assert.Equal(51, tag.CountReceived);
            Assert.Equal(38.5f, tag.MeasurementsRaw[50].Temp);
            Assert.Single(Session.GetAll(tag.Id));
        }

        [Fact]
        public void Tags_that_are_no_evbedor_logger_are_not_recognized()
        {
            var phone = new Phone();
            phone.Tap(Phone.Sensor("foreign_tag"));
            Assert.Equal("notrecognized", phone.Events.Take());

            // A tag without NDEF support.
            phone.Tap(Phone.SensorFromJson("{ndef: false}"));
            Assert.Equal("notrecognized", phone.Events.Take());

            // Other events may arrive before the expected one here, so WaitFor skips them; no last
            // tag is kept afterward.
            phone.Tap(Phone.SensorFromJson("{firmware: 1200}"));
            Assert.Equal("notrecognized", phone.WaitFor("notrecognized"));
            Assert.Null(phone.App.LastEvbeDorTag);
        }

        [Fact]
        public void Tag_taken_away_mid_read_interrupts_reading_and_after_reading_disconnects()
        {
            var phone = new Phone();
            var sensor = Phone.Sensor("temperature_1734");
            // OnEvent runs before queueing, so the sensor goes away exactly when 42 stored values
            // are reported.
            phone.OnEvent = e => { if (e.StartsWith("update 42")) sensor.Remove(); };

            phone.Tap(sensor);

            Assert.Equal("disconnected ReadingInterrupted", phone.WaitFor("disconnected"));
            Assert.Equal(NfcStatus.Disconnected, phone.App.NfcStatus);

            phone.OnEvent = null;
            sensor.Return();
            phone.Read(sensor);
            // 50 stored minus the 42 read before the interruption leaves 8 new values, so the
            // earlier ones were kept.
            Assert.Equal(8, phone.Info.NewMeasurementsCount);
            sensor.Remove();
            // Removing the sensor after a completed read is expected to end with status Ok.
            Assert.Equal("disconnected Ok", phone.WaitFor("disconnected"));
        }

        [Fact]
        public void Undecodable_response_is_a_reading_error()
        {
            var phone = new Phone();
            var sensor = Phone.SensorFromJson("{firmware: 1514, temperatures: [36.6]}");

            phone.Tap(sensor);

            Assert.Equal("disconnected ReadingError", phone.WaitFor("disconnected"));
        }
    }
}
