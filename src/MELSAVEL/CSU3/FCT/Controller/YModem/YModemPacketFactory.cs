/*
 * Keeps one shared factory, created on the first GetInstance call, that returns a new YModem
 * builder for each request. CRC gives the 128-byte builder; OneK and any other value give the
 * 1024-byte builder.
 */
using MELSAVEL.CSU3.FCT.Controller.YModem.Mode;

namespace MELSAVEL.CSU3.FCT.Controller.YModem
{
    internal class YModemPacketFactory
    {
        private static YModemPacketFactory singleton = null;

        private YModemPacketFactory() { }

        public static YModemPacketFactory GetInstance()
        {
            if(singleton == null)
            {
                singleton = new YModemPacketFactory();
            }

            return singleton;
        }

        public IYModemPacketBuilder CreateBuilder(YModemMode mode)
        {
            switch(mode)
            {
                case YModemMode.CRC:
                    return new CRCBuilder();
                case YModemMode.OneK:
                    return new OneKBuilder();
                default:
                    return new OneKBuilder();
            }
        }
    }
}
