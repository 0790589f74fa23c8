namespace Newtonsoft.Json
{
    /// <summary>
    /// Auto reuses an existing collection, so deserializing can add to items already present.
    /// </summary>
    public enum ObjectCreationHandling
    {
        /// <summary>
        /// Reuse existing objects, create new objects when needed.
        /// </summary>
        Auto,
        /// <summary>
        /// Only reuse existing objects.
        /// </summary>
        Reuse,
        /// <summary>
        /// Always create new objects.
        /// </summary>
        Replace
    }
}
