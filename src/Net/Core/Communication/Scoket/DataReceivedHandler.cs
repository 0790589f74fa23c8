namespace Net.Core.Communication.Scoket
{
    /// <summary>
    /// 数据接收事件处理
    /// </summary>
    /// <param name="sender">发送对象</param>
    /// <param name="dataArray">接收数据</param>
    public delegate void DataReceivedHandler(object sender, byte[] dataArray);
}
