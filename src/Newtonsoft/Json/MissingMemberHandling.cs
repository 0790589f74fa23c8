namespace Newtonsoft.Json
{
    /// <summary>
    /// Ignore is 0, so unknown JSON properties are dropped silently unless Error is set.
    /// </summary>
    public enum MissingMemberHandling
    {
        /// <summary>
        /// Ignore a missing member and do not attempt to deserialize it.
        /// </summary>
        Ignore,
        /// <summary>
        /// Throw a <see cref="T:Newtonsoft.Json.JsonSerializationException"/> when a missing member is encountered during deserialization.
        /// </summary>
        Error
    }
}
