namespace Net.Core.Time
{
    /// <summary>
    /// OneShot is 0, so an unset TimerMode fires only once.
    /// </summary>
    public enum TimerMode
    {
        /// <summary>
        /// 单次触发
        /// </summary>
        OneShot,

        /// <summary>
        /// 循环触发
        /// </summary>
        Periodic
    }
}
