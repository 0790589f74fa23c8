/*
 * Delegate called with the object and its streaming context during serialization.
 */
using System.Runtime.Serialization;

namespace Newtonsoft.Json.Serialization
{
    public delegate void SerializationCallback(object o, StreamingContext context);
}
