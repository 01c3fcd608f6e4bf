using System;
using System.Text;

namespace JALRATO.Services
{
    /// <summary>
    /// Module for computing CRC32 checksums.
    /// </summary>
    public class CRC32
    {
        #region "Properties and Variables"
        /// <summary>
        /// Filled once by the static constructor before first use, and only read afterwards.
        /// </summary>
        private static uint[] table;
        #endregion

        static CRC32()
        {
            // Reversed bit order form of the standard CRC-32 polynomial, the one zip and gzip use.
            uint poly = 0xedb88320;
            table = new uint[256];
            uint temp = 0;
            for (uint i = 0; i < table.Length; i++)
            {
                temp = i;
                for (int j = 8; j >= 1; j--)
                {
                    if ((temp & 1) == 1u)
                    {
                        temp = (temp >> 1) ^ poly;
                    }
                    else
                    {
                        temp >>= 1;
                    }
                }
                table[i] = temp;
            }
        }

        #region "Methods"
        /// <summary>
        /// Creates a CRC32 checksum for the given byte array. 
        /// </summary>
        /// <param name="bytes"></param>
        /// <returns></returns>
        public static uint ComputeChecksum(byte[] bytes)
        {
            // Starting at all ones and inverting at the end gives the standard CRC-32: "123456789"
            // yields 0xCBF43926, and an empty array yields 0.
            uint crc = 0xFFFFFFFF;
            for (int i = 0; i < bytes.Length; i++)
            {
                // Masking to the low byte keeps the value within 0 to 255, so ToByte cannot throw.
                byte index = Convert.ToByte((crc & 0xFF) ^ bytes[i]);
                crc = (crc >> 8) ^ table[index];
            }
            return ~crc;
        }

        /// <summary>
        /// Converts a string to a byte array, calculates the CRC32 checksum, and returns it. 
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        public static uint ComputeChecksum(string text)
        {
            return ComputeChecksum(Encoding.UTF8.GetBytes(text));
        }
        #endregion
    }
}
