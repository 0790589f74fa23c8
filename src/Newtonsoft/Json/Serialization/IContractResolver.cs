/*
 * Maps a .NET type to the JsonContract that describes how it serializes.
 */
using System;

namespace Newtonsoft.Json.Serialization
{
    public interface IContractResolver
    {
        JsonContract ResolveContract(Type type);
    }
}
