using System.Collections.Generic;

namespace Tftp.Net
{
    /// <summary>
    /// Holds the fields that read and write requests share. The opcode passed in by each derived
    /// request tells the two kinds apart.
    /// </summary>
    internal abstract class ReadOrWriteRequest
    {
        private readonly ushort opCode;

        public string Filename { get; private set; }
        public TftpTransferMode Mode { get; private set; }
        public IEnumerable<TransferOption> Options { get; private set; }

        /// <summary>
        /// Stores the arguments as given, without validating or copying them. The Options sequence
        /// is kept by reference.
        /// </summary>
        protected ReadOrWriteRequest(ushort opCode, string filename, TftpTransferMode mode, IEnumerable<TransferOption> options)
        {
            this.opCode = opCode;
            this.Filename = filename;
            this.Mode = mode;
            this.Options = options;
        }
    }
}
