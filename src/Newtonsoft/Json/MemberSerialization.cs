/*
 * Chooses which members serialize: all except those opted out, only those opted in, or fields.
 */
namespace Newtonsoft.Json
{
    public enum MemberSerialization
    {
        OptOut,
        OptIn,
        Fields
    }
}
