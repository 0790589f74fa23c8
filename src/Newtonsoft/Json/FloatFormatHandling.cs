using System;

namespace Newtonsoft.Json
{
    /// <summary>
    /// Specifies float format handling options when writing special floating point numbers, e.g. <see cref="F:System.Single.NaN"/>,
    /// <see cref="F:System.Single.PositiveInfinity"/> and <see cref="F:System.Single.NegativeInfinity"/> with <see cref="T:JsonTextWriter"/>.
    /// </summary>
    public enum FloatFormatHandling
    {
        /// <summary>
        /// Write special floating point numbers as strings.
        /// If <see cref="F:System.Double.NaN"/> then write <c>NaN</c>, <see cref="F:System.Double.PositiveInfinity"/> then write <c>Infinity</c>,
        /// and <see cref="F:System.Double.NegativeInfinity"/> then write <c>-Infinity</c>.
        /// </summary>
        String,
        /// <summary>
        /// Write special floating point numbers as symbols.
        /// If <see cref="F:System.Double.NaN"/> then write <c>NaN</c>, <see cref="F:System.Double.PositiveInfinity"/> then write <c>Infinity</c>,
        /// and <see cref="F:System.Double.NegativeInfinity"/> then write <c>-Infinity</c>.
        /// Note that this will produce non-valid JSON.
        /// </summary>
        Symbol,
        /// <summary>
        /// Write special floating point numbers as the property's default value.
        /// If the property is a <see cref="T:System.Nullable`1"/> type then it will write <c>null</c>.
        /// If the property has no default value then it will write <c>0.0</c>.
        /// </summary>
        DefaultValue
    }
}
