/*
 * Chooses whether floating-point JSON numbers are read as double or as decimal.
 */
using System;

namespace Newtonsoft.Json
{
    public enum FloatParseHandling
    {
        Double,
        Decimal
    }
}
