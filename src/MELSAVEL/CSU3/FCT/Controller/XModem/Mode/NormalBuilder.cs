/*
 * Builds a 132-byte classic XModem packet: SOH, block number and its inverse, 128 SUB-padded
 * payload bytes and a one-byte checksum at offset 131.
 */
using System;

namespace MELSAVEL.CSU3.FCT.Controller.XModem.Mode
{
    internal class NormalBuilder : XModemPacketBase, IXModemPacketBuilder
    {
        public NormalBuilder()
            : base(XModemMode.Normal)
        { }

        public byte[] Create(byte[] dataArray, int index, int length, byte packetNum)
        {
            InitializePayload();

            this._packetArray[SOH_STX_BYTE] = GetHeader();
            this._packetArray[BLOCK_NUM_BYTE] = packetNum;
            this._packetArray[INVERSE_BLOCK_NUM_BYTE] = (byte)(0xFF - packetNum);
            Array.Copy(dataArray, index, this._packetArray, PAYLOAD_BYTE, length);
                                    
            int checkSum = GetCheckSum(this._packetArray, PAYLOAD_BYTE, NORM_PAYLOAD_LENGTH);
            // Only the low byte of the sum is kept, so a payload summing to 0x110 stores 0x10.
            this._packetArray[NORM_CHECKSUM_BYTE] = (byte)checkSum;
            
            return this._packetArray;
        }
    }
}
