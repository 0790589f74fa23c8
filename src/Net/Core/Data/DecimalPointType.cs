/*
 * Number of digits after the decimal point, from none to three.
 */
namespace Net.Core.Data
{
    public enum DecimalPointType
    {
        Zero,
        One,
        Two,
        Three
    }
}
