namespace Newtonsoft.Json
{
    /// <summary>
    /// Default is 0 and leaves non-ASCII and HTML characters unescaped.
    /// </summary>
    public enum StringEscapeHandling
    {
        /// <summary>
        /// Only control characters (e.g. newline) are escaped.
        /// </summary>
        Default,
        /// <summary>
        /// All non-ASCII and control characters (e.g. newline) are escaped.
        /// </summary>
        EscapeNonAscii,
        /// <summary>
        /// HTML (<, >, &, ', ") and control characters (e.g. newline) are escaped.
        /// </summary>
        EscapeHtml
    }
}
