/*
 * Extended adapter configuration: the general settings, a reserved byte, and a block of bit-timing
 * values.
 */
using System;
using System.Runtime.InteropServices;

namespace Net.Core.Communication.CAN.CANalyst2
{
    [StructLayout(LayoutKind.Sequential)]
    public struct Reference
    {
        public GeneralParameter General;
        public byte Reserved;
        public ReferenceType ReferenceType;
    }
    /// <summary>
    /// Bit-timing block: a 32-bit Baud value followed by seven single-byte values (SJW, BRP, SAM
    /// and the segment settings).
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct ReferenceType
    {
        public UInt32 Baud;
        public byte SJW;
        public byte BRP;
        public byte SAM;
        public byte PhaseSegment2_SEL;
        public byte PropagationSegment;
        public byte PhaseSegment1;
        public byte PhaseSegment2;
    }
}
