using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Net.Core.Communication.CAN.CANalyst2
{
    /// <summary>
    /// Native layout totals 24 bytes: 4 + 4 + 5 flag bytes + 8 data + 3 reserved.
    /// </summary>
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

        /// <summary>
        /// Size = 8 reserves eight bytes; bytes after the first are reached by pointer from
        /// FixedElementField.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Size = 8)]
        [UnsafeValueType]
        public struct bj
        {
            public byte FixedElementField;
        }

        public bj Data;

        [StructLayout(LayoutKind.Sequential, Size = 3)]
        [UnsafeValueType]
        public struct bk
        {
            public byte FixedElementField;
        }

        public bk Reserved;
    }

}
