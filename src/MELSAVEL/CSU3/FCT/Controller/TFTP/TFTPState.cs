/*
 * Names the states a TFTP transfer can be in, including read and write requests.
 */
namespace MELSAVEL.CSU3.FCT.Controller.TFTP
{
    /// <summary>
    /// TFTP状态
    /// </summary>
    public enum TFTPState
    {
        ReadRequest,
        Cancelling,
        Error,
        Finished,
        InProgress,
        WriteRequest
    }
}
