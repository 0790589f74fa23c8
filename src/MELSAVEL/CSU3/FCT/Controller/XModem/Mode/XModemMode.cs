/*
 * Names the three XModem variants a sender can use: Normal, CRC and OneK.
 */
namespace MELSAVEL.CSU3.FCT.Controller.XModem.Mode
{
    public enum XModemMode
    {
        Normal,
        CRC,
        OneK
    }
}
