namespace Net.Core.Communication.Scoket
{
    /// <summary>
    /// 连接状态改变事件处理
    /// </summary>
    /// <param name="sender">发送对象</param>
    /// <param name="notificationType">通知类型</param>
    public delegate void ConnectionStatusNotifidHandler(object sender, NotificationType notificationType);
}
