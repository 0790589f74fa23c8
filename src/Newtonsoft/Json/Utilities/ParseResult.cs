#if !(NET20 || NET35)
namespace Newtonsoft.Json.Utilities
{
    internal enum ParseResult
    {
        None,
        Success,
        Overflow,
        Invalid
    }
}
#endif
