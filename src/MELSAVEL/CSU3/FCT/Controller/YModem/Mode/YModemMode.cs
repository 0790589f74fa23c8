/*
 * Names the two YModem variants a sender can use: CRC and OneK.
 */
namespace MELSAVEL.CSU3.FCT.Controller.YModem.Mode
{
    internal enum YModemMode
    {
        CRC,
        OneK
    }
}
