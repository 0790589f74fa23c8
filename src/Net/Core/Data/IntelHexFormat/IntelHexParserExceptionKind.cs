/*
 * Reasons an Intel HEX parse can fail, with UNKNOWN for any other failure.
 */
namespace Net.Core.Data.IntelHexFormat
{
    public enum IntelHexParserExceptionKind
    {
        INVALID_LINE,
        MISSING_START_CODE,
        UNSUPPORTED_RECORD_TYPE,
        INVALID_CHECKSUM,
        UNKNOWN
    }
}
