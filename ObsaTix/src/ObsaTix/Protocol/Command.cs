/*
 * Builds the byte frames sent to the tag. Each command is a fixed-length array: byte 0 holds the
 * message id number, byte 1 a tag byte, and any command-specific fields follow in little-endian
 * order. Subclasses pass only an id and a length to the base constructor, then fill bytes from
 * index 2 on. Encode hands out the finished array. Two config layouts exist: a 20-byte one that
 * carries start delay and running time, and a 13-byte one that reduces running time to a single
 * logging flag.
 */
using System;
using ObsaTix.Protocol;

namespace ObsaTix.Protocol
{
    public abstract class Command
    {
        public static readonly int NOTAG = 255;
        protected byte[] data;
        /// <summary>
        /// Written into byte 1 of every frame by the base constructor. Because it is 0, GetTag
        /// returns 0 for every command built here.
        /// </summary>
        private static readonly byte commandTag = 0;

        public Command(Message.Id id) : this(id, 2)
        {
        }

        /// <summary>
        /// Allocates the frame zero-filled, so any byte a subclass leaves unset is sent as 0. The
        /// length must be at least 2, or writing the id and tag bytes throws.
        /// </summary>
        public Command(Message.Id id, int length)
        {
            data = new byte[length];
            // Only the low 8 bits of the id number survive the cast. GetId maps this byte back
            // through Message.Id.GetEnum.
            data[0] = (byte)id.Nr;
            data[1] = commandTag;
        }

        /// <summary>
        /// Returns the internal array itself, not a copy, so any change the caller makes also
        /// alters this command's frame.
        /// </summary>
        public byte[] Encode()
        {
            return data;
        }

        public Message.Id GetId()
        {
            return Message.Id.GetEnum(data[0]);
        }

        public int GetTag()
        {
            return data[1] & 0xFF;
        }

        public override string ToString()
        {
            // Produces text such as C.<id>.<tag> - [bytes] for logging.
            return "C." + GetId().ToString() + "." + data[1].ToString() + " - " + Java.Util.Arrays.ToString(data);
        }
    }

    public class GetUidCommand : Command
    {
        public const int LENGTH = 2;

        public GetUidCommand() : base(Message.Id.GETUID)
        {
        }
    }

    public class GetNfcUidCommand : Command
    {
        public const int LENGTH = 2;

        public GetNfcUidCommand() : base(Message.Id.GETNFCUID)
        {
        }
    }

    public class SetConfigCommand : Command
    {
        public const int LENGTH = 20;

        /// <summary>
        /// All fields are little-endian: bytes 2-5 hold the current time in seconds since the Unix
        /// epoch, 6-7 the interval, 8-11 the start delay, 12-15 the running time, 16-17 the valid
        /// minimum and 18-19 the valid maximum.
        /// </summary>
        public SetConfigCommand(int interval, int startDelay, int runningTime, int validMinimum, int validMaximum) : base(Message.Id.SETCONFIG, LENGTH)
        {
            long epoch = Java.Lang.JavaSystem.CurrentTimeMillis() / 1000;
            data[2] = (byte)((epoch >> 0) & 0xFF);
            data[3] = (byte)((epoch >> 8) & 0xFF);
            data[4] = (byte)((epoch >> 16) & 0xFF);
            data[5] = (byte)((epoch >> 24) & 0xFF);
            // The interval field has only two bytes, so the value is clamped to 0..65535. For
            // example, 70000 is sent as 0xFF 0xFF and -5 as 0x00 0x00.
            interval = Math.Max(0, Math.Min(ushort.MaxValue, interval));
            data[6] = (byte)((interval >> 0) & 0xFF);
            data[7] = (byte)((interval >> 8) & 0xFF);
            // Start delay and running time are not clamped; only their low 32 bits are written.
            data[8] = (byte)((startDelay >> 0) & 0xFF);
            data[9] = (byte)((startDelay >> 8) & 0xFF);
            data[10] = (byte)((startDelay >> 16) & 0xFF);
            data[11] = (byte)((startDelay >> 24) & 0xFF);
            data[12] = (byte)((runningTime >> 0) & 0xFF);
            data[13] = (byte)((runningTime >> 8) & 0xFF);
            data[14] = (byte)((runningTime >> 16) & 0xFF);
            data[15] = (byte)((runningTime >> 24) & 0xFF);
            // A reversed range is swapped rather than rejected, so the pair (30, 10) is sent as
            // minimum 10 and maximum 30.
            if (validMinimum > validMaximum)
            {
                // switch
                int temp = validMinimum;
                validMinimum = validMaximum;
                validMaximum = temp;
            }
            // Each bound is clamped only on its outer side and written as its low 16 bits in two's
            // complement, so -40 becomes 0xD8 0xFF.
            validMinimum = Math.Max((int)Util.MINIMUM_VALID_TEMPERATURE_VALUE, validMinimum);
            data[16] = (byte)((validMinimum >> 0) & 0xFF);
            data[17] = (byte)((validMinimum >> 8) & 0xFF);
            validMaximum = Math.Min((int)Util.MAXIMUM_VALID_TEMPERATURE_VALUE, validMaximum);
            data[18] = (byte)((validMaximum >> 0) & 0xFF);
            data[19] = (byte)((validMaximum >> 8) & 0xFF);
            LogConf.LogNfc.D("SetConfigCommand: currentTime="+epoch +" interval=" + interval+" validMinimum="+validMinimum+" validMaximum="+validMaximum);
        }
    }


    public class StartCommand : Command
    {
        public const int LENGTH = 2;

        public StartCommand() : base(Message.Id.START)
        {
        }
    }

    public class GetConfigCommand : Command
    {
        public const int LENGTH = 2;

        public GetConfigCommand() : base(Message.Id.GETCONFIG)
        {
        }
    }

    public class GetMeasurementsCommand : Command
    {
        public const int LENGTH = 4;

        /// <summary>
        /// The offset is sent as 16 bits little-endian, so 300 becomes 0x2C 0x01. Bits above the
        /// low 16 are dropped.
        /// </summary>
        public GetMeasurementsCommand(int offset) : base(Message.Id.GETMEASUREMENTS, LENGTH)
        {
            data[2] = (byte)(offset & 0xFF);
            data[3] = (byte)(offset >> 8 & 0xFF);
        }
    }

    public class GetResponseCommand : Command
    {
        public const int LENGTH = 2;

        public GetResponseCommand() : base(Message.Id.GETRESPONSE)
        {
            data[1] = 0;
        }
    }

    public class GetVersionCommand : Command
    {
        public const int LENGTH = 2;

        public GetVersionCommand() : base(Message.Id.GETVERSION)
        {
        }
    }

    public class MeasureTemperatureCommand : Command
    {
        public const int LENGTH = 3;

        public MeasureTemperatureCommand() : base(Message.Id.MEASURETEMPERATURE, LENGTH)
        {
            data[2] = 7;
        }
    }

    public class mra2_1625_SetConfigCommand : Command
    {
        public const int LENGTH = 13;

        /// <summary>
        /// Handles the time, interval and range the same way as SetConfigCommand, but writes them
        /// into the shorter layout listed below.
        /// </summary>
        public mra2_1625_SetConfigCommand(int interval, int startDelay, int runningTime, int validMinimum, int validMaximum) : base(Message.Id.SETCONFIG, LENGTH)
        {
            // 0   COMMAND_CONFIG
            // 1   tag
            // 2   4 bytes current time epoch LSB..MSB
            // 6   interval
            // 8   LSB..MSB minimum temperature -40..85 degrees
            // 10  LSB..MSB maximum temperature -40..85 degrees
            // 12  logging / not logging

            long epoch = Java.Lang.JavaSystem.CurrentTimeMillis() / 1000;
            data[2] = (byte)((epoch >> 0) & 0xFF);
            data[3] = (byte)((epoch >> 8) & 0xFF);
            data[4] = (byte)((epoch >> 16) & 0xFF);
            data[5] = (byte)((epoch >> 24) & 0xFF);
            interval = Math.Max(0, Math.Min(ushort.MaxValue, interval));
            data[6] = (byte)((interval >> 0) & 0xFF);
            data[7] = (byte)((interval >> 8) & 0xFF);
            if (validMinimum > validMaximum)
            {
                // switch
                int temp = validMinimum;
                validMinimum = validMaximum;
                validMaximum = temp;
            }
            validMinimum = Math.Max((int)Util.MINIMUM_VALID_TEMPERATURE_VALUE, validMinimum);
            data[8] = (byte)((validMinimum >> 0) & 0xFF);
            data[9] = (byte)((validMinimum >> 8) & 0xFF);
            validMaximum = Math.Min((int)Util.MAXIMUM_VALID_TEMPERATURE_VALUE, validMaximum);
            data[10] = (byte)((validMaximum >> 0) & 0xFF);
            data[11] = (byte)((validMaximum >> 8) & 0xFF);
            // Any positive running time sets the flag to 1; zero or a negative value sends 0.
            data[12] = (byte)(runningTime > 0 ? 1 : 0);
            LogConf.LogNfc.D("mra2_1625_SetConfigCommand: epoch="+epoch +" interval=" + interval+" minimum="+validMinimum+" maximum="+validMaximum);
        }
    }
}
