/*
 * Contract for building XModem packets, both data packets cut from a slice of a buffer and the EOT
 * packet.
 */
namespace MELSAVEL.CSU3.FCT.Controller.XModem.Mode
{
    internal interface IXModemPacketBuilder
    {
        int PayloadSize { get; }

        byte[] Create(byte[] dataArray, int index, int length, byte packetNum);
        byte[] CreateEOT();
    }
}
