/*
 * Keeps one shared factory, created on the first GetInstance call, that turns an XModem mode into
 * a new packet builder on each CreateBuilder call. CRC, OneK and Normal each map to their own
 * builder class, and any other value gets the Normal builder.
 */
using MELSAVEL.CSU3.FCT.Controller.XModem.Mode;

namespace MELSAVEL.CSU3.FCT.Controller.XModem
{
    internal class XModemPacketFactory
    {
        private static XModemPacketFactory singleton = null;

        private XModemPacketFactory() { }

        public static XModemPacketFactory GetInstance()
        {
            if(singleton == null)
            {
                singleton = new XModemPacketFactory();
            }

            return singleton;
        }

        public IXModemPacketBuilder CreateBuilder(XModemMode mode)
        {
            switch(mode)
            {
                case XModemMode.CRC:
                    return new CRCBuilder();
                case XModemMode.OneK:
                    return new OneKBuilder();
                case XModemMode.Normal:
                    return new NormalBuilder();
                default:
                    return new NormalBuilder();
            }
        }
    }    
}
