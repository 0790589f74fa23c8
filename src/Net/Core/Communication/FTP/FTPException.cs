/*
 * Delegate for reporting an error message as text, with no sender.
 */
namespace Net.Core.Communication.FTP
{
    public delegate void ExceptionThrownEventHandler(string message);
}
