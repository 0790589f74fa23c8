/*
 * Error record with a 32-bit error code followed by three passive-error bytes and one ArLost byte,
 * 8 bytes in sequential layout.
 */
using System;
using System.Runtime.InteropServices;


namespace Net.Core.Communication.CAN.CANalyst2
{
    [StructLayout(LayoutKind.Sequential)]
    public struct ErrorInfo
    {
        public UInt32 ErrorCode;
        public byte PassiveErrorData1;
        public byte PassiveErrorData2;
        public byte PassiveErrorData3;
        public byte ArLostErrorData;

    }
}
