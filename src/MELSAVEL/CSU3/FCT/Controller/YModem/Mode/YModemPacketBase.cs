/*
 * Builds YModem packets into one reusable buffer sized by mode: 133 bytes for CRC with a 128-byte
 * payload, or 1029 bytes for OneK with a 1024-byte payload. Each packet is a header byte, the
 * block number, its inverse, the payload and a two-byte CRC16 written high byte first. SetFileInfo
 * must run before CreatePathName, which writes block 0 with the NUL-terminated name and size.
 * CreateBody writes a numbered data block padded with CTRLZ, and CreateNullPathName writes an
 * empty block 0. Each Create method except CreateEOT overwrites and returns the same array, so the
 * caller must send or copy it before the next call on that builder.
 */
using MELSAVEL.CSU3.FCT.Controller.XModem;
using MELSAVEL.CSU3.FCT.Controller.XModem.Mode;
using System;
using System.Text;

namespace MELSAVEL.CSU3.FCT.Controller.YModem.Mode
{
    internal class YModemPacketBase
    {
        protected const int CRC_PAYLOAD_LENGTH = 128;
        protected const int CRC_CHECKSUM_LENGTH = 2;
        /// <summary>
        /// 3 header bytes + 128 payload + 2 CRC = 133.
        /// </summary>
        protected const int CRC_PACKET_LENGTH = 133;
        protected const int ONE_K_PAYLOAD_LENGTH = 1024;
        protected const int ONE_K_CHECKSUM_LENGTH = 2;
        /// <summary>
        /// 3 header bytes + 1024 payload + 2 CRC = 1029.
        /// </summary>
        protected const int ONE_K_PACKET_LENGTH = 1029;

        protected const int SOH_STX_BYTE = 0;
        protected const int BLOCK_NUM_BYTE = 1;
        protected const int INVERSE_BLOCK_NUM_BYTE = 2;
        protected const int PAYLOAD_BYTE = 3;
        /// <summary>
        /// 3 + 128: the CRC sits right after the payload.
        /// </summary>
        protected const int CRC_CHECKSUM_BYTE = 131;
        /// <summary>
        /// 3 + 1024 = 1027.
        /// </summary>
        protected const int ONE_K_CHECKSUM_BYTE = 1027;

        protected string _fileName;
        /// <summary>
        /// Held as decimal text, the form it takes inside block 0.
        /// </summary>
        protected string _fileSize;

        private int _packetLength;
        protected byte[] _packetArray;
        protected int _payloadLength;
        protected int _beginCheckSumByte;

        protected YModemMode _mode;

        public int PayloadSize
        {
            get
            {
                return _payloadLength;
            }
        }

        public YModemPacketBase(YModemMode mode)
        {
            _mode = mode;
            // Every mode other than CRC takes the 1K sizes.
            _payloadLength = (_mode == YModemMode.CRC) ? CRC_PAYLOAD_LENGTH : ONE_K_PAYLOAD_LENGTH;
            _packetLength = (_mode == YModemMode.CRC) ? CRC_PACKET_LENGTH : ONE_K_PACKET_LENGTH;
            _packetArray = new byte[_packetLength];
            _beginCheckSumByte = (_mode == YModemMode.CRC) ? CRC_CHECKSUM_BYTE : ONE_K_CHECKSUM_BYTE;
        }

        public byte[] CreatePathName()
        {
            // Filling with NUL first wipes any earlier body data from the shared buffer, and it
            // leaves zero padding after the size string.
            InitializePayload(XModemControlSymbol.NUL);

            // A missing name or size throws here, with the payload already cleared.
            if (string.IsNullOrEmpty(_fileName) || string.IsNullOrEmpty(_fileSize))
            {
                throw new Exception("Lose file profile.");
            }
            // Name and size each end in a zero byte. For example, "a.bin" and 2048 give 11 bytes
            // from offset 3. Non-ASCII characters become '?'. If the name and size together are
            // longer than the payload, Array.Copy throws.
            byte[] fileNameByte = Encoding.ASCII.GetBytes(_fileName + "\0");
            byte[] fileSizeByte = Encoding.ASCII.GetBytes(_fileSize + "\0");

            _packetArray[SOH_STX_BYTE] = GetHeaderCode();
            _packetArray[BLOCK_NUM_BYTE] = 0X00;
            _packetArray[INVERSE_BLOCK_NUM_BYTE] = 0XFF;
            Array.Copy(fileNameByte, 0, _packetArray, PAYLOAD_BYTE, fileNameByte.Length);
            Array.Copy(fileSizeByte, 0, _packetArray, PAYLOAD_BYTE + fileNameByte.Length, fileSizeByte.Length);

            // The CRC covers only the payload, not the header or the block numbers.
            int checkSum = GetCheckSum(_packetArray, PAYLOAD_BYTE, _payloadLength);
            // High byte first: a CRC of 0x1A2B is stored as 0x1A and then 0x2B.
            _packetArray[_beginCheckSumByte] = (byte)(checkSum >> 8);
            _packetArray[_beginCheckSumByte + 1] = (byte)(checkSum & 0xFF);

            return _packetArray;
        }

        public byte[] CreateBody(byte[] dataArray, int index, int length, byte blockNum)
        {
            // CTRLZ pads a short last block. For example, a length of 300 in 1K mode leaves 724
            // pad bytes.
            InitializePayload(XModemControlSymbol.CTRLZ);

            _packetArray[SOH_STX_BYTE] = GetHeaderCode();
            _packetArray[BLOCK_NUM_BYTE] = blockNum;
            // 0xFF minus n is the one's complement; block 3 gives 0xFC.
            _packetArray[INVERSE_BLOCK_NUM_BYTE] = (byte)(0XFF - blockNum);
            // length must not exceed PayloadSize, and index+length must lie inside dataArray, or
            // Array.Copy throws.
            Array.Copy(dataArray, index, _packetArray, PAYLOAD_BYTE, length);

            int checkSum = GetCheckSum(_packetArray, PAYLOAD_BYTE, _payloadLength);
            _packetArray[_beginCheckSumByte] = (byte)(checkSum >> 8);
            _packetArray[_beginCheckSumByte + 1] = (byte)(checkSum & 0XFF);

            return _packetArray;
        }

        public byte[] CreateEOT()
        {
            // A single EOT byte in a new array, so the shared buffer is left as it is.
            return new byte[] { (byte)XModemControlSymbol.EOT };
        }

        public byte[] CreateNullPathName()
        {
            // An all-NUL block 0, which YModem uses to say that no more files follow.
            InitializePayload(XModemControlSymbol.NUL);

            _packetArray[SOH_STX_BYTE] = GetHeaderCode();
            _packetArray[BLOCK_NUM_BYTE] = 0X00;
            _packetArray[INVERSE_BLOCK_NUM_BYTE] = 0XFF;

            int checkSum = GetCheckSum(_packetArray, PAYLOAD_BYTE, _payloadLength);
            _packetArray[_beginCheckSumByte] = (byte)(checkSum >> 8);
            _packetArray[_beginCheckSumByte + 1] = (byte)(checkSum & 0XFF);

            return _packetArray;
        }

        public void SetFileInfo(string fileName, long fileSize)
        {
            _fileName = fileName;
            _fileSize = fileSize.ToString();
        }

        private byte GetHeaderCode()
        {
            // SOH for CRC mode, STX for OneK.
            return (_mode == YModemMode.OneK) ? (byte)XModemControlSymbol.STX : (byte)XModemControlSymbol.SOH;
        }

        private int GetCheckSum(byte[] dataArray, int index, int length)
        {
            return CRC16.Calculate(dataArray, index, length);
        }

        /// <summary>
        /// Touches only the payload; the header and CRC bytes are rewritten by each Create method.
        /// </summary>
        private void InitializePayload(XModemControlSymbol symbol)
        {
            for (int i = 0; i < this._payloadLength; i++)
            {
                this._packetArray[PAYLOAD_BYTE + i] = (byte)symbol;
            }
        }
    }
}
