/*
 * Calls App.StartLogging directly through the Phone helper, for both fixture firmwares. A true
 * return means the command was accepted. The outcome then arrives as a "logging" event, followed
 * by "connected" or "disconnected". The sensor's stored settings and the app's last tag are
 * compared afterwards.
 */
using System;
using System.Linq;
using ObsaTix;
using Xunit;

namespace EvbeDor.Tests
{
    public class StartLoggingTests
    {
        [Theory]
        [InlineData("temperature_1734")]
        [InlineData("temperature_1625")]
        public void Start_and_stop_logging_reconfigure_the_tag_through_its_firmwares_command(string name)
        {
            var phone = new Phone();
            var sensor = Phone.Sensor(name);
            phone.Read(sensor);
            var last = sensor.Temperatures.Last();

            Assert.True(phone.App.StartLogging(5, 2, 38));
            Assert.Equal("logging True", phone.WaitFor("logging"));
            phone.WaitFor("connected");

            Assert.True(sensor.Logging);
            Assert.Equal(new[] { 5, 2, 38 }, new[] { sensor.Interval, sensor.ValidMinimum, sensor.ValidMaximum });
            var tag = phone.App.LastEvbeDorTag;
            Assert.True(tag.IsLogging);
            // After a restart the tag has one reading: the sensor's last temperature.
            Assert.Equal(new[] { 5, 1, 1 }, new[] { tag.Interval, tag.CountTotal, tag.CountReceived });
            Assert.Equal(last, tag.MeasurementsRaw[0].Temp);
            // Timestamps are stored in local time. Subtracting the local UTC offset in seconds
            // (7200 at UTC+2) must give a time between five seconds ago and one second ahead.
            Assert.InRange(tag.MeasurementsRaw[0].Timestamp - (int)Math.Round(DateTime.Now.Subtract(DateTime.UtcNow).TotalSeconds),
                DateTimeOffset.UtcNow.ToUnixTimeSeconds() - 5, DateTimeOffset.UtcNow.ToUnixTimeSeconds() + 1);

            // An interval of 0 stops logging, yet the event still reads "logging True".
            Assert.True(phone.App.StartLogging(0, 0, 40));
            Assert.Equal("logging True", phone.WaitFor("logging"));
            phone.WaitFor("connected");
            Assert.False(sensor.Logging);
            Assert.False(phone.App.LastEvbeDorTag.IsLogging);
        }

        [Fact]
        public void Start_logging_needs_a_connected_tag_and_reports_a_tag_lost_on_the_way()
        {
            var phone = new Phone();
            // No tag has been read yet, so the call is refused.
            Assert.False(phone.App.StartLogging(60, 0, 40));

            var sensor = Phone.Sensor("temperature_1734");
            phone.Read(sensor);
            sensor.Remove();
            // The command is still accepted for the removed tag. The failure comes later as
            // events, and the fixture's 60 second interval is left unchanged.
            Assert.True(phone.App.StartLogging(60, 0, 40));

            Assert.Equal("logging False", phone.WaitFor("logging"));
            Assert.Equal("disconnected StartLoggingInterrupted", phone.WaitFor("disconnected"));
            Assert.Equal(60, sensor.Interval);
        }
    }
}
