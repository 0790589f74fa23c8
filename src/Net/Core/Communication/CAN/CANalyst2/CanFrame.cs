/*
 * Unsafe, sequential CAN frame struct; its fixed buffers keep Data's 8 bytes and Reserved's 3
 * inline, so the struct needs no array marshalling.
 */
using System;
using System.Runtime.InteropServices;

namespace Net.Core.Communication.CAN.CANalyst2
{
    [StructLayout(LayoutKind.Sequential)]
    public unsafe struct CanFrame
    {
        public UInt32 ID;

        public UInt32 TimeStamp;
        public byte TimeStampEnable;
        public byte SendType;
        public byte RemoteEnable;
        public byte ExternEnable;
        public byte DataLength;

        public fixed byte Data[8];

        public fixed byte Reserved[3];
    }

}
