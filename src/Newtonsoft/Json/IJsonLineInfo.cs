/*
 * Reports a line number and position, and HasLineInfo tells whether they are available.
 */
namespace Newtonsoft.Json
{
    public interface IJsonLineInfo
    {
        bool HasLineInfo();
        int LineNumber { get; }
        int LinePosition { get; }
    }
}
