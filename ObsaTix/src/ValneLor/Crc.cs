/*
 * Computes a CRC-32 one bit at a time with the reflected polynomial 0xEDB88320, starting from all
 * ones and passing each byte through AppendByte.
 */
namespace ValneLor
{
    public class Crc
    {
        private const uint CRC32_POLYNOM = 0xEDB88320;

        public static uint Calc(byte[] payload, int offset, int length)
        {
            uint crc = 0xffffffff;

            for (int i = offset; i < (offset + length); i++)
            {
                AppendByte(out crc, crc, payload[i]);
            }

            return crc;
        }

        public static void AppendByte(out uint crcOut, uint crcIn, byte data)
        {
            crcOut = crcIn ^ data;

            for (int i = 0; i < 8; i++)
            {
                // The mask is all ones when the low bit is 1 (-(1) gives 0xFFFFFFFF) and zero
                // otherwise, so the polynomial is XORed in only then.
                uint maskPolynom = (uint)-(crcOut & (uint)1);
                crcOut = (crcOut >> 1) ^ (CRC32_POLYNOM & maskPolynom);
            }
        }
    }
}
