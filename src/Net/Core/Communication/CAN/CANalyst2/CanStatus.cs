/*
 * Pack = 1 status record holding eight single-byte register values and a reserved UInt32, 12 bytes
 * in all with no padding.
 */
using System;
using System.Runtime.InteropServices;

namespace Net.Core.Communication.CAN.CANalyst2
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct CanStatus
    {
        public byte ErrorInterrupt;
        public byte ModeRegister;
        public byte StatusRegister;
        public byte AlCaptureRegister;
        public byte EcCaptureRegister;
        public byte EwLimitRegister;
        public byte ReCounterRegister;
        public byte TeCounterRegister;
        public UInt32 Reserved;
    }
}
