/*
 * Writes assembly names in simple or full form alongside type names.
 */
namespace Newtonsoft.Json
{
    public enum TypeNameAssemblyFormatHandling
    {
        Simple,
        Full
    }
}
