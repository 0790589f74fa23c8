namespace Tftp.Net
{
    /// <summary>
    /// A stream reader class capable of reading a limited amount of bytes from a source Stream.
    /// </summary>
    internal class TftpStreamReader
    {
        private readonly System.IO.Stream stream;

        /// <summary>
        /// Wraps the given stream; this class never disposes or seeks it.
        /// </summary>
        public TftpStreamReader(System.IO.Stream stream)
        {
            this.stream = stream;
        }

        /// <summary>
        /// Read 2 Bytes and interpret them as a ushort in Network Order.
        /// </summary>
        /// <returns>Two bytes from the stream in host byte order.</returns>
        /// <exception cref="System.IO.IOException">Not enough bytes left to read in the stream.</exception>
        public ushort ReadUInt16()
        {
            // Network order puts the high byte first: bytes 0x01 0x02 give 0x0102, which is 258.
            // ReadByte throws at the end of the stream, so a missing byte is never read as 0xFF.
            var msb = this.ReadByte();
            var lsb = this.ReadByte();

            // Result is in Big Endian!   
            return (ushort)((msb << 8) | lsb);
        }

        /// <summary>
        /// Read the next byte from the stream.
        /// </summary>
        /// <returns>One Byte from the stream.</returns>
        /// <exception cref="System.IO.IOException">Not enough bytes left to read in the stream.</exception>
        public byte ReadByte()
        {
            // Stream.ReadByte returns -1 at end of stream; turning that into an IOException keeps
            // a missing byte from being read as a value.
            var val = this.stream.ReadByte();
            if (val == -1)
                throw new System.IO.IOException();

            return (byte)val;
        }

        /// <summary>
        /// Read the specified number of bytes from the stream.
        /// </summary>
        /// <returns>At maximum {maxBytes} bytes from the stream.</returns>
        /// <exception cref="System.IO.IOException">Not enough bytes left to read in the stream.</exception>
        /// <remarks>Reads until the end of the stream is reached.</remarks>
        public byte[] ReadBytes(int maxBytes)
        {
            // The buffer is sized to maxBytes and then cut to the count actually read. With
            // maxBytes 512 and 100 bytes left the result has 100 bytes; at end of stream it is
            // empty.
            var result = new byte[maxBytes];
            var bytesRead = this.stream.Read(result, 0, result.Length);
            if (bytesRead == -1)
                throw new System.IO.IOException();

            System.Array.Resize(ref result, bytesRead); //trim unused bytes
            return result;
        }
    }
}
