/*
 * Version kinds, numbered from zero: Release, Test, then Non.
 */
namespace Net.UI.Text
{
    public enum VersionType
    {
        Release = 0,
        Test,
        Non
    }
}
