/*
 * Builds a 1029-byte XModem-1K packet: STX, block number and its inverse, 1024 SUB-padded payload
 * bytes, and the CRC-16 of all of them, high byte first at offsets 1027 and 1028.
 */
using System;

namespace MELSAVEL.CSU3.FCT.Controller.XModem.Mode
{
    internal class OneKBuilder : XModemPacketBase, IXModemPacketBuilder
    {
        public OneKBuilder() : base(XModemMode.OneK)
        { }

        public byte[] Create(byte[] dataArray, int index, int length, byte packetNum)
        {
            InitializePayload();

            this._packetArray[SOH_STX_BYTE] = GetHeader();
            this._packetArray[BLOCK_NUM_BYTE] = packetNum;
            this._packetArray[INVERSE_BLOCK_NUM_BYTE] = (byte)(0xFF - packetNum);
            // length must not exceed 1024; a shorter final block keeps the SUB padding written by
            // InitializePayload.
            Array.Copy(dataArray, index, this._packetArray, PAYLOAD_BYTE, length);

            int checkSum = GetCheckSum(this._packetArray, PAYLOAD_BYTE, ONE_K_PAYLOAD_LENGTH);
            this._packetArray[ONE_K_CHECKSUM_BYTE] = (byte)(checkSum >> 8);
            this._packetArray[ONE_K_CHECKSUM_BYTE + 1] = (byte)(checkSum & 0xFF);

            return this._packetArray;
        }
    }
}
