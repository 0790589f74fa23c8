/*
 * Delegate that returns an object's extra key/value pairs as a sequence.
 */
using System.Collections.Generic;

namespace Newtonsoft.Json.Serialization
{
    public delegate IEnumerable<KeyValuePair<object, object>> ExtensionDataGetter(object o);
}
