/*
 * Delegate that reports an error message along with the object raising it.
 */
namespace Net.Core.SystemEx
{
    public delegate void ExceptionThrownEventHandler(object sender, string message);
}
