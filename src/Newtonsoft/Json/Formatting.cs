namespace Newtonsoft.Json
{
    /// <summary>
    /// None is 0, so JSON is written on one line unless Indented is chosen.
    /// </summary>
    public enum Formatting
    {
        /// <summary>
        /// No special formatting is applied. This is the default.
        /// </summary>
        None,
        /// <summary>
        /// Causes child objects to be indented according to the <see cref="P:Newtonsoft.Json.JsonTextWriter.Indentation"/> and <see cref="P:Newtonsoft.Json.JsonTextWriter.IndentChar"/> settings.
        /// </summary>
        Indented,
    }
}
