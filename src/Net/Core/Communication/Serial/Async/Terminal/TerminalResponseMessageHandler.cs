namespace Net.Core.Communication.Serial.Async.Terminal
{
    /// <summary>
    /// 串口终端显示消息事件处理
    /// </summary>
    /// <param name="message">消息</param>
    public delegate void TerminalResponsedEventHandler(string message);
}
