/*
 * Byte values of the XModem control characters; C and CRC are the same byte, 0x43.
 */
namespace MELSAVEL.CSU3.FCT.Controller.XModem
{
    internal enum XModemControlSymbol : byte
    {
        NUL = 0x00,
        SOH = 0x01,
        STX = 0x02,
        EOT = 0x04,
        ACK = 0x06,
        NAK = 0x15,
        ETB = 0x17,
        CAN = 0x18,
        CTRLZ = 0x1A,  //^Z
        C = 0x43,
        CRC = 0x43//'C'
    }
}
