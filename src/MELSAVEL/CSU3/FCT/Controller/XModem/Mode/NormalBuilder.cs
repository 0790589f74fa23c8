using System;

namespace MELSAVEL.CSU3.FCT.Controller.XModem.Mode
{
    /// <summary>
    /// Builds 132-byte packets: header, block, complement, 128 data bytes, and a one-byte sum.
    /// </summary>
    internal class NormalBuilder : XModemPacketBase, IXModemPacketBuilder
    {
        public NormalBuilder()
            : base(XModemMode.Normal)
        { }

        public byte[] Create(byte[] dataArray, int index, int length, byte packetNum)
        {
            InitializePayload();

            this._packetArray[0] = GetHeader();
            this._packetArray[1] = packetNum;
            this._packetArray[2] = (byte)(0xFF - packetNum);
            Array.Copy(dataArray, index, this._packetArray, 3, length);
                                    
            int checkSum = GetCheckSum(this._packetArray, 3, 128);
            // The cast keeps only the low 8 bits of the sum, so the checksum is the arithmetic sum
            // mod 256.
            this._packetArray[131] = (byte)checkSum;
            
            return this._packetArray;
        }
    }
}
