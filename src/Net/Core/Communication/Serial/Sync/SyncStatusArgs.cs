namespace Net.Core.Communication.Serial.Sync
{
    /// <summary>
    /// Values from 0x10 upward, including Others at 0xFF, are all failure causes, while 0x00 to
    /// 0x02 are normal states.
    /// </summary>
    public delegate void CommStatusChangedEventHandler(SyncCommStatus status);

    /// <summary>
    /// 底层端口通信状态
    /// </summary>
    public enum SyncCommStatus : byte
    {
        /// <summary>
        /// 通信已建立
        /// </summary>
        Opened = 0x00,

        /// <summary>
        /// 通信已关闭
        /// </summary>
        Closed = 0x01,

        /// <summary>
        /// 心跳包通信
        /// </summary>
        HeartBeart = 0x02,

        /// <summary>
        /// 端口被占用
        /// </summary>
        InUse = 0x10,

        /// <summary>
        /// 端口不存在
        /// </summary>
        NotExist = 0x11,

        /// <summary>
        /// 端口名称错误
        /// </summary>
        WrongName = 0x12,

        /// <summary>
        /// 其它异常错误
        /// </summary>
        Others = 0xFF
    }
}
