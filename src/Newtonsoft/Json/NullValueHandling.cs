namespace Newtonsoft.Json
{
    /// <summary>
    /// Include is 0, so nulls are written unless Ignore is chosen.
    /// </summary>
    public enum NullValueHandling
    {
        /// <summary>
        /// Include null values when serializing and deserializing objects.
        /// </summary>
        Include,
        /// <summary>
        /// Ignore null values when serializing and deserializing objects.
        /// </summary>
        Ignore
    }
}
