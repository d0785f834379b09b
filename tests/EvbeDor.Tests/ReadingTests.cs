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
            Assert.Equal(Enumerable.Range(0, 50).Select(k => sensor.StartTime + k * 60 + LocalOffset), tag.MeasurementsRaw.Select(m => m.Timestamp));
            Assert.Equal(sensor.Temperatures.Select(t => Math.Max(t + 0.5f, 34.9f)), tag.Measurements.Select(m => m.Temp));
            Assert.Equal(tag.Measurements.Max(m => m.Temp), tag.Maximum.Temp);
            Assert.Equal(NfcStatus.Connected, phone.App.NfcStatus);
            Assert.Equal(50, phone.Info.NewMeasurementsCount);
            Assert.Equal(50, Session.GetLast(tag.Id).GetTag().CountReceived);
        }
    }
}
