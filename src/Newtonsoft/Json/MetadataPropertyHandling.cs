namespace Newtonsoft.Json
{
    /// <summary>
    /// With Default, metadata properties after ordinary ones are not read as metadata; ReadAhead
    /// finds them anywhere.
    /// </summary>
    public enum MetadataPropertyHandling
    {
        /// <summary>
        /// Read metadata properties located at the start of a JSON object.
        /// </summary>
        Default,
        /// <summary>
        /// Read metadata properties located anywhere in a JSON object. Note that this setting will impact performance.
        /// </summary>
        ReadAhead,
        /// <summary>
        /// Do not try to read metadata properties.
        /// </summary>
        Ignore
    }
}
