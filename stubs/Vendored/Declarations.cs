// Bare declarations of the Newtonsoft.Json types that the excerpts in src/Newtonsoft name and do
// not hold, so that those excerpts compile. Nothing calls them.
namespace Newtonsoft.Json.Serialization
{
    public abstract class JsonContract { }

    public class ErrorContext { }
}

namespace Newtonsoft.Json.Converters
{
    internal interface IXmlNode { }
}
