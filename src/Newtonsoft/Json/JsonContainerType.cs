/*
 * Kind of JSON container currently open; None is zero.
 */
using System;

namespace Newtonsoft.Json
{
    internal enum JsonContainerType
    {
        None = 0,
        Object = 1,
        Array = 2,
        Constructor = 3
    }
}
