/*
 * Formats a DateTime in one of four fixed patterns.
 */
using System;

namespace Net.Core.Time
{
    public class TimeHelper
    {
        public static string FormatDate(DateTime dateTime, FormatDateType type)
        {
            switch(type)
            {
                case FormatDateType.DD_MM_YYYY:
                    // A '/' in a format string is replaced by the current culture's date
                    // separator, so the output may show '-' or '.' instead.
                    return dateTime.ToString("dd/MM/yyyy");
                case FormatDateType.YYYY_MM_DD:
                    return dateTime.ToString("yyyy/MM/dd");
                case FormatDateType.YYYY_MM_DD_HH_mm_ss:
                    return dateTime.ToString("yyyy/MM/dd HH:mm:ss");
                case FormatDateType.YYYY_MM_DD_HH_mm_ss_fff:
                    return dateTime.ToString("yyyy/MM/dd HH:mm:ss.fff");
            }
            // Any other enum value falls back to ToString with the current culture's default
            // pattern.
            return dateTime.ToString();
        }
    }
}
