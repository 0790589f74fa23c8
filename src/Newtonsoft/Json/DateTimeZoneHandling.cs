using System;

namespace Newtonsoft.Json
{
    public enum DateTimeZoneHandling
    {
        /// <summary>
        /// Treat as local time. If the <code>DateTime</code> object represents a UTC time, it is converted to local time.
        /// </summary>
        Local,
        /// <summary>
        /// Treat as a UTC. If the <code>DateTime</code> object represents a local time, it is converted to a UTC.
        /// </summary>
        Utc,
        /// <summary>
        /// Treat as a local time if a <see cref="T:System.DateTime"/> is being converted to a string.
        /// If a string is being converted to <see cref="T:System.DateTime"/>, convert to a local time if a time zone is specified.
        /// </summary>
        Unspecified,
        /// <summary>
        /// Keeps the time zone information when converting, so a UTC value stays UTC and a local
        /// value stays local, with no conversion.
        /// </summary>
        RoundtripKind
    }
}
