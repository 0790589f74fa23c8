using System.Collections.Generic;

namespace Tftp.Net
{
    /// <summary>
    /// Represents the TFTP option acknowledgement command, which has opcode 6 and carries the
    /// negotiated transfer options.
    /// </summary>
    internal class OptionAcknowledgement : ITftpCommand
    {
        public const ushort OpCode = 6;

        public IEnumerable<TransferOption> Options { get; private set; }

        public OptionAcknowledgement(IEnumerable<TransferOption> options)
        {
            this.Options = options;
        }

        /// <summary>
        /// Double dispatch: calls the visitor's overload for this command type, so the visitor
        /// never has to test the command's type.
        /// </summary>
        public void Visit(ITftpCommandVisitor visitor)
        {
            visitor.OnOptionAcknowledgement(this);
        }
    }
}
