/*
 * General CAN settings in sequential layout; ModeType and FilterType are byte enums, so two
 * padding bytes come before the aligned AcceptCode.
 */
using System;
using System.Runtime.InteropServices;

namespace Net.Core.Communication.CAN.CANalyst2
{
    [StructLayout(LayoutKind.Sequential)]
    public struct GeneralParameter
    {
        public ModeType ModeType;
        public FilterType FilterType;
        public UInt32 AcceptCode;
        public UInt32 AcceptMask;
        public BaudRateType BaudRateType;
        public byte Timing0;
        public byte Timing1;
        public byte CanRxEnable;
        public byte UartBauD;
    }
}
