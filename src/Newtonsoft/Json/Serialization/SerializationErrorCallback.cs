/*
 * Delegate that receives the object, the streaming context and the details of a serialization
 * error.
 */
using System.Runtime.Serialization;

namespace Newtonsoft.Json.Serialization
{
    public delegate void SerializationErrorCallback(object o, StreamingContext context, ErrorContext errorContext);
}
