/*
 * Tests the wire protocol. Commands are encoded and written to a simulated logger as an NDEF MIME
 * record, and the payload of its answer is decoded by Response.Decode for a given firmware and
 * hardware version. Also covers the autolog footer parser and its CRC, the filling of placeholder
 * temperatures, and the byte and time helpers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Nfc;
using Android.Nfc.Tech;
using ObsaTix;
using ObsaTix.Protocol;
using Stubs;
using ValneLor;
using Xunit;

namespace EvbeDor.Tests
{
    public class ProtocolTests
    {
        /// <summary>
        /// Expects the simulated logger to answer by putting its reply into the first record of the
        /// tag's NDEF message.
        /// </summary>
        private static byte[] Ask(SimulatedLogger sensor, Command command)
        {
            var ndef = Ndef.Get(sensor.Tag);
            ndef.Connect();
            ndef.WriteNdefMessage(new NdefMessage(new[] { NdefRecord.CreateMime(sensor.Mime, command.Encode()) }));
            return ndef.NdefMessage.GetRecords()[0].GetPayload();
        }

        [Fact]
        public void Commands_encode_their_arguments()
        {
            // 0x1234 follows the two header bytes low byte first, as 34 12.
            Assert.Equal(new byte[] { 0x46, 0, 0x34, 0x12 }, new GetMeasurementsCommand(0x1234).Encode());
            Assert.Equal(new byte[] { 0x02, 0 }, new GetVersionCommand().Encode());
            Assert.Equal(new byte[] { 0x48, 0 }, new GetConfigCommand().Encode());
            Assert.Equal(new byte[] { 0x50, 0, 7 }, new MeasureTemperatureCommand().Encode());

            long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            var set = new SetConfigCommand(70000, 2, 3, 50, -60).Encode();
            // Bytes 2 to 5 carry the current Unix time; one second either way allows for the clock
            // ticking between the two readings.
            Assert.InRange(Util.BytesToInt(set[2], set[3], set[4], set[5]), now - 1, now + 1);
            Assert.Equal(new byte[] { 0x49, 0 }, set.Take(2));
            // 70000 is expected as FF FF, the largest value that fits 16 bits.
            Assert.Equal(new byte[] { 0xFF, 0xFF, 2, 0, 0, 0, 3, 0, 0, 0, 0xD8, 0xFF, 50, 0 }, set.Skip(6));

            var old = new mra2_1625_SetConfigCommand(60, 0, 1, 90, 10).Encode();
            // The 1625 layout puts seven bytes after the time instead of fourteen.
            Assert.Equal(new byte[] { 60, 0, 10, 0, 85, 0, 1 }, old.Skip(6));

            // every firmware's command table holds commands
            foreach (var table in Message.Command[Message.HwVersion.MRA2].Values.Where(t => t != null))
                Assert.All(table.Values, type => Assert.True(typeof(Command).IsAssignableFrom(type), type.Name));
        }

        [Fact]
        public void Responses_decode_by_hardware_and_firmware_version()
        {
            // The JSON gives no maximum, yet 40 is expected; the count of 2 comes from the two
            // temperatures.
            var s1552 = Phone.SensorFromJson("{firmware: 1552, interval: 120, validMinimum: -5, temperatures: [36.1, 36.9]}");
            var s1625 = Phone.Sensor("temperature_1625");
            var s1734 = Phone.Sensor("temperature_1734");

            // The same GetConfig answer decodes to a firmware-specific response type, chosen by
            // the version passed in.
            var c1552 = Response.Decode(Ask(s1552, new GetConfigCommand()), Message.SwVersion._1552_, Message.HwVersion.MRA2);
            Assert.IsType<Mra2_1552_GetConfigResponse>(c1552);
            var config = (GetConfigResponse)c1552;
            Assert.Equal(new[] { 120, 2, -5, 40 }, new[] { config.GetInterval(), config.GetCount(), config.GetValidMinimum(), config.GetValidMaximum() });
            Assert.Equal(s1552.StartTime, config.GetStartTime());
            Assert.True(config.IsLogging());
            Assert.Equal(1.0, config.GetCorrectionFactor());

            var c1625 = Response.Decode(Ask(s1625, new GetConfigCommand()), Message.SwVersion._1625_, Message.HwVersion.MRA2);
            Assert.IsType<Mra2_1625_GetConfigResponse>(c1625);
            Assert.Equal(s1625.StartTime, ((GetConfigResponse)c1625).GetStartTime());

            // 1800 is not a listed firmware, but it is expected to map to a version decoded by the
            // base GetConfigResponse, whereas 1400 below gives UNKNOWN.
            var c1734 = Response.Decode(Ask(s1734, new GetConfigCommand()), Message.SwVersion.GetEnum(1800), Message.HwVersion.MRA2);
            Assert.IsType<GetConfigResponse>(c1734);
            Assert.Equal(new[] { 60, 50, s1734.StartTime }, new[] { ((GetConfigResponse)c1734).GetInterval(), ((GetConfigResponse)c1734).GetCount(), ((GetConfigResponse)c1734).GetStartTime() });

            // The version answer decodes while the firmware is still UNKNOWN, since the firmware
            // is what this answer reports.
            var version = (GetVersionResponse)Response.Decode(Ask(s1625, new GetVersionCommand()), Message.SwVersion.UNKNOWN, Message.HwVersion.MRA2);
            Assert.Equal(1625, version.GetSwMajor());

            // The 1734 sensor holds 50 values, so offset 45 returns the last five.
            var chunk = (GetMeasurementsResponse)Response.Decode(Ask(s1734, new GetMeasurementsCommand(45)), Message.SwVersion._1734_, Message.HwVersion.MRA2);
            Assert.Equal(45, chunk.GetOffset());
            Assert.Equal(s1734.Temperatures.Skip(45), chunk.GetTemperatures());

            // 1552 sends no directionality byte, which 1625 and later expect
            Assert.Null(Response.Decode(Ask(s1552, new GetConfigCommand()), Message.SwVersion._1625_, Message.HwVersion.MRA2));
            // Decode is expected to give null, not an exception, both for an unknown response code
            // and for a lone code byte.
            Assert.Null(Response.Decode(new byte[] { 0x77, 1, 0, 0, 0, 0 }, Message.SwVersion._1734_, Message.HwVersion.MRA2));
            Assert.Null(Response.Decode(new byte[] { 0x48 }, Message.SwVersion._1734_, Message.HwVersion.MRA2));
            Assert.Equal(Message.SwVersion.UNKNOWN, Message.SwVersion.GetEnum(1400));
        }

        /// <summary>
        /// Builds a valid 67-byte autolog footer: 0x7E at 0, magic at 3, version 1 at 7, start time
        /// at 11, interval at 35, and the CRC in the last four bytes. The change runs before the
        /// CRC is computed over bytes 3 to 62. A test that alters a field therefore still passes
        /// the CRC check and hits the check it aims at.
        /// </summary>
        private static byte[] Footer(Action<byte[]> change = null)
        {
            var payload = new byte[3 + 4 + 4 + 48 + 4 + 4];
            payload[0] = 0x7E;
            BitConverter.GetBytes(0xFF00FACEu).CopyTo(payload, 3);
            BitConverter.GetBytes(1u).CopyTo(payload, 7);
            BitConverter.GetBytes(1700000000u).CopyTo(payload, 11);
            BitConverter.GetBytes((ushort)60).CopyTo(payload, 35);
            change?.Invoke(payload);
            BitConverter.GetBytes(Crc.Calc(payload, 3, payload.Length - 7)).CopyTo(payload, payload.Length - 4);
            return payload;
        }

        [Fact]
        public void Autolog_footer_checks_magic_version_length_and_crc()
        {
            var footer = AutoLogFooter.Parse(Footer());
            Assert.Equal(1700000000u, footer.StartTime);
            Assert.Equal(60, footer.Interval);

            Assert.Equal("Magic mismatch", Assert.ThrowsAny<Exception>(() => AutoLogFooter.Parse(Footer(p => p[3] = 0))).Message);
            Assert.Contains("not supported", Assert.ThrowsAny<Exception>(() => AutoLogFooter.Parse(Footer(p => p[7] = 2))).Message);
            // One extra byte after the CRC makes 68 bytes, which is expected to be reported as a
            // size error rather than a CRC one.
            Assert.Equal("Wrong payload size", Assert.ThrowsAny<Exception>(() => AutoLogFooter.Parse(Footer().Concat(new byte[1]).ToArray())).Message);
            var corrupt = Footer();
            // Flipping a bit after the CRC was written leaves the magic, version and size intact,
            // so only the CRC check can fail.
            corrupt[20] ^= 1;
            Assert.StartsWith("Crc mismatch", Assert.ThrowsAny<Exception>(() => AutoLogFooter.Parse(corrupt)).Message);
            // 0xCBF43926 is the standard CRC-32 check value for "123456789"; Calc is expected to
            // return it without the final XOR with all ones.
            Assert.Equal(0xCBF43926u ^ 0xFFFFFFFF, Crc.Calc(System.Text.Encoding.ASCII.GetBytes("123456789"), 0, 9));
        }

        [Fact]
        public void Placeholders_take_the_nearest_earlier_real_value()
        {
            var p = Util.PLACEHOLDER_TEMPERATURE_VALUE;
            // Index 0 has no earlier real value and is expected to take the first one after it,
            // 36.1.
            var list = new[] { p, 36.1f, p, p, 36.4f, p }.Select((t, i) => new EvbeDorTag.Measurement(i, t)).ToList();
            EvbeDorTag.FixPlaceholders(list);
            Assert.Equal(new[] { 36.1f, 36.1f, 36.1f, 36.1f, 36.4f, 36.4f }, list.Select(m => m.Temp));
        }

        [Fact]
        public void Helpers_convert_bytes_and_times()
        {
            // Bytes are read little-endian, and the fifth byte is ignored.
            Assert.Equal(0x12345678, Util.BytesToInt(0x78, 0x56, 0x34, 0x12, 0x99));
            Assert.Equal(0xFFFF, Util.BytesToInt(0xFF, 0xFF));
            Assert.Equal("0A:FF", Util.BytesToHexString(new byte[] { 0x0A, 0xFF }, ':'));
            Assert.Equal("0AFF", Util.BytesToHexString(new byte[] { 0x0A, 0xFF }, (char)0));
            Assert.Equal("0", Util.BytesToHexString(null, ':'));
            Assert.Equal(1700000000L, new DateTime(2023, 11, 14, 22, 13, 20, DateTimeKind.Utc).ToTimestamp());
            // The expected text comes from .NET's own local conversion, so the test holds in any
            // time zone.
            Assert.Equal(DateTimeOffset.FromUnixTimeSeconds(1700000000).ToLocalTime().ToString("dd.MM.yyyy HH:mm:ss"), 1700000000.UtcToLocalDateString());
        }
    }
}
