namespace Newtonsoft.Json
{
    /// <summary>
    /// Indicating whether a property is required during deserialization.
    /// </summary>
    public enum Required
    {
        /// <summary>
        /// The property is not required. The default state.
        /// </summary>
        Default,
        /// <summary>
        /// The property must be defined in JSON but can be a null value.
        /// </summary>
        AllowNull,
        /// <summary>
        /// The property must be defined in JSON and cannot be a null value.
        /// </summary>
        Always,
        /// <summary>
        /// The property is not required but it cannot be a null value.
        /// </summary>
        DisallowNull
    }
}
