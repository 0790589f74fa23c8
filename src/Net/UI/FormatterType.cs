/*
 * Number display format: an integer, or one to three decimal places.
 */
namespace Net.UI
{
    public enum FormatterType
    {
        Integer = 0,
        Decimal1,
        Decimal2,
        Decimal3
    }
}
