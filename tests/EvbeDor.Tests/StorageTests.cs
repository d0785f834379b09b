/*
 * Checks the Session and MeasurementsSql storage that the app fills as Phone reads tags. A new
 * session is stored per read and per restart of logging, keyed by tag Id. Removing sessions also
 * removes their measurement rows. Rereading a tag refreshes its stored config. Auto-start time and
 * measurements live in preferences. A temperature adjustment set on an EvbeDorActivity changes the
 * values of later reads.
 */
using System.Collections.Generic;
using System.Linq;
using Android.App;
using ObsaTix;
using ObsaTix.Storage;
using Xunit;

namespace EvbeDor.Tests
{
    public class StorageTests
    {
        [Fact]
        public void Sessions_are_kept_per_tag_and_start_and_removed_as_asked()
        {
            var phone = new Phone();
            var sensor = Phone.Sensor("temperature_1734");
            var first = phone.Read(sensor);
            phone.App.StartLogging(30, 0, 40);
            phone.WaitFor("connected");
            var other = phone.Read(Phone.Sensor("temperature_1625"));

            // There are three sessions: the first read, the logging restart on the same tag, and
            // the other tag. Two of them belong to the first tag.
            Assert.Equal(3, Session.GetAll().Count);
            Assert.Equal(2, Session.GetAll(first.Id).Count);
            var last = Session.GetLast(first.Id);
            Assert.Equal(sensor.StartTime, last.StartEpoch);
            // Rows add up as 50 from the first read, 1 after the restart and 12 from the other
            // tag.
            Assert.Equal(50 + 1 + 12, Data.MeasurementsSql.GetAll().Count);

            // Removing the newest session drops its single row, and GetLast falls back to the
            // first read's session.
            Session.Remove(last.SessionId);
            Assert.Equal(first.StartEpoch, Session.GetLast(first.Id).StartEpoch);
            Assert.Equal(50 + 12, Data.MeasurementsSql.GetAll().Count);

            // This also drops the first read's 50 rows, leaving only the other tag's 12.
            Session.RemoveAllFromTag(first.Id);
            Assert.Null(Session.GetLast(first.Id));
            Assert.Equal(12, Data.MeasurementsSql.GetAll().Count);

            Session.RemoveAll();
            Assert.Empty(Session.GetAll());
            Assert.Empty(Data.MeasurementsSql.GetAll());
        }

        [Fact]
        public void Stored_config_follows_the_latest_read()
        {
            var phone = new Phone();
            var sensor = Phone.Sensor("temperature_1625");
            var tag = phone.Read(sensor);
            // With one more temperature, rereading updates the stored count from 12 to 13.
            sensor.Temperatures.Add(36.9f);
            phone.Read(sensor);

            var session = Session.GetLast(tag.Id);
            Assert.Equal(13, session.GetConfigResponse.GetCount());
            Assert.Equal(13, session.GetTag().CountReceived);
        }

        [Fact]
        public void Auto_start_time_and_measurements_are_kept_as_json_in_preferences()
        {
            new Phone();
            // An unset time returns the default that was passed in.
            Assert.Equal(-1, Session.GetAutoStartTime("A", -1));
            Session.SetAutoStartTime("A", 1700000000);
            Assert.Equal(1700000000, Session.GetAutoStartTime("A", -1));

            Session.SetAutoMeasurements("A", new List<EvbeDorTag.Measurement> { new EvbeDorTag.Measurement(1, 36.5f), new EvbeDorTag.Measurement(2, 36.7f) });
            // The count caps how many stored measurements come back, taken from the front. Asking
            // for 5 of 2 returns both, and an unknown id returns none.
            Assert.Equal(new[] { 36.5f }, Session.GetAutoStartMeasurements("A", 1).Select(m => m.Temp));
            Assert.Equal(2, Session.GetAutoStartMeasurements("A", 5).Count);
            Assert.Empty(Session.GetAutoStartMeasurements("B", 5));

            Session.ResetAutoStartMeasurements("A");
            Assert.Empty(Session.GetAutoStartMeasurements("A", 5));
            // Removing the key "startA" clears the time stored for "A".
            Session.RemoveData("startA");
            Assert.Equal(-1, Session.GetAutoStartTime("A", -1));
        }

        [Fact]
        public void Temperature_adjustment_of_the_sensor_sets_its_core_temperatures()
        {
            var phone = new Phone();
            var sensor = Phone.Sensor("temperature_1625");
            phone.Read(sensor);
            var activity = new EvbeDorActivity();
            // The activity is created through Instrumentation so its OnCreate runs before the
            // adjustment is set.
            Instrumentation.CallActivityOnCreate(activity, null);

            activity.TempAdjust = 1.5f;
            // The next read adds 1.5 to every temperature, and CurrentTemp follows the last
            // adjusted value.
            var tag = phone.Read(sensor);

            Assert.Equal(sensor.Temperatures.Select(t => t + 1.5f), tag.Measurements.Select(m => m.Temp));
            Assert.Equal(tag.Measurements.Last().Temp, tag.CurrentTemp);
            Assert.Equal(37f, activity.AlarmTemp);
            // Reading the other tag replaces the assigned adjustment with 0.5.
            var other = phone.Read(Phone.Sensor("temperature_1734"));
            Assert.Equal(0.5f, activity.TempAdjust);
        }
    }
}
