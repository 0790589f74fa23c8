/*
 * Kinds of YModem reply: one acknowledgement per packet kind, plus CAN, NAK, request and waiting.
 */
namespace MELSAVEL.CSU3.FCT.Controller.YModem
{
    internal enum AcknowledgeType
    {
        ACK_PATHNAME,
        ACK_BODY,
        ACK_EOF,
        ACK_EOT,
        ACK_NULL_PATHNAME,
        CAN,
        NAK,
        Request,
        WaitForResponse
    }
}
