using System;
using System.Text;

namespace ValneLor
{
    /// <summary>
    /// Filter the packages by smart phone: 
    /// 1. Use NFC to wake up EvbeDor released the packages in order. Package Footer sent at before RF stopped.
    /// 2. EvbeDor starts logger by either timer or OUT.
    /// 3. Config packet sent. Start logging in intervall 
    /// </summary>
    public class AutoLogFooter
    {
        //Bytes      Value                  Description
        //   0       0x7E
        //  1-2      S               packet size in bytes without response and crc footer bytes
        //  3-6      0xFF00FACE      FOOTER_MAGIC  - Can be used to check a complete transfer
        //  7-10     version value   1
        // 11-58
        //uint32 startTime              Point in time when EvbeDor gets started. 
        //uint32 currentTime            EvbeDor clock to calculate time offset. 
        //uint32 offset                 INT_MAX to indicate no data, otherwise sample offset (0 = first sample)
        //uint32 count                  Number of temperature samples returned
        //uint32 count_total            Total number of temperature samples stored and ready to grab by MRI
        //int16 atteinedMaximum         Maximum attained temperature in 10th°C
        //int16 atteinedMinimum         Minimum attained temperature in 10th°C
        //unit16 interval               Sample rate in seconds
        //unit32 runningtime            uint16_max if eternal
        //unit32 actual startdelay      Still unsure.
        //unit32 status                 See StatusPoint
        //unit32 count_max              Absolete, not filled in v1. Packet Count
        //unit32 logger_time            Logger started time
        // 59-66
        //byte[4] crc32Packet        Cyclic Redundancy Check (CRC) over response payload provided by decoder for protection against packet corruption. Polynomial: 0x4C11DB7, initial value: 0, xor-out value: 0, reflected output. Calculated only over the respsonse payload for early failing on unpack. 
        //byte[4] crc32Response        Cyclic Redundancy Check (CRC) over complete response. Polynomial: 0x4C11DB7, initial value: 0, xor-out value: 0, reflected output. Plus 0x7E header
        
        public uint Magic { get; private set; }
        /// <summary>
        /// Parse rejects every value but 1.
        /// </summary>
        public uint ProtocolVersion { get; private set; }
        /// First timestamp of series (Time of AutoLogging)
        public uint StartTime { get; private set; }
        /// Current timestamp of device (We use this later to correct logging time)
        public uint CurrentTime { get; private set; }
        /// If memory has been overwritten this gives the index in the flash
        public uint Offset { get; private set; }
        /// Number of measurements in this packet (max 42)
        public uint CountPacket { get; private set; }
        /// Total number of measurements 
        public uint CountTotal { get; private set; }
        /// Highest measured temperature in this series
        public Int16 AtteinedMaximum { get; private set; }
        /// Lowest measured temperature in this series
        public Int16 AtteinedMinimum { get; private set; }
        /// Logging interval in seconds
        public UInt16 Interval { get; private set; }
        /// Running time
        public uint RunningTime { get; private set; }
        /// Delay in sart of logging measurements
        public uint StartDelay { get; private set; }
        /// Bitfield with current status events in evbeDor. If it reads events.Logging the ID is currently logging measurements. 
        public uint Status { get; private set; }
        /// Maximim packets to be expected to transmitn all data 
        public uint MaxPacketCount { get; private set; }
        /// Logger is timestamped
        public uint LoggingTime { get; private set; }
        /// CRC Footer 
        public uint Crc32Packet { get; private set; }
        public uint Crc32Footer { get; private set; }

        public override string ToString()
        {
            var sb = new StringBuilder();
            // Magic is not listed; Parse only keeps footers whose Magic equals 0xFF00FACE.
            sb.AppendLine($"ProtocolVersion: {ProtocolVersion}");
            sb.AppendLine($"StartTime: {StartTime}");
            sb.AppendLine($"CurrentTime: {CurrentTime}");
            sb.AppendLine($"Offset: {Offset}");
            sb.AppendLine($"CountPacket: {CountPacket}");
            sb.AppendLine($"CountTotal: {CountTotal}");
            sb.AppendLine($"AtteinedMaximum: {AtteinedMaximum}");
            sb.AppendLine($"AtteinedMinimum: {AtteinedMinimum}");
            sb.AppendLine($"Interval: {Interval}");
            sb.AppendLine($"RunningTime: {RunningTime}");
            sb.AppendLine($"StartDelay: {StartDelay}");
            sb.AppendLine($"Status: {Status}");
            sb.AppendLine($"MaxPacketCount: {MaxPacketCount}");
            sb.AppendLine($"LoggingTime: {LoggingTime}");
            sb.AppendLine($"Crc32Footer: 0x{Crc32Footer:X08}");
            sb.AppendLine($"Crc32Packet: 0x{Crc32Packet:X08}");
            return sb.ToString();
        }

        /// <summary>
        /// Checks run in order: size, magic, version, exact length, then CRC. Any failure throws,
        /// so a returned footer has passed all of them.
        /// </summary>
        public static AutoLogFooter Parse(byte[] payload)
        {
            if (payload == null)
                throw new NullReferenceException("payload cannot be null");

            // Twelve bytes at minimum, so magic (bytes 3-6) and version (bytes 7-10) can be read
            // before the exact length is known.
            if (payload.Length < 3 + 4 + 4 + 1)
                throw new System.Exception("Payload size too small");

            AutoLogFooter footer = new AutoLogFooter();
            // OKAY here, this is a long to parse by hand. Copy paste from the documentation please! 
            footer.Magic = BitConverter.ToUInt32(payload, 3);
            // BitConverter uses host byte order, so the magic and every field below decode
            // correctly only when the host order matches the sender's.
            if (footer.Magic != 0xFF00FACE)
                throw new Exception("Magic mismatch");

            footer.ProtocolVersion = BitConverter.ToUInt32(payload, 7);
            // Only version 1 is known. It demands exactly 67 bytes (3+4+4+48+4+4), so extra or
            // missing bytes throw before any field is read.
            if (footer.ProtocolVersion == 1)
            {
                // We only have protocol version 1; If there is an update that includes a change we will
                // need to adapt here. 
                if (payload.Length != 3 + 4 + 4 + 48 + 4 + 4) // Strict length made here: No appendix allowed here
                    throw new Exception("Wrong payload size");
                footer.StartTime = BitConverter.ToUInt32(payload, 11);
                footer.CurrentTime = BitConverter.ToUInt32(payload, 15);
                footer.Offset = BitConverter.ToUInt32(payload, 19);
                footer.CountPacket = BitConverter.ToUInt32(payload, 23);
                footer.CountTotal = BitConverter.ToUInt32(payload, 27);
                // Temperatures are signed tenths of a degree: 253 means 25.3, -15 means -1.5.
                footer.AtteinedMaximum = BitConverter.ToInt16(payload, 31);
                footer.AtteinedMinimum = BitConverter.ToInt16(payload, 33);
                footer.Interval = BitConverter.ToUInt16(payload, 35);
                // Bytes 37-38 after Interval are not read; RunningTime starts at 39 and the rest
                // follow in four-byte steps up to byte 66.
                footer.RunningTime = BitConverter.ToUInt32(payload, 39);
                footer.StartDelay = BitConverter.ToUInt32(payload, 43);
                footer.Status = BitConverter.ToUInt32(payload, 47);
                footer.MaxPacketCount = BitConverter.ToUInt32(payload, 51);
                footer.LoggingTime = BitConverter.ToUInt32(payload, 55);
                footer.Crc32Packet = BitConverter.ToUInt32(payload, 59);
                footer.Crc32Footer = BitConverter.ToUInt32(payload, 63);
            }
            else
                throw new Exception($"Protocol version {footer.ProtocolVersion} not supported");

            // Covers bytes 3 to Length-5: for 67 bytes that is 60 bytes, from Magic through
            // Crc32Packet. It leaves out the 3-byte header and Crc32Footer itself.
            uint calc = Crc.Calc(payload, 3, payload.Length - 4 - 3);
            if (calc != footer.Crc32Footer)
                throw new Exception($"Crc mismatch. Received 0x{footer.Crc32Footer:X8} calculated 0x{calc:X8}");

            return footer;
        }
    }
}
