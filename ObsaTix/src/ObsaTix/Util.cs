/*
 * Provides byte helpers for tag data: a little-endian integer decoder and a hex formatter. It also
 * holds temperature constants, including the placeholder value that EvbeDorTag.FixPlaceholders
 * replaces.
 */
using System;
using System.Text;

namespace ObsaTix
{
    public class Util
    {
        public const float MINIMUM_VALID_TEMPERATURE_VALUE = -40;
        public const float MAXIMUM_VALID_TEMPERATURE_VALUE = 85;

        public const float PLACEHOLDER_TEMPERATURE_VALUE = 85.1f;

        /// <summary>
        /// Reads up to four bytes little-endian, treating missing bytes as zero and ignoring extra
        /// ones. For example, 0x01, 0x02 gives 1 + (2 &lt;&lt; 8) = 513, and an empty array gives
        /// 0.
        /// </summary>
        public static int BytesToInt(params byte[] bytes)
        {
            int[] ints = new int[4];

            for (int i = 0; i < Math.Min(bytes.Length, 4); i++)
            {
                ints[i] = bytes[i] >= 0 ? bytes[i] : ((int)bytes[i])+256;
            }

            return ints[0] + (ints[1] << 8) + (ints[2] << 16) + (ints[3] << 24);
        }
       

        public static string BytesToHexString(byte[] bytes, char separator)
        {
            // Null or empty input yields "0" instead of an empty string.
            string ret = "0";
            StringBuilder builder = new StringBuilder();
            if (bytes != null && bytes.Length != 0)
            {
                bool first = true;
                foreach (byte aByte in bytes)
                {
                    if (!first)
                    {
                        // A separator of char 0 joins the bytes with nothing. For example, 0x0A,
                        // 0xFF gives "0A:FF" with ':' and "0AFF" with 0.
                        if (separator != 0)
                        {
                            builder.Append(separator);
                        }
                    }
                    else
                    {
                        first = false;
                    }

                    int v = aByte & 0xFF;
                    builder.Append(v.ToString("X2"));
                }
                ret = builder.ToString();
            }
            return ret;
        }

        public Util()
        {
        }
    }
}
