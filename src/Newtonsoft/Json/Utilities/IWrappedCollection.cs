/*
 * IList wrapper that exposes the collection it wraps as UnderlyingCollection.
 */
using System.Collections;

namespace Newtonsoft.Json.Utilities
{
    internal interface IWrappedCollection : IList
    {
        object UnderlyingCollection { get; }
    }
}
