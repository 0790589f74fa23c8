namespace Newtonsoft.Json
{
    /// <summary>
    /// IsoDateFormat is 0 and applies when nothing else is chosen.
    /// </summary>
    public enum DateFormatHandling
    {
        /// <summary>
        /// Dates are written in the ISO 8601 format, e.g. <code>"2012-03-21T05:40Z"</code>.
        /// </summary>
        IsoDateFormat,
        /// <summary>
        /// Dates are written in the Microsoft JSON format, e.g. <code>"\/Date(1198908717056)\/"</code>.
        /// </summary>
        MicrosoftDateFormat
    }
}
