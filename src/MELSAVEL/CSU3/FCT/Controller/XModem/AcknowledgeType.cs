namespace MELSAVEL.CSU3.FCT.Controller.XModem
{
    /// <summary>
    /// Shares its name with the YModem AcknowledgeType, which adds path-name cases; the namespaces
    /// keep them apart.
    /// </summary>
    internal enum AcknowledgeType
    {
        None = 0,
        // The members that stand for wire bytes carry those bytes (as XModemControlSymbol has
        // them); the other states lie above any byte value.
        ACK = 0x06,
        C = 0x43,
        EOT = 0x04,
        SUB = 0x1A,
        ACK_BODY = 0x100,
        ACK_EOF,
        ACK_EOT,
        CAN = 0x18,
        NAK = 0x15,
        Request = 0x103,
        WaitForResponse
    }
}
