/*
 * Sequential-layout struct for board information exchanged with native code; the serial number and
 * hardware type are held as fixed-size inline byte arrays.
 */
using System;
using System.Runtime.InteropServices;

namespace Net.Core.Communication.CAN.CANalyst2
{
    [StructLayout(LayoutKind.Sequential)]
    public struct BoardInfo
    {
        public UInt16 HardwareVersion;
        public UInt16 FirmwareVersion;
        public UInt16 DriverVersion;
        public UInt16 InVersion;
        public UInt16 IrqNumber;
        public byte CanNumber;

        /// <summary>
        /// ByValArray places exactly 20 bytes inline in the struct instead of a pointer; the fields
        /// total 75 bytes, and with default packing the 2-byte alignment of the ushorts rounds the
        /// marshalled size up to 76.
        /// </summary>
        [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = 20, ArraySubType = UnmanagedType.U1)]
        public byte[] SerialNumberArray;

        [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = 40, ArraySubType = UnmanagedType.U1)]
        public byte[] HardwareTypeArray;

        [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = 4, ArraySubType = UnmanagedType.U1)]
        public byte[] Reserved;
    }
}
