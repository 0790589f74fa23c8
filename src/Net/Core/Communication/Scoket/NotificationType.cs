namespace Net.Core.Communication.Scoket
{
    /// <summary>
    /// 连接状态类型
    /// </summary>
    public enum NotificationType
    {
        /// <summary>
        /// 开始监听
        /// </summary>
        StartToListen = 0,

        /// <summary>
        /// 停止监听
        /// </summary>
        StopListening,

        /// <summary>
        /// 无法监听
        /// </summary>
        CanNotStartServer,

        /// <summary>
        /// 无法分配一个工作者线程
        /// </summary>
        CanNotAssignAgent,

        /// <summary>
        /// 登录成功
        /// </summary>
        Login,

        /// <summary>
        /// 登出
        /// </summary>
        Logout,

        /// <summary>
        /// 连接成功
        /// </summary>
        Connect,

        /// <summary>
        /// 连接失败
        /// </summary>
        ConnectFail,

        /// <summary>
        /// 断开连接
        /// </summary>
        Disconnect,

        /// <summary>
        /// 服务端无响应
        /// </summary>
        ServerTimeout,

        /// <summary>
        /// 客户端无请求
        /// </summary>
        ClientTimeout
    }
}
