/*
 * Date and time layouts, from day-first dates to timestamps with milliseconds.
 */
namespace Net.Core.Time
{
    public enum FormatDateType
    {
        DD_MM_YYYY,
        YYYY_MM_DD,
        YYYY_MM_DD_HH_mm_ss,
        YYYY_MM_DD_HH_mm_ss_fff
    }
}
