using System;
using Net.UI.Text;

namespace Net.UI.Properties
{
    public class VersionAttribute
    {
        public static String Get(VersionType versionType)
        {
            String prefix;
            switch (versionType)
            {
                case VersionType.Release:
                    prefix = "V";
                    break;
                case VersionType.Test:
                    prefix = "T";
                    break;
                // Any VersionType other than Release or Test gets "?" as its prefix.
                default:
                    prefix = "?";
                    break;
            }

            return string.Format("{0}{1}", prefix, System.Reflection.Assembly.GetEntryAssembly().GetName().Version);
        }
    }
}
