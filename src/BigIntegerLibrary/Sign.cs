/*
 * A two-valued sign flag; Positive is 0, so a default Sign is Positive.
 */
namespace BigIntegerLibrary
{
	internal enum Sign
	{
		Positive = 0,
		Negative = 1
	}
}
