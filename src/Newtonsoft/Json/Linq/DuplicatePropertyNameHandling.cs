namespace Newtonsoft.Json.Linq
{
    /// <summary>
    /// Specifies how object members are merged when using the <see cref="M:Newtonsoft.Json.Linq.JContainer.Merge(System.Object,Newtonsoft.Json.Linq.JsonMergeSettings)" />.
    /// </summary>
    public enum DuplicatePropertyNameHandling
    {
        /// <summary>
        /// The property is replaced.
        /// </summary>
        Replace = 0,
        /// <summary>
        /// The property is ignored.
        /// </summary>
        Ignore = 1,
        /// <summary>
        /// Throw an exception when a duplicate property is encountered.
        /// </summary>
        Error = 2
    }
}
