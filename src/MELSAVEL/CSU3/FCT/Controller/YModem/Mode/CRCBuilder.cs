/*
 * Packet builder fixed to YModem CRC mode: 128-byte payloads behind an SOH header.
 */
namespace MELSAVEL.CSU3.FCT.Controller.YModem.Mode
{
    internal class CRCBuilder : YModemPacketBase, IYModemPacketBuilder
    {
        public CRCBuilder() : base(YModemMode.CRC)
        {
        }
    }
}
