namespace Tftp.Net
{
    /// <summary>
    /// Details an error which occured while trasnferring data.
    /// </summary>
    public abstract class TftpTransferError
    {
        /// <summary>
        /// Returns a error description message.
        /// </summary>
        public abstract override string ToString();
    }

    /// <summary>
    /// Command failed with an exception.
    /// </summary>
    public class NetworkError : TftpTransferError
    {
        /// <summary>
        /// The exception which occured.
        /// </summary>
        public System.Exception Exception { get; private set; }

        /// <summary>
        /// Creates a new NetworkError instance.
        /// </summary>
        public NetworkError(System.Exception exception)
        {
            this.Exception = exception;
        }

        /// <summary>
        /// Gives the exception's full text, with its type, message and stack trace.
        /// </summary>
        public override string ToString()
        {
            return this.Exception.ToString();
        }
    }
}
