namespace Net.Core.Communication.Scoket
{
    /// <summary>
    /// 异常消息事件处理
    /// </summary>
    /// <param name="sender">发送对象</param>
    /// <param name="message">异常消息内容</param>
    public delegate void ExceptionMessageThrownHandler(object sender, string message);
}
