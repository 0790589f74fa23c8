/*
 * Holds the packet layout shared by the XModem builders. The constructor picks payload and packet
 * sizes from the mode and allocates a single packet buffer, and the builders fill it through the
 * header, padding and checksum helpers. Each Create call reuses that same buffer, so a returned
 * packet is overwritten by the next one.
 */
namespace MELSAVEL.CSU3.FCT.Controller.XModem.Mode
{
    internal class XModemPacketBase
    {
        protected const int NORM_PAYLOAD_LENGTH = 128;
        protected const int CRC_PAYLOAD_LENGTH = 128;
        protected const int ONE_K_PAYLOAD_LENGTH = 1024;
        protected const int NORM_CHECKSUM_LENGTH = 1;
        protected const int CRC_CHECKSUM_LENGTH = 2;
        protected const int ONE_K_CHECKSUM_LENGTH = 2;
        /// <summary>
        /// The 3 covers the header byte, the block number and the inverse block number, giving 132,
        /// 133 and 1029 bytes.
        /// </summary>
        protected const int NORM_PACKET_LENGTH = NORM_PAYLOAD_LENGTH + NORM_CHECKSUM_LENGTH + 3;
        protected const int CRC_PACKET_LENGTH = CRC_PAYLOAD_LENGTH + CRC_CHECKSUM_LENGTH + 3;
        protected const int ONE_K_PACKET_LENGTH = ONE_K_PAYLOAD_LENGTH + ONE_K_CHECKSUM_LENGTH + 3;

        protected const int SOH_STX_BYTE = 0;
        protected const int BLOCK_NUM_BYTE = 1;
        protected const int INVERSE_BLOCK_NUM_BYTE = 2;
        protected const int PAYLOAD_BYTE = 3;
        /// <summary>
        /// The checksum offset is 3 + 128; the CRC packet puts its two bytes at 131 and 132.
        /// </summary>
        protected const int NORM_CHECKSUM_BYTE = 131;
        protected const int CRC_CHECKSUM_BYTE = NORM_CHECKSUM_BYTE;
        protected const int ONE_K_CHECKSUM_BYTE = PAYLOAD_BYTE + ONE_K_PAYLOAD_LENGTH;

        protected XModemMode _mode;
        protected byte[] _packetArray;
        private int _payloadLength;
        private int _packetLength;

        public int PayloadSize
        {
            get { return this._payloadLength; }
        }

        public XModemPacketBase(XModemMode mode)
        {
            this._mode = mode;
            // Normal and CRC get 128 bytes; every other mode, OneK included, gets 1024.
            this._payloadLength = (mode == XModemMode.Normal) ? NORM_PAYLOAD_LENGTH : ((mode == XModemMode.CRC) ? CRC_PAYLOAD_LENGTH : ONE_K_PAYLOAD_LENGTH);
            this._packetLength = (mode == XModemMode.Normal) ? NORM_PACKET_LENGTH : ((mode == XModemMode.CRC) ? CRC_PACKET_LENGTH : ONE_K_PACKET_LENGTH);
            this._packetArray = new byte[this._packetLength];
        }

        public byte[] CreateEOT()
        { // End of transmission
            return new byte[] { (byte)AcknowledgeType.EOT };
        }

        /// <summary>
        /// Filling with SUB pads a short last block, and the checksum covers that padding too.
        /// </summary>
        protected void InitializePayload()
        { // Initialize payload
            for (int i = 0; i < this._payloadLength; i++)
            {
                this._packetArray[(PAYLOAD_BYTE + i)] = (byte)AcknowledgeType.SUB;
            }
        }

        protected byte GetHeader()
        {
            // STX marks 1024-byte blocks and SOH marks 128-byte blocks.
            return (this._mode == XModemMode.OneK) ? (byte)XModemControlSymbol.STX : (byte)XModemControlSymbol.SOH;
        }

        /// <summary>
        /// Normal returns the plain sum, which the builder truncates to one byte; CRC and OneK both
        /// use the CRC-16.
        /// </summary>
        protected int GetCheckSum(byte[] dataArray, int index, int length)
        {
            int result = 0;
            if (this._mode == XModemMode.Normal)
            {
                for (int i = 0; i < length; i++)
                {
                    result = result + dataArray[index + i];
                }
            }
            else if (this._mode == XModemMode.CRC)
            {
                result = CRC16.Calculate(dataArray, index, length);
            }
            else
            {
                result = CRC16.Calculate(dataArray, index, length);
            }
            return result;
        }
    }
}
