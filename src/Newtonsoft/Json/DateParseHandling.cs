using System;

namespace Newtonsoft.Json
{
    public enum DateParseHandling
    {
        /// <summary>
        /// Dates are not parsed when reading JSON.
        /// </summary>
        None,
        /// <summary>
        /// Dates are parsed to <code>DateTime</code> when reading JSON.
        /// </summary>
        DateTime,
#if !(NETFX_CORE || PORTABLE || DNXCORE50 || PORTABLE40)
        /// <summary>
        /// Dates are parsed to <code>DateTimeOffset</code> when reading JSON.
        /// </summary>
        DateTimeOffset
#endif
    }
}
