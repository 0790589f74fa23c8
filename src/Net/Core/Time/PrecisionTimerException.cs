/*
 * Exception that PrecisionTimer.Start throws when the multimedia timer cannot be created.
 */
using System;

namespace Net.Core.Time
{
    public class PrecisionTimerException : ApplicationException
    {
        public PrecisionTimerException(string message)
            : base(message)
        {
        }
    }
}
