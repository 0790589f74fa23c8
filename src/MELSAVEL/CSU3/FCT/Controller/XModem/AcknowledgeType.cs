namespace MELSAVEL.CSU3.FCT.Controller.XModem
{
    /// <summary>
    /// Shares its name with the YModem AcknowledgeType, which adds path-name cases; the namespaces
    /// keep them apart.
    /// </summary>
    internal enum AcknowledgeType
    {
        ACK_BODY,
        ACK_EOF,
        ACK_EOT,
        CAN,
        NAK,
        Request,
        WaitForResponse
    }
}
