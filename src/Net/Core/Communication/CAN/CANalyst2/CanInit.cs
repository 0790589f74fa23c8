/*
 * Initialization settings for a CAN channel: acceptance code and mask, filter type, the two timing
 * bytes, and operating mode.
 */
using System;
using System.Runtime.InteropServices;

namespace Net.Core.Communication.CAN.CANalyst2
{
    [StructLayout(LayoutKind.Sequential)]
    public struct CanInit
    {
        public UInt32 AcceptCode;
        public UInt32 AcceptMask;
        public UInt32 Reserved;
        public FilterType FilterType;
        public byte Timing0;
        public byte Timing1;
        public ModeType ModeType;
    }
}
