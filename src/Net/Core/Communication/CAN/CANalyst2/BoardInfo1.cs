/*
 * Alternative board information layout, packed to 1 byte so no padding appears between fields;
 * compared with BoardInfo it has shorter serial and type arrays, an explicit Reserved byte and a
 * USB serial array.
 */
using System;
using System.Runtime.InteropServices;

namespace Net.Core.Communication.CAN.CANalyst2
{
    /// <summary>
    /// With Pack = 1, each field starts right after the previous one: 5 ushorts (10 bytes) + 2
    /// bytes + 8 + 16 + 4 gives exactly 40 bytes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct BoardInfo1
    {
        public UInt16 HardwareVersion;
        public UInt16 FirmwareVersion;
        public UInt16 DriverVersion;
        public UInt16 InVersion;
        public UInt16 IrqNumber;
        public byte CanNumber;
        public byte Reserved;

        [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = 8, ArraySubType = UnmanagedType.U1)]
        public byte[] SerialNumberArray;

        [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = 16, ArraySubType = UnmanagedType.U1)]
        public byte[] HardwareTypeArray;


        [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = 4, ArraySubType = UnmanagedType.U1)]
        public byte[] UsbSerialArray;
    }
}
