/*
 * Delegate that stores one extra key and its value on an object.
 */
namespace Newtonsoft.Json.Serialization
{
    public delegate void ExtensionDataSetter(object o, string key, object value);
}
