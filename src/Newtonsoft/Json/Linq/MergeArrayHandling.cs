namespace Newtonsoft.Json.Linq
{
    /// <summary>
    /// Specifies how JSON arrays are merged together when using <see cref="T:Newtonsoft.Json.Linq.JContainer" /> <see cref="M:Newtonsoft.Json.Linq.JContainer.Merge(System.Object,Newtonsoft.Json.Linq.JsonMergeSettings)" />.
    /// </summary>
    public enum MergeArrayHandling
    {
        /// <summary>
        /// Concatenate arrays.
        /// </summary>
        Concat = 0,
        /// <summary>
        /// Union arrays, skipping items that already exist.
        /// </summary>
        Union = 1,
        /// <summary>
        /// Replace all array items.
        /// </summary>
        Replace = 2,
        /// <summary>
        /// Merge array items together.
        /// </summary>
        Merge = 3
    }
}
