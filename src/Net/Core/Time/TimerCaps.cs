namespace Net.Core.Time
{
    /// <summary>
    /// Represents the timer capabilities.
    /// </summary>
    public struct TimerCaps
    {
        #region Public Properties

        /// <summary>
        /// Two ints in this order, matching the layout timeGetDevCaps fills.
        /// </summary>
        public int PeriodMin { get; set; }

        public int PeriodMax { get; set; }

        #endregion Public Properties
    }
}
