/*
 * Packet builder fixed to YModem OneK mode: 1024-byte payloads behind an STX header.
 */
namespace MELSAVEL.CSU3.FCT.Controller.YModem.Mode
{
    internal class OneKBuilder : YModemPacketBase, IYModemPacketBuilder
    {
        public OneKBuilder() : base(YModemMode.OneK)
        {
        }
    }
}
