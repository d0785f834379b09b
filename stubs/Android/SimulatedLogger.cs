// Stand-in for the EvbeDor NFC logger (a device): a simulated logger behind an Android.Nfc.Tag that answers the
// protocol commands from its own state, loaded from a JSON file, in the byte layouts of each firmware (1552, 1625, 1734).
// Samples are taken every Interval seconds from its start; SETCONFIG clears them and takes the first one at the new start.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.Nfc;
using Newtonsoft.Json;

namespace Stubs
{
    public class SimulatedLogger
    {
        private const int ChunkSize = 42;

        public string Uid = "E0040150A1B2C3D4";
        public string Mime = "temperature/www.evbedor.ee";
        public bool Ndef = true;
        public int Firmware = 1734;
        public int Interval = 60;
        public bool Logging = true;
        public int ValidMinimum = 0;
        public int ValidMaximum = 40;
        public List<float> Temperatures = new List<float>();
        public List<float> Humidity;

        [JsonIgnore] public bool Present { get; private set; } = true;
        [JsonIgnore] public int StartTime { get; private set; }
        [JsonIgnore] public Tag Tag { get; private set; }

        public static SimulatedLogger Load(string path)
        {
            var logger = JsonConvert.DeserializeObject<SimulatedLogger>(File.ReadAllText(path));
            logger.StartTime = Now() - Math.Max(0, logger.Temperatures.Count - 1) * logger.Interval - 1;
            logger.Tag = new Tag(Enumerable.Range(0, logger.Uid.Length / 2).Select(i => Convert.ToByte(logger.Uid.Substring(2 * i, 2), 16)).ToArray(),
                logger.Ndef ? new[] { "android.nfc.tech.NfcV", "android.nfc.tech.Ndef" } : new[] { "android.nfc.tech.NfcA" }, logger);
            return logger;
        }

        // the tag is taken away from the phone
        public void Remove() { Present = false; }

        // the tag is held to the phone again
        public void Return() { Present = true; }

        // values in memory: temperatures, or temperature and humidity alternating for a humidity logger
        public List<float> Values() =>
            Humidity == null ? Temperatures : Temperatures.SelectMany((t, i) => new[] { t, Humidity[i] }).ToList();

        internal byte[] Exchange(byte[] command)
        {
            switch (command[0])
            {
                case 0x02:
                    return Response(command[0], 16, r => { Put(r, 4, Firmware, 2); Put(r, 8, 4, 2); });
                case 0x48:
                    return GetConfig();
                case 0x46:
                    int offset = command[2] | command[3] << 8;
                    var values = Values().Skip(offset).Take(ChunkSize).ToList();
                    return Response(command[0], 12 + 2 * values.Count, r =>
                    {
                        Put(r, 6, offset, 2);
                        r[8] = (byte)values.Count;
                        for (int i = 0; i < values.Count; i++)
                            Put(r, 12 + 2 * i, (int)Math.Round(values[i] * 10), 2);
                    });
                case 0x49:
                    return SetConfig(command);
                default:
                    return Response(command[0], 6, r => Put(r, 2, 1, 4));
            }
        }

        private byte[] GetConfig()
        {
            int interval = Logging ? Interval : 0;
            int count = Values().Count;
            if (Firmware >= 1734)
            {
                return Response(0x48, 42, r =>
                {
                    Put(r, 6, StartTime, 4);
                    Put(r, 10, interval, 2);
                    Put(r, 20, ValidMinimum, 2);
                    Put(r, 22, ValidMaximum, 2);
                    Put(r, 24, count == 0 ? 0 : (int)(Temperatures.Min() * 10), 2);
                    Put(r, 26, count == 0 ? 0 : (int)(Temperatures.Max() * 10), 2);
                    Put(r, 28, count, 2);
                    Put(r, 30, Logging ? 0x0E : 0x12, 4);  // configured, starting, logging / configured, stopped
                    Put(r, 34, StartTime, 4);
                    Put(r, 38, Now(), 4);
                });
            }
            // 1552 and 1625 report their config time one interval before the first sample
            return Response(0x48, Firmware >= 1625 ? 25 : 21, r =>
            {
                Put(r, 6, StartTime - interval, 4);
                Put(r, 10, interval, 2);
                Put(r, 14, ValidMinimum, 2);
                Put(r, 16, ValidMaximum, 2);
                Put(r, 18, count, 2);
                r[20] = 1;
                if (Firmware >= 1625)
                    Put(r, 21, Now(), 4);
            });
        }

        private byte[] SetConfig(byte[] c)
        {
            bool is1734 = Firmware >= 1734;
            if (c.Length != (is1734 ? 20 : 13))
                return Response(0x49, 6, r => Put(r, 2, 1, 4));
            StartTime = c[2] | c[3] << 8 | c[4] << 16 | c[5] << 24;
            Interval = c[6] | c[7] << 8;
            ValidMinimum = (short)(c[is1734 ? 16 : 8] | c[is1734 ? 17 : 9] << 8);
            ValidMaximum = (short)(c[is1734 ? 18 : 10] | c[is1734 ? 19 : 11] << 8);
            Logging = Interval > 0;
            float temperature = Temperatures.LastOrDefault(20f);
            Temperatures = Logging ? new List<float> { temperature } : new List<float>();
            if (Humidity != null)
                Humidity = Logging ? new List<float> { Humidity.LastOrDefault(50f) } : new List<float>();
            return Response(0x49, 6, r => { });
        }

        private byte[] Response(byte id, int length, Action<byte[]> fill)
        {
            var r = new byte[length];
            r[0] = id;
            r[1] = (byte)(Firmware >= 1625 ? 1 : 0);  // directionality byte of 1625 and later
            fill(r);
            return r;
        }

        private static void Put(byte[] r, int at, int value, int size)
        {
            for (int i = 0; i < size; i++)
                r[at + i] = (byte)(value >> (8 * i));
        }

        private static int Now() => (int)DateTimeOffset.UtcNow.ToUnixTimeSeconds();
    }
}
