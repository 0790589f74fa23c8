using System;

namespace Newtonsoft.Json.Linq
{
    /// <summary>
    /// Ignore is 0, so by default nulls in merged content leave targets unchanged.
    /// </summary>
    [Flags]
    public enum MergeNullValueHandling
    {
        /// <summary>
        /// The null value is ignored.
        /// </summary>
        Ignore = 0,
        /// <summary>
        /// The null value merged with the target property.
        /// </summary>
        Merge = 1
    }
}
