namespace Net.Core.Communication.Scoket
{
    /// <summary>
    /// 监听状态事件处理
    /// </summary>
    /// <param name="sender">发送对象</param>
    /// <param name="notificationType">通知类型</param>
    public delegate void ListeningNotifiedHandler(object sender, NotificationType notificationType);
}
