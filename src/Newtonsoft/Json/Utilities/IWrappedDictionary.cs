/*
 * IDictionary wrapper that exposes the dictionary it wraps as UnderlyingDictionary.
 */
using System.Collections;

namespace Newtonsoft.Json.Utilities
{
    internal interface IWrappedDictionary : IDictionary 
    {
        object UnderlyingDictionary { get; }
    }
}
