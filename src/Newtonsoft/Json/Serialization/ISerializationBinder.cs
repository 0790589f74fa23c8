/*
 * Maps a Type to its assembly and type names and back again, for JSON that carries type names.
 */
using System;

namespace Newtonsoft.Json.Serialization
{
    public interface ISerializationBinder
    {
        Type BindToType(string assemblyName, string typeName);
        void BindToName(Type serializedType, out string assemblyName, out string typeName);
    }
}
