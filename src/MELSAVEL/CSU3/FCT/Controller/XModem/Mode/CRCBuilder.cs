using System;

namespace MELSAVEL.CSU3.FCT.Controller.XModem.Mode
{
    /// <summary>
    /// Builds 133-byte CRC packets: header, block number, its complement, 128 data bytes, and the
    /// CRC high byte then low byte.
    /// </summary>
    internal class CRCBuilder : XModemPacketBase, IXModemPacketBuilder
    {
        public CRCBuilder() : base(XModemMode.CRC)
        { }

        public byte[] Create(byte[] dataArray, int index, int length, byte packetNum)
        {
            // The packet array is shared and reused, so each packet overwrites the one returned
            // before it. The caller must send it before calling Create again.
            InitializePayload();

            this._packetArray[0] = GetHeader();
            this._packetArray[1] = packetNum;
            this._packetArray[2] = (byte)(0xFF - packetNum);
            Array.Copy(dataArray, index, this._packetArray, 3, length);

            int checkSum = GetCheckSum(this._packetArray, 3, 128);
            this._packetArray[131] = (byte)(checkSum >> 8);
            this._packetArray[132] = (byte)(checkSum & 0xFF);

            return this._packetArray;
        }
    }
}
