namespace Newtonsoft.Json
{
    /// <summary>
    /// Error is 0, so a self-referencing object throws unless Ignore or Serialize is chosen.
    /// </summary>
    public enum ReferenceLoopHandling
    {
        /// <summary>
        /// Throw a <see cref="T:Newtonsoft.Json.JsonSerializationException"/> when a loop is encountered.
        /// </summary>
        Error,
        /// <summary>
        /// Ignore loop references and do not serialize.
        /// </summary>
        Ignore,
        /// <summary>
        /// Serialize loop references.
        /// </summary>
        Serialize
    }
}
