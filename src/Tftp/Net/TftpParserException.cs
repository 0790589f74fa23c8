using System;

namespace Tftp.Net
{
    /// <summary>
    /// Marked Serializable so it can be serialized like other .NET exceptions.
    /// </summary>
    [Serializable]
    internal class TftpParserException : Exception
    {
        public TftpParserException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Wraps the original exception as the inner exception under a fixed message.
        /// </summary>
        public TftpParserException(Exception e)
            : base("Error while parsing message.", e)
        {
        }
    }
}
