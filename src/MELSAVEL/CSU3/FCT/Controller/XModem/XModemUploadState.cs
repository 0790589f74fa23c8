/*
 * Names the states an XModem upload can report: waiting for a request, sending and awaiting
 * replies, timeouts, failed retries, cancel and finish.
 */
namespace MELSAVEL.CSU3.FCT.Controller.XModem
{
    public enum XModemUploadState
    {
        Cancel,
        EOT,
        Finish,
        GotResponse,
        Idle,
        OverRange,
        RetryFailed,
        TransmitAndWaitForResponse,
        Uploading,
        WaitForRequest,
        WaitForRequestTimeout,
        WaitForResponseTimeout
    }
}
