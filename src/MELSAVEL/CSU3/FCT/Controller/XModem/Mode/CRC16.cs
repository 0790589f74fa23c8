/*
 * Computes the 16-bit CRC for XModem CRC and 1K packets, one bit at a time, with polynomial 0x1021
 * and a zero start value.
 */
using System;

namespace MELSAVEL.CSU3.FCT.Controller.XModem.Mode
{
    internal class CRC16
    {
        public static UInt16 Calculate(byte[] dataArray, int offset, int length)
        {
            uint i = 0;
            UInt16 crc = 0;

            for (i = 0; i < length; i++)
            {
                crc = UpdateCRC16(crc, dataArray[i + offset]);
            }

            //One more iteration with 0
            crc = UpdateCRC16(crc, 0);
            crc = UpdateCRC16(crc, 0);

            return crc;
        }

        private static UInt16 UpdateCRC16(UInt16 crcIn, byte data)
        {
            uint crc = crcIn;
            // The 0x100 marker travels up with the data. After exactly 8 shifts it reaches bit 16
            // and ends the loop, and each shift feeds the next data bit, most significant first,
            // into the CRC.
            uint bits = data | 0x100u;

            do
            {
                crc <<= 1;
                bits <<= 1;
                if ((bits & 0x100) == 0x100)
                {
                    ++crc;
                }

                if ((crc & 0x10000) == 0x10000)
                {
                    crc ^= 0x1021u;
                }
            }
            while ((bits & 0x10000) != 0x10000);

            return (UInt16)crc;
        }
    }
}
