/*
 * Builds a 133-byte XModem-CRC packet: SOH, block number and its inverse, 128 SUB-padded payload
 * bytes, then the CRC-16 of the padded payload, high byte first.
 */
using System;

namespace MELSAVEL.CSU3.FCT.Controller.XModem.Mode
{
    internal class CRCBuilder : XModemPacketBase, IXModemPacketBuilder
    {
        public CRCBuilder() : base(XModemMode.CRC)
        { }

        public byte[] Create(byte[] dataArray, int index, int length, byte packetNum)
        {
            InitializePayload();

            this._packetArray[SOH_STX_BYTE] = GetHeader();
            this._packetArray[BLOCK_NUM_BYTE] = packetNum;
            this._packetArray[INVERSE_BLOCK_NUM_BYTE] = (byte)(0xFF - packetNum);
            // length must not exceed 128, or the copy runs into the CRC bytes or past the array.
            Array.Copy(dataArray, index, this._packetArray, PAYLOAD_BYTE, length);

            int checkSum = GetCheckSum(this._packetArray, PAYLOAD_BYTE, CRC_PAYLOAD_LENGTH);
            this._packetArray[CRC_CHECKSUM_BYTE] = (byte)(checkSum >> 8);
            this._packetArray[CRC_CHECKSUM_BYTE + 1] = (byte)(checkSum & 0xFF);

            return this._packetArray;
        }
    }
}
