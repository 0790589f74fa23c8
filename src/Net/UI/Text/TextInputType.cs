/*
 * Kinds of text input: integer, decimal number, or any character.
 */
using System;

namespace Net.UI.Text
{
    public enum TextInputType
    {
        Integer = 0,
        Decimal,
        Character
    }
}
